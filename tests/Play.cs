using System;
using System.IO;
using Host;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	// Drives the host in-process: the same scenes and commands as `dotnet run --project host`.
	public class Play : IDisposable
	{
		public readonly StringWriter output = new StringWriter();
		public readonly GameHost host;
		readonly string data = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));

		public Play(params string[] args)
		{
			var options = Options.Parse(args);
			options.dataPath = data;
			host = new GameHost(options, output);
			host.Boot();
		}

		// runs the commands and returns what they printed
		public string Run(params string[] commands)
		{
			int from = output.GetStringBuilder().Length;
			foreach (string c in commands) host.Exec(c);
			return output.ToString().Substring(from);
		}

		public void Dispose()
		{
			if (Directory.Exists(data)) Directory.Delete(data, true);
		}
	}
}
