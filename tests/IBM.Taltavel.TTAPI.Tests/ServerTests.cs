/*
 * Drives whole sessions against local TCP endpoints: a Collector captures each tracked event as
 * one text line, and a bound socket that does not listen makes connecting fail on purpose. The
 * tests cover address parsing, the shared session, settings that lock once the connection is
 * active, the encoding of every event part, the token file and closing.
 */
namespace IBM.Taltavel.TTAPI.Tests
{
	using System;
	using System.Collections;
	using System.Globalization;
	using System.IO;
	using System.Net;
	using System.Net.Sockets;
	using System.Threading.Tasks;
	using IBM.Taltavel.TTAPI;
	using Xunit;

	/// <summary>
	/// Sessions as an application uses them, with the native stand-in sending to a Collector.
	/// </summary>
	public class ServerTests
	{
		/// <summary>
		/// A socket bound on 127.0.0.1 but not listening, so connecting to it is refused.
		/// </summary>
		private static Socket Unlistened(out string address)
		{
			// Binding to port 0 lets the system pick a free port, but Listen is not called here,
			// so connecting is refused until a test calls it.
			Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			socket.Bind(new IPEndPoint(IPAddress.Loopback, 0));
			address = ":127.0.0.1:" + ((IPEndPoint)socket.LocalEndPoint).Port;
			return socket;
		}

		private static string NewTokenFile()
		{
			// A new GUID per call keeps each test's token file separate.
			return Path.Combine(Path.GetTempPath(), "ttapi-" + Guid.NewGuid() + ".token");
		}

		[Fact]
		public void GetServer_ChecksTheAddressAtOnce()
		{
			using (IServer server = ServerFactory.GetServer(":127.0.0.1:5455"))
				Assert.Equal(":127.0.0.1:5455", server.Address);

			// Addresses take the form module:host:port with an empty module; a bare host throws
			// ArgumentException, while an unknown module or port 0 throws TTAPIException with a
			// nonzero code.
			Assert.Throws<ArgumentException>(() => ServerFactory.GetServer("127.0.0.1"));
			TTAPIException module = Assert.Throws<TTAPIException>(() => ServerFactory.GetServer("x:127.0.0.1:1"));
			TTAPIException port = Assert.Throws<TTAPIException>(() => ServerFactory.GetServer(":127.0.0.1:0"));
			Assert.NotEqual(0, module.Code);
			Assert.Equal("unknown transport module", module.Message);
			Assert.NotEqual(0, port.Code);
			Assert.Equal("malformed transport address (host:port)", port.Message);
		}

		[Fact]
		public void GetServer_WithoutAddressUsesTheDefaultTransport()
		{
			// Port 5455 is where the default transport sends, so a Collector there receives the
			// line even though Address is null.
			using (Collector collector = new Collector(5455))
			using (IServer server = ServerFactory.GetServer())
			{
				Assert.Null(server.Address);
				server.Track(server.CreateEvent());
				// Each line starts with token= and the session's token, followed by a space.
				Assert.StartsWith("token=" + server.GetToken() + " ", collector.ReadLine());
			}
		}

		[Fact]
		public void GetServer_SharedServerIsReplacedWhenClosedOrForAnotherAddress()
		{
			using (Collector first = new Collector())
			using (Collector second = new Collector())
			{
				// Passing true asks for the shared session: the same address returns the same
				// object, while another address or a closed session gives a new one.
				IServer shared = ServerFactory.GetServer(first.Address, true);
				Assert.Same(shared, ServerFactory.GetServer(first.Address, true));

				IServer moved = ServerFactory.GetServer(second.Address, true);
				Assert.NotSame(shared, moved);
				moved.GetToken();
				moved.Close();
				IServer replaced = ServerFactory.GetServer(second.Address, true);
				Assert.NotSame(moved, replaced);

				shared.Close();
				replaced.Close();
			}
		}

		[Fact]
		public void Settings_ReachTheConnectionAndAreFixedOnceActive()
		{
			string tokenFile = NewTokenFile();
			string address;
			using (Socket socket = Unlistened(out address))
			using (IServer server = ServerFactory.GetServer(address))
			{
				// Setting TokenFile creates the file at once.
				server.TokenFile = tokenFile;
				Assert.True(File.Exists(tokenFile));
				server.ConnectTimeout = 5;
				server.ConnectRetries = 5;
				server.ConnectRetryInterval = 1;
				server.QueueSize = 10;

				// The socket listens only after the first try was refused: a retry, after the
				// interval, has to reach it.
				Task.Delay(300).ContinueWith(t => socket.Listen());
				// This Track can only succeed if a retry after the 300 ms delay reaches the
				// socket, so it checks that the connect settings were applied.
				server.Track(server.CreateEvent());

				// Once tracking has connected, changing TokenFile or QueueSize throws exactly
				// Exception.
				Assert.Throws<Exception>(() => server.TokenFile = tokenFile);
				Assert.Throws<Exception>(() => server.QueueSize = 1);
			}
			File.Delete(tokenFile);
		}

