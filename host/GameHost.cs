using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
	public class Options
	{
		public string title = "";
		public bool offline, android;
		public string dataPath;

		public static Options Parse(string[] args)
		{
			var o = new Options();
			for (int i = 0; i < args.Length; i++)
			{
				switch (args[i])
				{
					case "--title": o.title = args[++i]; break;
					case "--offline": o.offline = true; break;
					case "--android": o.android = true; break;
					case "--data": o.dataPath = args[++i]; break;
					default: throw new ArgumentException("unknown option " + args[i]);
				}
			}
			return o;
		}
	}

	// The engine's part: builds the scenes, runs the frame loop and turns typed commands into input.
	public class GameHost
	{
		public const float FrameSeconds = 1f / 30f;
		public readonly Options options;
		readonly TextWriter output;
		public bool quit;
		Dictionary<string, string> shown = new Dictionary<string, string>();
		string shownScene = "";

		public GameHost(Options options, TextWriter output)
		{
			this.options = options;
			this.output = output;
		}

		public void Boot()
		{
			StandIn.Reset();
			StandIn.output = s => output.WriteLine(s);
			if (options.dataPath != null) StandIn.SetDataPath(options.dataPath);
			StandIn.SetInternet(!options.offline);
			StandIn.SetPlatform(options.android ? RuntimePlatform.Android : RuntimePlatform.LinuxPlayer);
			Scenes.Register(this);
			StandIn.LoadScene(Scenes.Boot);
			Report();
		}

		public void Frames(int n)
		{
			for (int i = 0; i < n && !quit; i++)
			{
				StandIn.Step(FrameSeconds);
				if (StandIn.quitRequested) quit = true;
			}
		}

		// runs game time, printing what changed on screen every quarter second
		public void Wait(float seconds)
		{
			int frames = Mathf.Max(1, Mathf.RoundToInt(seconds / FrameSeconds));
			for (int i = 1; i <= frames && !quit; i++)
			{
				Frames(1);
				if (i % 8 == 0 || i == frames) Report();
			}
		}

		public void Exec(string line)
		{
			string[] a = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			if (a.Length == 0 || a[0].StartsWith("#")) return;
			output.WriteLine("> " + line.Trim());
			try
			{
				switch (a[0])
				{
					case "wait": Wait(F(a[1])); break;
					case "screen": PrintScreen(); break;
					case "log": StandIn.logOn = a[1] == "on"; break;
					case "quit": quit = true; break;
					default: output.WriteLine("unknown command: " + a[0]); break;
				}
			}
			catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException)
			{
				output.WriteLine("bad arguments: " + line.Trim());
			}
		}

		static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);

		// what a player sees: the active texts and the bars
		Dictionary<string, string> Visible()
		{
			var d = new Dictionary<string, string>();
			foreach (Text t in UnityEngine.Object.FindObjectsOfType<Text>())
				if (t.enabled && !string.IsNullOrEmpty(t.text)) d[Path(t.transform) + " (text)"] = t.text;
			foreach (Image img in UnityEngine.Object.FindObjectsOfType<Image>())
				if (img.enabled && img.fillAmount < 1f || shown.ContainsKey(Path(img.transform) + " (bar)"))
					d[Path(img.transform) + " (bar)"] = img.fillAmount.ToString("0.00", CultureInfo.InvariantCulture);
			return d;
		}

		public void Report()
		{
			if (StandIn.ActiveSceneName != shownScene)
			{
				shownScene = StandIn.ActiveSceneName;
				output.WriteLine("[scene] " + shownScene);
			}
			Dictionary<string, string> now = Visible();
			foreach (var kv in now)
				if (!shown.TryGetValue(kv.Key, out string old) || old != kv.Value) output.WriteLine("  " + kv.Key + ": " + kv.Value);
			foreach (string gone in shown.Keys.Where(k => !now.ContainsKey(k))) output.WriteLine("  " + gone + ": (gone)");
			shown = now;
		}

		void PrintScreen()
		{
			output.WriteLine("[scene] " + StandIn.ActiveSceneName);
			foreach (var kv in Visible().OrderBy(k => k.Key)) output.WriteLine("  " + kv.Key + ": " + kv.Value);
			foreach (Selectable s in UnityEngine.Object.FindObjectsOfType<Selectable>().Where(x => x.IsInteractable()))
				output.WriteLine("  [" + s.GetType().Name.ToLowerInvariant() + "] " + Path(s.transform) + Value(s));
		}

		static string Value(Selectable s)
		{
			switch (s)
			{
				case Toggle t: return " = " + (t.isOn ? "on" : "off");
				case Slider sl: return " = " + sl.value.ToString("0.##", CultureInfo.InvariantCulture);
				case InputField f: return " = \"" + f.text + "\"";
				default: return "";
			}
		}

		public static string Path(Transform t) => t.parent == null ? t.name : Path(t.parent) + "/" + t.name;
	}
}
