/*
 * Declares a disposable connection contract that creates events, submits them for tracking, and
 * exposes connection-retry and queue settings.
 */
using System;

namespace IBM.Taltavel.TTAPI
{
	public interface IServer : IDisposable
	{
		string Address { get; }
		string TokenFile { get; set; }
		bool Closed { get; }
		uint ConnectTimeout { get; set; }
		uint ConnectRetries { get; set; }
		uint ConnectRetryInterval { get; set; }
		ushort QueueSize { get; set; }

		IEvent CreateEvent();

		void Track(IEvent eventobj);

		void Close();

		int GetToken();
	}
}