		/// <summary>
		/// An application's own event whose horizontal context is a plain, unchecked Hashtable.
		/// </summary>
		private sealed class PlainContextEvent : IBM.Taltavel.TTAPI.Impl.Event, IEvent
		{
			/// <summary>
			/// Returning this Hashtable bypasses the checking dictionary, so Track itself has to
			/// reject bad keys and values.
			/// </summary>
			internal readonly Hashtable Context = new Hashtable();

			IDictionary IEvent.HorizontalContext
			{
				get { return Context; }
			}
		}

		[Fact]
		public void Track_SendsEveryPartOfTheEvent()
		{
			using (Collector collector = new Collector())
			using (IServer server = ServerFactory.GetServer(collector.Address))
			{
				IEvent e = server.CreateEvent();
				e.Type = EventType.INBOUND;
				e.Timestamp.Seconds = 1700000000;
				e.Timestamp.Microseconds = 42;
				e.Blocked = true;
				e.InstanceID.TransactionID = new string('t', 300);
				e.InstanceID.TransactionData["data"] = new byte[] { (byte)'a', (byte)' ', 0xff };
				e.HorizontalID.Caller = (Caller)230;
				e.HorizontalID.Link = "up";
				e.HorizontalID.Stitches["s"] = "1";
				e.VerticalID.Caller = Caller.CICS;
				e.VerticalID.LinkBytes = new byte[] { 1, 2 };
				e.VerticalID.Stitches[new byte[] { (byte)'b' }] = null;
				e.HorizontalContext["h"] = "x=y";
				e.VerticalContext["v"] = "";
				server.Track(e);
				// Values are percent-encoded: space as %20, byte 0xff as %FF, '=' as %3D, bytes 1
				// and 2 as %01%02; a null stitch value prints as empty, CICS as 8, and the
				// 300-character transaction ID is sent whole.
				Assert.Equal("token=" + server.GetToken() + " type=2 time=1700000000.000042 blocked=1 txid="
					+ new string('t', 300) + " txdata={data=a%20%FF} h.caller=230 h.link=up h.stitches={s=1}"
					+ " v.caller=8 v.link=%01%02 v.stitches={b=} hctx={h=x%3Dy} vctx={v=}", collector.ReadLine());

				// Changing a timestamp taken from NOW leaves NOW at 0:0 for the next event.
				e.Timestamp = Timestamp.NOW;
				e.Timestamp.Seconds = 1;
				e.Timestamp = Timestamp.NOW;
				server.Track(e);
				// Fields are space-separated and begin token=, type=, so index 2 is the time=
				// field.
				string time = collector.ReadLine().Split(' ')[2];
				double now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() / 1000.0;
				// The time must match the current clock, from ten seconds back to one second
				// ahead.
				Assert.InRange(double.Parse(time.Substring("time=".Length), CultureInfo.InvariantCulture), now - 10, now + 1);

				// An entry that is neither string nor bytes fails the track; the session goes on.
				PlainContextEvent plain = new PlainContextEvent();
				plain.Context["a"] = "1";
				plain.Context["b"] = 2;
				// Both the integer value under b and the integer key 3 must be removed before
				// Track accepts the event; either one alone fails it.
				plain.Context[3] = "c";
				Assert.Throws<InvalidCastException>(() => server.Track(plain));
				plain.Context.Remove("b");
				Assert.Throws<InvalidCastException>(() => server.Track(plain));
				plain.Context.Remove(3);
				server.Track(plain);
				Assert.EndsWith(" hctx={a=1} vctx={}", collector.ReadLine());
			}
		}

		[Fact]
		public void Track_WithoutCollectorThrows()
		{
			string address;
			using (Socket socket = Unlistened(out address))
			using (IServer server = ServerFactory.GetServer(address))
			{
				// Connecting to the socket that does not listen fails with this message and a
				// nonzero code.
				TTAPIException e = Assert.Throws<TTAPIException>(() => server.Track(server.CreateEvent()));
				Assert.NotEqual(0, e.Code);
				Assert.Equal("cannot connect to the transport address", e.Message);
			}
		}

		[Fact]
		public void GetToken_IsKeptInTheTokenFile()
		{
			string tokenFile = NewTokenFile();
			int[] tokens = new int[2];
			using (Collector collector = new Collector())
			{
				for (int i = 0; i < tokens.Length; i++)
				{
					using (IServer server = ServerFactory.GetServer(collector.Address))
					{
						server.TokenFile = tokenFile;
						tokens[i] = server.GetToken();
					}
				}
			}
			// Two sessions on one token file get the same positive token, and the file holds it as
			// text.
			Assert.True(tokens[0] > 0);
			Assert.Equal(tokens[0], tokens[1]);
			Assert.Equal(tokens[0].ToString(), File.ReadAllText(tokenFile).Trim());
			File.Delete(tokenFile);
		}

		[Fact]
		public void Close_EndsTheSessionOnce()
		{
			using (Collector collector = new Collector())
			{
				IServer server = ServerFactory.GetServer(collector.Address);
				server.Track(server.CreateEvent());
				Assert.NotNull(collector.ReadLine());

				// Closing ends the TCP stream, so the Collector reads null; the second Close and
				// the Dispose after it must not throw.
				server.Close();
				Assert.True(server.Closed);
				Assert.Null(collector.ReadLine());
				server.Close();
				server.Dispose();
			}
		}
	}
}
