namespace IBM.Taltavel.TTAPI.Impl
{
    using System;
    using IBM.Taltavel.TTAPI;
    using System.Collections;

    /// <summary>
    /// This class represents the instance id portion of a track event
    /// </summary>
    public class InstanceID : IInstanceID
	{
        /// <summary>
        /// Returns a collections of name value pairs containing data
        /// which pertains to a transaction event to manage the data
        /// collected.
        /// </summary>
        ///
        /// <returns>A dictionary object
        /// </returns>
        Byte[] m_TransactionID;
        /// <summary>
        /// Keys and values are validated on insertion, as for every dictionary that is sent
        /// natively.
        /// </summary>
        ValidatingHashtable m_TransactionData;
        public IDictionary TransactionData
        {
            get { return m_TransactionData; }
        }

        /// <summary>
        /// Create an instance ID with no transaction ID or instance
        /// data
        /// </summary>
        public InstanceID()
        {
            m_TransactionID = null;
            m_TransactionData = new ValidatingHashtable();
        }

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
        public String TransactionID
        {
            get
            {
                // The value is decoded from the stored bytes on each read; an empty array yields
                // an empty string, not null.
                return m_TransactionID == null ? null : new System.Text.UTF8Encoding().GetString(m_TransactionID);
            }
            set
            {
                TransactionIDBytes = value == null ? null : new System.Text.UTF8Encoding().GetBytes(value);
            }
        }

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
        public Byte[] TransactionIDBytes
        {
            get { return m_TransactionID; }
            set
            {
                // The limit is in UTF-8 bytes, so at most 65535 bytes can be stored.
                if (value != null && value.Length > UInt16.MaxValue)
                    throw new System.ArgumentOutOfRangeException("value.length > " + UInt16.MaxValue);

                m_TransactionID = value;
            }
        }
    }
}
