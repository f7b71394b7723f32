namespace IBM.Taltavel.TTAPI.Impl
{
    using System;
    using IBM.Taltavel.TTAPI;

    /// <summary>
    /// This class represents the association id portion of a track event
    /// </summary>
    public class AssociationID : IAssociationID
    {
        /// <summary>
        /// Return the identifier indicating the caller type, as documented
        /// in the TTAPI state tables.
        /// </summary>
        /// <returns>
        /// an int value indicating the caller type
        /// </returns>
        public Caller Caller
        {
            // Client Library treats the callertype value of ANY as if it were 
            // a null object, so the two are functionally equivalent.
            // 
            get { return m_Caller; }

            // Client Library will reject a null caller type
            set
            { 
                // Named values are always accepted, including ANY, which the library treats as "no
                // caller type".
                bool callerDefined = Enum.IsDefined(typeof(Caller), value);
                if (!callerDefined)
                {
                    // Unnamed values are accepted only in the user range 200 to 255, so 199 or 256
                    // throws, while 230 is stored.
                    if (value < Caller.USER || value > Caller.MAX_USER)
                        throw new ArgumentException("Invalid caller type: " + value);
                }
                m_Caller = value; 
            }
        }
        private Caller m_Caller;

        /// <summary>
        /// Returns a dictionary of identifiers of other applications which
        /// will provide track events as part of the current transaction
        /// Implementations of this interface do a best effort at type
        /// checking the contents of this dictionary. If the library cannot
        /// determine the type is valid for the track then the track method
        /// may not throw an immediate exception.
        /// </summary>
        ///
        /// <returns>A dictionary object
        /// </returns>
        Byte[] m_Link;
        /// <summary>
        /// Keys and values are checked on insertion, so a bad entry fails here rather than later in
        /// the native call.
        /// </summary>
        ValidatingHashtable m_Stitches;
        public System.Collections.IDictionary Stitches
        {
            get { return m_Stitches; }
        }

        /// <summary>
        /// Create an association ID with the caller type set to
        /// wsgpsTTAPICallerTypeANY and no link ID or stitch IDs tracked.
        /// </summary>
        public AssociationID()
        {
            // ANY is the default until the caller sets a concrete type.
            m_Caller = Caller.ANY;
            m_Link = null;
            m_Stitches = new ValidatingHashtable();
        }

        /// <value>
        /// A string, of up to 255 bytes, used to indicate association with
        /// a different transaction.
        /// </value>
        public String Link
        {
            get
            {
                // The string is decoded from the stored bytes each time, so the stored bytes are
                // what gets sent.
                return m_Link == null ? null : new System.Text.UTF8Encoding().GetString(m_Link);
            }
            set
            {
                LinkBytes = value == null ? null : new System.Text.UTF8Encoding().GetBytes(value);
            }
        }

        /// <value>
        /// A string, of up to 255 bytes, used to indicate association with
        /// a different transaction.
        /// </value>
        public Byte[] LinkBytes
        {
            get
            {
                return m_Link;
            }
            set
            {
                // The limit is in UTF-8 bytes, not characters: 100 three-byte characters give 300
                // bytes and are rejected.
                if (value != null && value.Length > Byte.MaxValue)
                    throw new System.ArgumentOutOfRangeException("length > " + Byte.MaxValue);

                m_Link = value;
            }
        }
    }
}
