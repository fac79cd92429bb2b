using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Host
{
	// `dotnet run --project host [--title simple] [--offline] [--android]`: plays the game from the boot
	// scene and reads one command a line from standard input (see README).
	static class Program
	{
		static int Main(string[] args)
		{
			var host = new GameHost(Options.Parse(args), Console.Out);
			host.Boot();
			var lines = new BlockingCollection<string>();
			new Thread(() =>
			{
				string l;
				while ((l = Console.In.ReadLine()) != null) lines.Add(l);
				lines.CompleteAdding();
			}) { IsBackground = true }.Start();

			while (!host.quit)
			{
				if (lines.TryTake(out string line, TimeSpan.FromSeconds(GameHost.FrameSeconds))) host.Exec(line);
				else if (lines.IsCompleted) break;
				else host.Frames(1);
			}
			return 0;
		}
	}
}
