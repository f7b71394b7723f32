namespace IBM.Taltavel.TTAPI
{
	using System;
    using System.Collections;

    /// <summary>
    /// This interface encapsulates the instance id portion of a track event
    /// </summary>
    public interface IInstanceID
    {
        /// <value>
        /// Returns a collections of name value pairs containing data
        /// which pertains to a transaction event.
        /// </value>
        IDictionary TransactionData { get; }

        /// <value> 
        /// Returns a string identifier unique to the transaction.
        /// The identifier must be at most 65535 bytes long.
        /// A null value may be returned by the Application Server
        /// indicating that it does not require one. You must declare
        /// a pointer and memory to receive the data if a non-null value
        /// is expected to be returned in a track response. The buffer
        /// element corresponds to the memory containing the data. The
        /// value should be passed in the track request or track response
        /// event for an in flight event. It is saved and may be used in 
        /// the Finished event.
        /// </value>
        string TransactionID { get; set; }

        /// <value> 
        /// Returns a string identifier unique to the transaction.
        /// The identifier must be at most 65535 bytes long.
        /// A null value may be returned by the Application Server
        /// indicating that it does not require one. You must declare
        /// a pointer and memory to receive the data if a non-null value
        /// is expected to be returned in a track response. The buffer
        /// element corresponds to the memory containing the data. The
        /// value should be passed in the track request or track response
        /// event for an in flight event. It is saved and may be used in 
        /// the Finished event.
        /// </value>
        Byte[] TransactionIDBytes { get; set; }
    }
}
