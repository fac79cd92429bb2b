using System;
using System.IO;
using System.Linq;
using Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	// Drives the host in-process: the same scenes and commands as `dotnet run --project host`.
	public class Play : IDisposable
	{
		public readonly StringWriter output = new StringWriter();
		public readonly GameHost host;
		public readonly string data;
		readonly bool ownData;

		public Play(params string[] args) : this(null, args) { }

		// a second run on the data folder an earlier run saved into
		public static Play Again(string dataFolder, params string[] args) => new Play(dataFolder, args);

		Play(string dataFolder, string[] args)
		{
			ownData = dataFolder == null;
			data = dataFolder ?? Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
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

		// the text shown now by the active Text whose object name (or path end) is given
		public string Text(string name) =>
			UnityEngine.Object.FindObjectsOfType<Text>().Where(t => t.name == name || GameHost.Path(t.transform).EndsWith(name)).Select(t => t.text).FirstOrDefault();

		public T Find<T>(string name) where T : Component =>
			UnityEngine.Object.FindObjectsOfType<T>().FirstOrDefault(c => c.name == name);

		public string Scene => StandIn.ActiveSceneName;

		public void Dispose()
		{
			if (ownData && Directory.Exists(data)) Directory.Delete(data, true);
		}
	}
}
