namespace IBM.Taltavel.TTAPI
{
	using System;

    /// <summary>
    /// This interface encapsulates the association id portion of a track event
    /// </summary>
    public interface IAssociationID
	{
        /// <value>
        /// Sets or returns the identifier indicating the caller type, as
        /// documented in the TTAPI state tables.
        /// the parameter must be one of:
        /// ANY - wildcard value, matches any caller type for comparison
        ///       purposes only. A caller type must be specified when reporting
        ///       a track event
        /// GPS
        /// ARM
        /// WSA
        /// CTG
        /// MQ
        /// SOA
        /// WR
        /// CICS
        /// IMS
        /// WMB
        /// DB2
        /// COM
        /// IMSCONNECT
        /// TUXEDO
        /// OPM
        /// DOTNET
        /// CAT
        /// WRM
        /// IIS
        /// DP
        /// SOAP
        /// IIOP
        /// JMS
        /// IMSSGW
        /// USER - this value to MAX_USER represent extensions by application
        ///		developers. Although this range contains 56 values, each
        ///		application server that supports customer applications
        ///		supports only one such value - this is the value that
        ///		should be used in this call.
        /// </value>
        Caller Caller { get; set;}

        /// <value>
        /// Returns a dictionary of identifiers of other applications which
        /// will provide track events as part of the current transaction
        /// 
        /// Implementations of this interface do a best effort at type
        /// checking the contents of this dictionary. If the library cannot
        /// determine the type is valid for the track then the track method
        /// may not throw an immediate exception.
        /// </value>
        System.Collections.IDictionary Stitches { get; }

        /// <value>
        /// Returns a string, of up to 255 bytes, used to indicate association
        /// with a different transaction.
        /// </value>
        string Link { get; set; }

        /// <value>
        /// Returns a string, of up to 255 bytes, used to indicate association
        /// with a different transaction.
        /// </value>
        Byte[] LinkBytes { get; set; }
    }
}
