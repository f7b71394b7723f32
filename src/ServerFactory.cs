namespace IBM.Taltavel.TTAPI
{
	using System;

	/// <summary>
    /// This class creates instances of IServer and corresponding classes.Class
    /// ServerFactory must be used by applications that require support for
    /// multiple concurrent tracking sessions.  Instances of IServer must be
    /// obtained before a session can be established
	/// </summary>
	public sealed class ServerFactory
	{
        /// <summary>
        /// Creates an instance of IServer to facilitate multiple, separate
        /// tracking sessions. Applications must call Close once they have
        /// finished with the tracking session.  
        /// </summary>
        /// <returns>an interface to a new tracking session</returns>
        public static IServer GetServer() 
        {
            // Passing null leaves the transport address unset in the native configuration, so the
            // client library uses whatever transport it has by default.
            return GetServer(null);
        }

        /// <summary>
        /// Creates an instance of IServer, specifying the address of the
        /// transport used during tracking.  Applications must call Close
        /// once they have finished with the tracking session. Throws an 
        /// exception if the address is malformed.
        /// </summary>
        ///
        /// <param name="address">
        /// transport address 
        /// (:ip_address:port)
        /// </param>
        ///
        /// <returns>an interface to a new tracking session</returns>
        public static IServer GetServer(string address) 
        {
            // Each call builds a separate, non-shared session, and the caller owns it and must
            // close it.
            return GetServer(address, false);
        }

        /// <summary>
        /// Creates an instance of IServer, specifying the address of the
        /// transport used during tracking.  Applications must call Close
        /// once they have finished with the tracking session. Throws an 
        /// exception if the address is malformed.
        /// </summary>
        ///
        /// <param name="address">
        /// transport address 
        /// (:ip_address:port)
        /// </param>
        ///
        /// <param name="singleton">
        ///	create/return the singleton IServer
        /// </param>
        ///
        /// <returns>the singleton IServer or new IServer</returns>
        public static IServer GetServer(string address, bool singleton)
        {
            // A non-singleton server is never recorded here, so closing it cannot affect the
            // shared instance.
            if (!singleton) 
            {
                // Create server.
                //
                return new IBM.Taltavel.TTAPI.Impl.Server(address);
            }
            else
            {
                return GetSingletonServer(address);
            }
        }
        /// <summary>
        /// Returns the shared server, replacing it when it is absent, closed, or was built for a
        /// different address.
        /// </summary>
        private static IServer GetSingletonServer(string address)
        {
            // Locking on the type object serialises every caller of the singleton path, so two
            // threads cannot both create a replacement server.
            lock (typeof(ServerFactory))
            {
                // Create the static server if there is none, if it has been
                // closed or if a new address has been specified
                //
                if (m_PreviousServer == null || m_PreviousServer.Disposed 
                    || 
                    ((m_PreviousAddress == null && address != null)
                    ||
                    (m_PreviousAddress != null && !m_PreviousAddress.Equals(address))))
                {
                    // The address is recorded together with the new server, so later calls compare
                    // against the address the current instance was actually built with.
                    m_PreviousAddress = address;
                    m_PreviousServer = new IBM.Taltavel.TTAPI.Impl.Server(address);
                }
                //else return the singleton

                return m_PreviousServer;
            }
        }
        /// <summary>
        /// Both fields are read and written only inside the lock above.
        /// </summary>
        private static IBM.Taltavel.TTAPI.Impl.Server m_PreviousServer = null;
        private static string m_PreviousAddress = null;
    }
}
