namespace IBM.Taltavel.TTAPI
{
	/// <summary>
	/// This enumerates the caller types of an association id.
	/// </summary>
	public enum Caller
    {
        /// <summary>
        /// The numbers are sent to the native library as they are, so existing values must not be
        /// renumbered; 200 to 255 are reserved for applications.
        /// </summary>
        ANY = 0,
        GPS = 1,
        ARM = 2,
        WSA = 3,
        CTG = 4,
        MQ = 5,
        SOA = 6,
        WR = 7,
        CICS = 8,
        IMS = 9,
        WMB = 10,
        DB2 = 11,
        COM = 12,
        IMSCONNECT = 13,
        TUXEDO = 14,
        OPM = 15,
        DOTNET = 16,
        CAT = 17,
        WRM = 18,
        IIS = 19,
        DP = 20,
        SOAP = 21,
        IIOP = 22,
        JMS = 23,
        IMSSGW = 24,

        /// <summary>
        /// first value available to application developers
        /// </summary>
        USER = 200,

        /// <summary>
        /// last value available to application developers
        /// </summary>
        MAX_USER = 255
    }
}
