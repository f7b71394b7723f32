namespace TrackExample
{
	using System;
	using IBM.Taltavel.TTAPI;

	/// <summary>
	/// Tracks one transaction: TrackExample [address [transaction id [token file]]].
	/// </summary>
	public static class Program
	{
		/// <summary>
		/// Sends a STARTED and a FINISHED event, prints the session's token and closes the session.
		/// </summary>
		public static int Main(string[] args)
		{
			string address = args.Length > 0 ? args[0] : null;
			string transactionID = args.Length > 1 ? args[1] : "T-1";

			try
			{
				using (IServer server = address == null ? ServerFactory.GetServer() : ServerFactory.GetServer(address))
				{
					if (args.Length > 2)
						server.TokenFile = args[2];

					IEvent started = server.CreateEvent();
					started.Type = EventType.STARTED;
					started.InstanceID.TransactionID = transactionID;
					started.InstanceID.TransactionData["source"] = "TrackExample";
					started.HorizontalID.Caller = Caller.DOTNET;
					started.HorizontalID.Link = "TrackExample";
					server.Track(started);

					IEvent finished = server.CreateEvent();
					finished.Type = EventType.FINISHED;
					finished.InstanceID.TransactionID = transactionID;
					server.Track(finished);

					Console.WriteLine("token: " + server.GetToken());
				}
				return 0;
			}
			catch (TTAPIException e)
			{
				Console.WriteLine("TTAPI error " + e.Code + ": " + e.Message);
				return 1;
			}
		}
	}
}
