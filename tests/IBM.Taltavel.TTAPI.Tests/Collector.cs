namespace IBM.Taltavel.TTAPI.Tests
{
	using System;
	using System.IO;
	using System.Net;
	using System.Net.Sockets;
	using System.Threading.Tasks;

	/// <summary>
	/// A TcpListener on 127.0.0.1 playing the collector: it reads the lines that the stand-in sends.
	/// </summary>
	internal sealed class Collector : IDisposable
	{
		private readonly TcpListener m_Listener;
		private TcpClient m_Client;
		private StreamReader m_Reader;

		internal Collector(int port = 0)
		{
			m_Listener = new TcpListener(IPAddress.Loopback, port);
			m_Listener.Start();
		}

		internal string Address
		{
			get { return ":127.0.0.1:" + ((IPEndPoint)m_Listener.LocalEndpoint).Port; }
		}

		/// <summary>
		/// The next line of the first connection, or null at the end of its stream.
		/// </summary>
		internal string ReadLine()
		{
			if (m_Reader == null)
			{
				Task<TcpClient> accept = m_Listener.AcceptTcpClientAsync();
				if (!accept.Wait(10000))
					throw new TimeoutException("no connection");
				m_Client = accept.Result;
				m_Client.ReceiveTimeout = 10000;
				m_Reader = new StreamReader(m_Client.GetStream());
			}
			return m_Reader.ReadLine();
		}

		public void Dispose()
		{
			m_Client?.Dispose();
			m_Listener.Stop();
		}
	}
}
