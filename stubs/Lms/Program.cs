// Replacement LMS server for tests and the host (not the real Zalnonex LMS).
// This file: the command line. Zalnonex.Lms --port N [--data DIR] [--content DIR]
// (port 0 takes a free port; data and content default to the data/ and course/ folders beside the program).
using System;
using System.IO;
using System.Threading;

namespace Zalnonex.Lms
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			int port = -1;
			string data = Path.Combine(AppContext.BaseDirectory, "data");
			string content = Path.Combine(AppContext.BaseDirectory, "course");
			for (int i = 0; i < args.Length; i++)
			{
				string value = i + 1 < args.Length ? args[i + 1] : null;
				if (args[i] == "--port" && int.TryParse(value, out int p)) { port = p; i++; }
				else if (args[i] == "--data" && value != null) { data = value; i++; }
				else if (args[i] == "--content" && value != null) { content = value; i++; }
				else { port = -1; break; }
			}
			if (port < 0 || port > 65535)
			{
				Console.Error.WriteLine("usage: Zalnonex.Lms --port N [--data DIR] [--content DIR]");
				return 2;
			}
			var server = new LmsServer(data, content);
			server.Start(port);
			Console.WriteLine("LMS listening on " + server.url);
			Thread.Sleep(Timeout.Infinite);
			return 0;
		}
	}
}
