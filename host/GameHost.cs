using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Host
{
	public class Options
	{
		public string title = "";
		public bool offline, android, flight;
		public string dataPath, scene;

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
					case "--scene": o.scene = args[++i]; break;
					case "--flight": o.flight = true; break;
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
			StandIn.LoadScene(options.scene ?? Scenes.Boot);
			Report();
		}

		public void Frames(int n)
		{
			for (int i = 0; i < n && !quit; i++)
			{
				StandIn.SetTouches(touches.Values.ToArray());
				StandIn.Step(FrameSeconds);
				if (StandIn.quitRequested) quit = true;
				// a touch begins, moves or ends for one frame, then rests where it is or is gone
				foreach (int id in touches.Keys.ToList())
				{
					Touch t = touches[id];
					if (t.phase == TouchPhase.Ended) touches.Remove(id);
					else { t.phase = TouchPhase.Stationary; t.deltaPosition = Vector2.zero; touches[id] = t; }
				}
			}
		}

		readonly Dictionary<int, Touch> touches = new Dictionary<int, Touch>();

		void TouchAt(int id, float x, float y, string phase)
		{
			var p = new Vector2(x, y);
			touches.TryGetValue(id, out Touch t);
			Vector2 from = touches.ContainsKey(id) ? t.position : p;
			TouchPhase ph = phase == "began" ? TouchPhase.Began : phase == "moved" ? TouchPhase.Moved : phase == "ended" ? TouchPhase.Ended
				: throw new ArgumentException("touch phase is began, moved or ended");
			touches[id] = new Touch { fingerId = id, position = p, deltaPosition = p - from, phase = ph };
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
					case "wait": Wait(F(a[1])); return;
					case "screen": PrintScreen(); return;
					case "log": StandIn.logOn = a[1] == "on"; return;
					case "quit": quit = true; return;
					case "click": Click(string.Join(" ", a.Skip(1))); break;
					case "type": Type(a[1], string.Join(" ", a.Skip(2))); break;
					case "slide": Find<Slider>(a[1]).value = F(a[2]); break;
					case "key": Key((KeyCode)Enum.Parse(typeof(KeyCode), a[1], true), a.Length > 2 ? F(a[2]) : 0); break;
					case "mouse": Mouse(F(a[1]), F(a[2]), a.Length > 3 ? a[3] : ""); break;
					case "axis":
						StandIn.SetAxis(a[1], F(a[2]));
						Wait(a.Length > 3 ? F(a[3]) : FrameSeconds);
						StandIn.SetAxis(a[1], null);
						return;
					case "touch": TouchAt(int.Parse(a[1]), F(a[2]), F(a[3]), a[4]); break;
					case "drag": Drag(string.Join(" ", a.Skip(1).Take(a.Length - 2)), a[a.Length - 1]); break;
					case "button": InspectorButton(a[1], a[2]); break;
					default: output.WriteLine("unknown command: " + a[0]); return;
				}
				Wait(FrameSeconds);
			}
			catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException)
			{
				output.WriteLine("bad arguments: " + line.Trim());
			}
			catch (ArgumentException e)
			{
				output.WriteLine(e.Message);
			}
		}

		// the active Selectable of that type whose object name or path ends with the name
		T Find<T>(string name, Func<T, bool> kind = null) where T : Selectable
		{
			T found = UnityEngine.Object.FindObjectsOfType<T>()
				.Where(x => kind == null || kind(x))
				.Where(x => x.name == name || Path(x.transform).EndsWith("/" + name) || Path(x.transform) == name || Label(x) == name || LabelUnder(x, name))
				.OrderByDescending(x => x.IsInteractable()).FirstOrDefault();
			if (found == null) throw new ArgumentException("nothing to " + (kind == null ? "use" : "click") + " named " + name);
			return found;
		}

		// "<parent>/<label>": the one under that parent that reads the label (rows made from one prefab share their path)
		static bool LabelUnder(Selectable s, string name)
		{
			int i = name.LastIndexOf('/');
			return i > 0 && s.transform.parent != null && Path(s.transform.parent).EndsWith("/" + name.Substring(0, i)) && Label(s) == name.Substring(i + 1);
		}

		// the text a player reads on it
		static string Label(Selectable s) => s.GetComponentsInChildren<Text>().Select(t => t.text).FirstOrDefault(t => !string.IsNullOrEmpty(t));

		void Click(string name)
		{
			Selectable s = Find<Selectable>(name, x => x is IPointerClickHandler);
			if (!s.IsInteractable()) output.WriteLine("  (not interactable: " + Path(s.transform) + ")");
			// every click handler of the object, as the event system sends it (an inventory item is a button and its own handler)
			foreach (IPointerClickHandler h in s.GetComponents<IPointerClickHandler>()) h.OnPointerClick(new PointerEventData(EventSystem.current));
		}

		void Type(string name, string text)
		{
			InputField f = Find<InputField>(name);
			f.text = text;
			f.onEndEdit.Invoke(f.text);
		}

		void Key(KeyCode k, float seconds)
		{
			StandIn.PressKey(k);
			Wait(Math.Max(seconds, FrameSeconds));
			StandIn.ReleaseKey(k);
		}

		// `drag <from> <to>`: a press on the first (the input module selects a selectable it presses), its drag onto the second (a drop
		// handler named so) and the drop there, then the drag's end on the first if it is still shown: the objects' own handlers
		void Drag(string from, string to)
		{
			GameObject a = Find<Selectable>(from, x => x.GetComponent<IBeginDragHandler>() != null).gameObject;
			var b = (IDropHandler)UnityEngine.Object.FindObjectsOfType<MonoBehaviour>().FirstOrDefault(x => x is IDropHandler && (x.name == to || Path(x.transform).EndsWith("/" + to)))
				?? throw new ArgumentException("nothing to drop on named " + to);
			var data = new PointerEventData(EventSystem.current);
			data.selectedObject = a;
			StandIn.SetMouse(((Component)b).transform.position);
			foreach (IBeginDragHandler h in a.GetComponents<IBeginDragHandler>()) h.OnBeginDrag(data);
			foreach (IDragHandler h in a.GetComponents<IDragHandler>()) h.OnDrag(data);
			b.OnDrop(data);
			if (a && a.activeInHierarchy) foreach (IEndDragHandler h in a.GetComponents<IEndDragHandler>()) h.OnEndDrag(data);
		}

		void Mouse(float x, float y, string action)
		{
			StandIn.SetMouse(new Vector3(x, y, 0));
			if (action == "down" || action == "click") StandIn.PressKey(KeyCode.Mouse0);
			if (action == "click") Frames(1);
			if (action == "up" || action == "click") StandIn.ReleaseKey(KeyCode.Mouse0);
		}

		// an inspector [Button] method of an active component (named by its class), run as the editor runs it
		void InspectorButton(string component, string method)
		{
			MonoBehaviour c = UnityEngine.Object.FindObjectsOfType<MonoBehaviour>().FirstOrDefault(x => x.GetType().Name == component)
				?? throw new ArgumentException("no active " + component);
			System.Reflection.MethodInfo m = null;
			for (System.Type t = c.GetType(); t != null && m == null; t = t.BaseType)
				m = t.GetMethod(method, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly, null, System.Type.EmptyTypes, null);
			if (m == null || !m.IsDefined(typeof(Sirenix.OdinInspector.ButtonAttribute), false)) throw new ArgumentException("no button " + method + " on " + component);
			try { m.Invoke(c, null); output.WriteLine("  " + component + "." + method + " done"); }
			catch (System.Reflection.TargetInvocationException e) { Debug.LogException(e.InnerException); }
		}

		static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);

		// what a player sees: the active texts and the bars
		Dictionary<string, string> Visible()
		{
			var d = new Dictionary<string, string>();
			foreach (Text t in UnityEngine.Object.FindObjectsOfType<Text>())
				if (t.enabled && !string.IsNullOrEmpty(t.text)) d[Unique(d, Path(t.transform)) + " (text)"] = t.text.Replace("\n", " | ");
			foreach (Image img in UnityEngine.Object.FindObjectsOfType<Image>())
				if (img.enabled && img.fillAmount < 1f || shown.ContainsKey(Path(img.transform) + " (bar)"))
					d[Path(img.transform) + " (bar)"] = img.fillAmount.ToString("0.00", CultureInfo.InvariantCulture);
			return d;
		}

		// rows made from one prefab share a path: the second is shown as "path #2"
		static string Unique(Dictionary<string, string> d, string path)
		{
			string p = path;
			for (int n = 2; d.ContainsKey(p + " (text)"); n++) p = path + " #" + n;
			return p;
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
			// where the local player stands and which way it faces, as the view shows it (heading 0 is north, +z; 90 is east, +x)
			if (GameManager.ins && GameManager.ins.localCtrl)
			{
				Transform t = GameManager.ins.localCtrl.transform;
				output.WriteLine(string.Format(CultureInfo.InvariantCulture, "  [player] position ({0:0.0}, {1:0.0}, {2:0.0}) heading {3:0}", t.position.x, t.position.y, t.position.z, t.eulerAngles.y));
			}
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
