/*
 * Wraps a connection configuration object and exposes its settings as properties, guarding every
 * Config access except Address with one lock. The native link is made lazily: Track and GetToken
 * initialise through Native on first use. After that, TokenFile and QueueSize refuse changes,
 * while the timeout and retry settings stay writable. Close, the finalizer and the AppDomain
 * unload and exit handlers all route to Dispose, which closes the native side only if it was
 * initialised.
 */
using System;
using System.IO;

namespace IBM.Taltavel.TTAPI.Impl {
  public class Server : IServer, IDisposable {
    private const long UINT32_MAX = 0xffffffff;
    private const int  UINT16_MAX = 0xffff;

    /// <summary>
    /// Closed takes this lock again inside other locked sections; that works because a C# lock is
    /// reentrant for the thread already holding it.
    /// </summary>
    private readonly object m_SyncRoot = new object();
    private Config m_Config = null;
    private bool m_Disposed = false;

    public string Address {
      get {
        return m_Config.Address;
      }
    }

    public bool Closed {
      get {
        lock ( m_SyncRoot ) {
          return !m_Config.Initialised;
        }
      }
    }

    /// <summary>
    /// True once Close or Dispose has run, which Closed cannot tell from a link not yet made.
    /// </summary>
    internal bool Disposed {
      get {
        return m_Disposed;
      }
    }

    public string TokenFile {
      get {
        lock ( m_SyncRoot ) {
          return m_Config.TokenFilename;
        }
      }
      set {
        if ( value != null ) {
          // Opening and closing the file at once makes a path that cannot be opened for writing
          // fail here, before any state changes; OpenWrite creates the file if it is missing.
          File.OpenWrite( value ).Close();
        }
        lock ( m_SyncRoot ) {
          // Changing the token file is only allowed before first use, or after closing.
          if ( ! Closed )
            throw new Exception( "Attempted to modify active Server" );
	  m_Config.TokenFilename = value;
        }
      }
    }

    public uint ConnectTimeout {
      get {
        lock ( m_SyncRoot ) {
	  return m_Config.ConnectTimeout;
	}
      }
      set {
        if ( value < 0 )
          throw new ArgumentOutOfRangeException( "timeout < 0" );
        if ( value > UINT32_MAX )
          throw new ArgumentOutOfRangeException( "timeout > " + UINT32_MAX );
	lock ( m_SyncRoot ) {
	  m_Config.ConnectTimeout = value;
	}
      }
    }

    public uint ConnectRetries {
      get {
        lock ( m_SyncRoot ) {
	  return m_Config.ConnectRetries;
	}
      }
      set {
        if ( value > UINT32_MAX )
          throw new ArgumentOutOfRangeException( "retries > " + UINT32_MAX );
	lock ( m_SyncRoot ) {
	  m_Config.ConnectRetries = value;
	}
      }
    }

    public uint ConnectRetryInterval {
      get {
        lock ( m_SyncRoot ) {
	  return m_Config.ConnectRetryInterval;
	}
      }
      set {
        if ( value < 0 )
          throw new ArgumentOutOfRangeException( "interval < 0" );
        if ( value > UINT32_MAX )
          throw new ArgumentOutOfRangeException( "interval > " + UINT32_MAX );
	lock ( m_SyncRoot ) {
	  m_Config.ConnectRetryInterval = value;
	}
      }
    }

    public ushort QueueSize {
      get {
        lock ( m_SyncRoot ) {
	  return m_Config.QueueSize;
	}
      }
      set {
        if ( value > UINT16_MAX )
          throw new ArgumentOutOfRangeException( "size > " + UINT16_MAX );
	lock ( m_SyncRoot ) {
          // Same rule as TokenFile: the queue size is fixed once the native side is initialised.
          if ( ! Closed )
            throw new Exception( "Attempted to modify active Server" );
	  m_Config.QueueSize = value;
	}
      }
    }

    public Server( string address ) {
      Native.VerifyAddress( address );
      m_Config = new Config( address );
      // These handlers close the connection on domain unload or process exit; Dispose removes them
      // again, and unsubscribing with a new delegate works because delegates compare equal by
      // target and method.
      AppDomain.CurrentDomain.DomainUnload += new EventHandler( UnloadHandler );
      AppDomain.CurrentDomain.ProcessExit += new EventHandler( ExitHandler );
    }

    ~Server() {
      Close();
    }

    public IEvent
    CreateEvent() {
      return new Event();
    }

    public void
    Dispose() {
      if ( m_Config != null ) {
        lock ( m_SyncRoot ) {
	  // Skips the native close when the link was never made or is already closed.
	  if ( ! Closed )
            Native.Close( ref m_Config );
        }
      }
      // Set even when nothing was open, so Disposed reports true after any Close.
      m_Disposed = true;
      AppDomain.CurrentDomain.DomainUnload -= new EventHandler( UnloadHandler );
      AppDomain.CurrentDomain.ProcessExit -= new EventHandler( ExitHandler );
      GC.SuppressFinalize( this );
    }

    public void
    Close() {
      Dispose();
    }

    public void
    Track( IEvent eventobj ) {
      lock ( m_SyncRoot ) {
        // Doing initialisation under the same lock keeps two threads from both running
        // Native.Init.
        EnsureInitialisation();
        Native.Track( ref m_Config, eventobj );
      }
    }

    public int
    GetToken() {
      lock ( m_SyncRoot ) {
        EnsureInitialisation();
        return Native.Token( ref m_Config );
      }
    }

    private void
    EnsureInitialisation() {
      // Callers must already hold m_SyncRoot.
      if ( ! m_Config.Initialised ) {
        Native.Init( this, ref m_Config );
      }
    }

    private void UnloadHandler( object sender, EventArgs e ) {
      Close();
    }

    private void ExitHandler( object sender, EventArgs e ) {
      Close();
    }
  }
}
