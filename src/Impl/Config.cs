/*
 * Holds one unmanaged cyta_config_t block plus managed copies of its strings, so native calls get
 * a stable pointer while C# code reads and writes settings through properties. The constructor
 * allocates the block and its server string, the setters write straight into it, and Reset frees
 * the strings and the block and nulls the pointer. Reset runs from Close in Native and from the
 * finalizer, and every property that dereferences unmanaged needs the block still allocated.
 */
namespace IBM.Taltavel.TTAPI.Impl
{
	using System;
	using System.Runtime.InteropServices;
	using System.Text;

	/// <summary>
	/// internal class wrapping CTGTrackInitConfig_t structure.
	/// </summary>
	internal class Config
	{
		/// <summary>
		/// Pointer to the native struct; it is null after Reset, which Initialised checks before
		/// dereferencing it.
		/// </summary>
		unsafe internal cyta_config_t* unmanaged;
		private string m_Address;
		private string m_TokenFilename;

		internal string Address
		{
			get { return m_Address; }
		}

		unsafe internal string TokenFilename 
		{
			get { return m_TokenFilename; }
			set
			{
				// Kept so the old buffer is freed only after the new one is stored, or put back if
				// building the new one throws.
				IntPtr oldPtr = unmanaged->token_filename;

				if (value == null)
				{
					if (oldPtr != IntPtr.Zero)
						Marshal.FreeHGlobal(oldPtr);

					unmanaged->token_filename = IntPtr.Zero;
					m_TokenFilename = null;
				}
				else
				{
					try
					{
						byte[] encoding = new UTF8Encoding().GetBytes(value);
						// One extra byte holds the NUL terminator, so "ab" takes 3 bytes.
						byte* cdata = (byte*)Marshal.AllocHGlobal(encoding.Length + 1);
		
						try
						{
							Marshal.Copy(encoding, 0, (IntPtr)cdata, encoding.Length);
							cdata[encoding.Length] = 0;
							unmanaged->token_filename = (IntPtr)cdata;
						}
						catch
						{
							Marshal.FreeHGlobal((IntPtr)cdata);
							throw;
						}

						Marshal.FreeHGlobal(oldPtr);
						m_TokenFilename = value;
					}
					catch
					{
						unmanaged->token_filename = oldPtr;
						throw;
					}
				}
			}
		}

		unsafe internal uint ConnectTimeout 
		{
			get { return unmanaged->connect_timeout; }

			set { unmanaged->connect_timeout = value; }
		}

		unsafe internal uint ConnectRetries
		{
			get { return unmanaged->connect_retries; }

			set { unmanaged->connect_retries = value; }
		}

		unsafe internal uint ConnectRetryInterval
		{
			get { return unmanaged->connect_retry_interval; }
			set { unmanaged->connect_retry_interval = value; }
		}

		unsafe internal ushort QueueSize
		{
			get { return unmanaged->queue_size; }
			set { unmanaged->queue_size = value; }
		}

		unsafe internal bool Initialised
		{
			get 
			{
				if (unmanaged == null)
				    return false;

				// True only while handle holds a nonzero value; the constructor zeroes it.
				return unmanaged->handle != IntPtr.Zero;
			}
		}

		unsafe internal Config(string address)
		{
			m_TokenFilename = null;
            m_Address = address;

			// build configuration structure.
            //
            unmanaged = (cyta_config_t*)Marshal.AllocHGlobal(sizeof(cyta_config_t));
            unmanaged->server = IntPtr.Zero;
            unmanaged->connect_timeout = 0;
            unmanaged->connect_retries = 0;
            unmanaged->connect_retry_interval = 0;
            unmanaged->handle = IntPtr.Zero;
            unmanaged->token_filename = IntPtr.Zero;
            unmanaged->queue_size = 0;

            if (address != null) 
                unmanaged->server = Marshal.StringToHGlobalAnsi(address);
		}

		unsafe internal void Reset()
		{
			if (unmanaged != null)
			{
				// Each string is freed only when one was set; a second Reset does nothing because
				// unmanaged is null.
				if (m_Address != null && unmanaged->server != IntPtr.Zero)
					Marshal.FreeHGlobal(unmanaged->server);

				if (m_TokenFilename != null && unmanaged->token_filename != IntPtr.Zero)
					Marshal.FreeHGlobal(unmanaged->token_filename);

				Marshal.FreeHGlobal((IntPtr)unmanaged);
				unmanaged = null;
			}
		}

		~Config()
		{
			Reset();
		}
	}
}
