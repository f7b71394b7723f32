namespace IBM.Taltavel.TTAPI
{
	using System;

	/// <summary>
	/// This interface encapsulates a track event.
	/// </summary>
	public interface IEvent
	{
        /// <value>
        /// Returns the container for transaction-wide event data.
        /// </value>
        IInstanceID InstanceID { get; }

        /// <value>
        /// Returns the container for identifiers which are passed to other exe.
        /// </value>
        IAssociationID HorizontalID { get; }

        /// <value>
        /// Returns the container for identifiers which are accepted from other exe.
        /// </value>
        IAssociationID VerticalID { get; }

        /// <value>
        /// Returns a name/value dictionary for an Inbound, Outbound or Here event.
        /// The Application Server does not return this data in a track
        /// response event or in an exception
        /// </value>
        System.Collections.IDictionary HorizontalContext { get; }

        /// <value>
        /// Returns a name/value dictionary used typically to request non-default
        /// tracking behaviour. This data is normally sent to an
        /// Application Server via a track request and the Application
        /// Server returns data via a track response but can also be
        /// populated by the Application Server within the exceptions it
        /// returns.
        /// </value>
        System.Collections.IDictionary VerticalContext { get; }

        /// <value>
        /// Returns a flag that is either "true" or "false" indicating whether
        /// the library was blocked waiting for an Application Server
        /// to respond. This value is undefined if the event is not
        /// a response event. This value will not typically be sent or
        /// returned by Client Libraries since the libraries automatically
        /// retry transmission until successful.
        /// </value>
        bool Blocked { get; set; }

        /// <value>
        /// Returns type of Event being sent in the track call
        /// </value>
        EventType Type { get; set; }

        /// <value>
        /// Returns an unsigned long representing the number of seconds since the
        /// epoch -- 0:00 January 1 1970.
        /// </value>
        Timestamp Timestamp { get; set; }
    }
}
