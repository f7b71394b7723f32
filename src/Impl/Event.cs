namespace IBM.Taltavel.TTAPI.Impl
{
	using System;
    using System.Collections;

    /// <summary>
    /// This class represents a track event.
    /// </summary>
    public class Event : IEvent
	{
		/// <summary>
		/// Every container is created in the constructor and never replaced, so its getters do not
		/// return null.
		/// </summary>
		private EventType m_Type;
		private InstanceID m_InstanceID;
		private AssociationID m_HorizontalID;
		private AssociationID m_VerticalID;
		private Timestamp m_Timestamp;
		private ValidatingHashtable m_HorizontalContext;
		private ValidatingHashtable m_VerticalContext;
		/// <summary>
		/// This flag is copied to the native event as 1 or 0.
		/// </summary>
		private bool m_Blocked;

        /// <summary>
        /// Return the container for transaction-wide event data.
        /// </summary>
        public IInstanceID InstanceID
        {
            get { return m_InstanceID; }
        }

        /// <summary>
        /// Return the container for identifiers which are passed to other exe.
        /// </summary>
        public IAssociationID HorizontalID 
        {
            get { return m_HorizontalID; }
        }

        /// <summary>
        /// Return the container for identifiers which are accepted from other exe.
        /// </summary>
        public IAssociationID VerticalID
        {
            get { return m_VerticalID; }
        }

        /// <summary>
        /// Returns a name/value dictionary for an Inbound, Outbound or Here event.
        /// The Application Server does not return this data in a track
        ///  response event or in an exception
        /// </summary>
        ///
        /// <returns>A dictionary object
        /// </returns>
        public IDictionary HorizontalContext
        {
            get { return m_HorizontalContext; }
        }

        /// <summary>
        /// Returns a name/value dictionary used typically to request non-default
        /// tracking behaviour. This data is normally sent to an
        /// Application Server via a track request and the Application
        /// Server returns data via a track response but can also be
        /// populated by the Application Server within the exceptions it
        /// returns.
        /// </summary>
        ///
        /// <returns>A dictionary object
        /// </returns>
        public IDictionary VerticalContext
        {
            get { return m_VerticalContext; }
        }

        /// <value>
        /// A flag that is either "true" or "false" indicating whether
        /// the library was blocked waiting for an Application Server
        /// to respond. This value is undefined if the event is not
        /// a response event. This value will not typically be sent or
        /// returned by Client Libraries since the libraries automatically
        /// retry transmission until successful.
        /// </value>
        public bool Blocked
        {
            get { return m_Blocked; }
            set { m_Blocked = value; }
        }

        /// <value>
        /// Type of Event being sent in the track call
        /// </value>
        public EventType Type
        {
            get { return m_Type; }
            set 
            {
                // Only named event types are accepted, so values past INBOUND_FINISHED_RESPONSE
                // throw here rather than reaching the library.
                if (!Enum.IsDefined(typeof(EventType), value))
                    throw new ArgumentException("Invalid event type: " + value);
                m_Type = value; 
            }
        }

        /// <value>
        /// An unsigned long representing the number of seconds since the
        /// epoch -- 0:00 January 1 1970.
        /// </value>
        public Timestamp Timestamp
        {
            get { return m_Timestamp; }
            set { m_Timestamp = value; }
        }

        /// <summary>
        /// Constructs an empty Event which has an HERE event type and a
        /// default timestamp.
        /// </summary>
        public Event() : this(EventType.HERE)
        {
        }

        /// <summary>
        /// Constructs an empty Event which has a specified event type and a
        /// default timestamp.
        /// </summary>
        public Event(EventType type)
        {
            // The constructor stores the type without the setter's check.
            m_Type = type;
            m_InstanceID = new InstanceID();
            m_HorizontalID = new AssociationID();
            m_VerticalID = new AssociationID();
            // Each event gets its own 0:0 timestamp, which means "now" at send time.
            m_Timestamp = new Timestamp();
            m_HorizontalContext = new ValidatingHashtable();
            m_VerticalContext = new ValidatingHashtable();
            m_Blocked = false;
        }
    }
}
