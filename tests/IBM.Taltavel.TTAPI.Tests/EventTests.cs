/*
 * Sets each part of a new event to a value it must refuse and checks the exception type, so the
 * rules hold at assignment time with no tracking involved.
 */
namespace IBM.Taltavel.TTAPI.Tests
{
	using System;
	using System.Collections;
	using IBM.Taltavel.TTAPI;
	using Xunit;

	/// <summary>
	/// The rules an event's parts enforce when they are set, before anything reaches the library.
	/// </summary>
	public class EventTests
	{
		/// <summary>
		/// The session is disposed before the event is used; these tests only set the event's parts
		/// and never track it.
		/// </summary>
		private static IEvent NewEvent()
		{
			using (IServer server = ServerFactory.GetServer(":127.0.0.1:5455"))
				return server.CreateEvent();
		}

		[Fact]
		public void EventParts_RefuseWhatCannotBeSent()
		{
			IEvent e = NewEvent();
			// A microseconds value of 1000000 is refused, so the fraction stays below one second;
			// callers 199 and 256 are refused while 230 is kept.
			Assert.Throws<ArgumentException>(() => e.Type = (EventType)20);
			Assert.Throws<ArgumentOutOfRangeException>(() => e.Timestamp.Microseconds = 1000000);
			Assert.Throws<ArgumentException>(() => e.HorizontalID.Caller = (Caller)199);
			Assert.Throws<ArgumentException>(() => e.HorizontalID.Caller = (Caller)256);
			e.HorizontalID.Caller = (Caller)230;
			Assert.Equal((Caller)230, e.HorizontalID.Caller);
			// Byte lengths are capped: 256 bytes is too long for a link, and 65536 too long for a
			// transaction ID.
			Assert.Throws<ArgumentOutOfRangeException>(() => e.VerticalID.LinkBytes = new byte[256]);
			Assert.Throws<ArgumentOutOfRangeException>(() => e.InstanceID.TransactionIDBytes = new byte[65536]);
		}

		[Fact]
		public void Dictionaries_CheckKeysAndValues()
		{
			// Keys must be non-empty strings or byte arrays shorter than 256, and values strings
			// or byte arrays; a refused assignment stores nothing.
			IDictionary d = NewEvent().HorizontalContext;
			Assert.Throws<ArgumentException>(() => d[null] = "v");
			Assert.Throws<ArgumentOutOfRangeException>(() => d[""] = "v");
			Assert.Throws<ArgumentOutOfRangeException>(() => d.Add(new string('k', 256), "v"));
			Assert.Throws<ArgumentOutOfRangeException>(() => d[new byte[0]] = "v");
			Assert.Throws<ArgumentException>(() => d[1] = "v");
			Assert.Throws<ArgumentException>(() => d["k"] = 1);
			Assert.Throws<ArgumentOutOfRangeException>(() => d["k"] = new byte[65536]);
			Assert.Empty(d);
		}
	}
}
