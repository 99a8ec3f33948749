// Stand-in for the CTI OS server, which can't be had here. It listens on 127.0.0.1 (port 42028,
// or the port given as the first argument) and answers the client library's requests from the
// state it keeps. A line "call <instrument>" typed on its console offers an inbound
// call to a logged-in instrument, standing in for a caller on the phone network.
using System;
using System.Threading;

namespace CtiOsServer
{
	class Program
	{
		static void Main(string[] args)
		{
			int port = args.Length > 0 ? int.Parse(args[0]) : 42028;
			StandInServer server = new StandInServer(port);
			server.Start();
			Console.WriteLine("CTI OS stand-in listening on 127.0.0.1:" + server.Port);
			string line;
			while ((line = Console.ReadLine()) != null)
			{
				string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
				if (words.Length >= 2 && words[0] == "call")
					Console.WriteLine(server.OfferCall(words[1]) ? "offered" : "no agent logged in on " + words[1]);
				else if (words.Length > 0)
					Console.WriteLine("commands: call <instrument>");
			}
			// With no console left to read, serve until the process is stopped.
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
