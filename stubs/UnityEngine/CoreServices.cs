// Stand-in for Unity's Input, Screen, Application, PlayerPrefs (kept in a file), Debug and
// JsonUtility (through Newtonsoft.Json, with Unity's field rules). Input state is set by the host.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
	public enum KeyCode
	{
		None, Backspace, Tab, Return, Escape, Space, Delete,
		Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		UpArrow, DownArrow, RightArrow, LeftArrow, F1, F2, F3, F4, F5,
		RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt, Mouse0, Mouse1, Mouse2
	}
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public TouchPhase phase { get; set; }
	}

	public static class Input
	{
		static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> nextDown = new HashSet<KeyCode>(), nextUp = new HashSet<KeyCode>();
		static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
		static Vector3 lastMouse;
		static Touch[] touchList = new Touch[0];

		public static Vector3 mousePosition { get; private set; }
		public static Touch[] touches => touchList.ToArray();
		public static int touchCount => touchList.Length;
		public static Touch GetTouch(int index) => touchList[index];

		public static bool GetKey(KeyCode k) => held.Contains(k);
		public static bool GetKeyDown(KeyCode k) => down.Contains(k);
		public static bool GetKeyUp(KeyCode k) => up.Contains(k);
		public static bool GetMouseButton(int b) => GetKey(KeyCode.Mouse0 + b);
		public static bool GetMouseButtonDown(int b) => GetKeyDown(KeyCode.Mouse0 + b);
		public static bool GetMouseButtonUp(int b) => GetKeyUp(KeyCode.Mouse0 + b);
		public static float GetAxisRaw(string axisName) => GetAxis(axisName);
		/// <summary>
		/// GetAxisRaw lands here too: Unity's GetAxis smooths keyboard axes over several frames,
		/// while this returns the raw -1, 0 or 1 at once.
		/// </summary>
		public static float GetAxis(string axisName)
		{
			if (axes.TryGetValue(axisName, out float v)) return v;
			switch (axisName)
			{
				case "Horizontal": return (GetKey(KeyCode.D) || GetKey(KeyCode.RightArrow) ? 1 : 0) - (GetKey(KeyCode.A) || GetKey(KeyCode.LeftArrow) ? 1 : 0);
				case "Vertical": return (GetKey(KeyCode.W) || GetKey(KeyCode.UpArrow) ? 1 : 0) - (GetKey(KeyCode.S) || GetKey(KeyCode.DownArrow) ? 1 : 0);
				case "Mouse X": return (mousePosition.x - lastMouse.x) * 0.1f;
				case "Mouse Y": return (mousePosition.y - lastMouse.y) * 0.1f;
			}
			// An axis name the host has not set and that is not listed above gives 0 here, where
			// Unity throws an ArgumentException for an axis that is not set up.
			return 0;
		}

		// -- set by the host through StandIn --
		internal static void Press(KeyCode k) { nextDown.Add(k); }
		internal static void Release(KeyCode k) { nextUp.Add(k); }
		internal static void SetAxis(string name, float? value) { if (value.HasValue) axes[name] = value.Value; else axes.Remove(name); }
		internal static void SetMouse(Vector3 p) { mousePosition = p; }
		internal static void SetTouches(Touch[] t) { touchList = t; }
		internal static void BeginFrame()
		{
			foreach (KeyCode k in nextDown) { if (held.Add(k)) down.Add(k); }
			foreach (KeyCode k in nextUp) { if (held.Remove(k)) up.Add(k); }
			nextDown.Clear(); nextUp.Clear();
		}
		internal static void EndFrame() { down.Clear(); up.Clear(); lastMouse = mousePosition; }
		internal static void Reset() { held.Clear(); down.Clear(); up.Clear(); nextDown.Clear(); nextUp.Clear(); axes.Clear(); touchList = new Touch[0]; mousePosition = lastMouse = Vector3.zero; }
	}

	public struct Resolution { public int width { get; set; } public int height { get; set; } public int refreshRate { get; set; } }
	public static class SleepTimeout { public const int NeverSleep = -1; public const int SystemSetting = -2; }

	public static class Screen
	{
		public static int width { get; internal set; } = 1280;
		public static int height { get; internal set; } = 720;
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
		/// <summary>
		/// Reports the window size and a fixed 60 Hz; in Unity this is the display's own
		/// resolution, not the window's.
		/// </summary>
		public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRate = 60 };
		/// <summary>
		/// The fullscreen argument is ignored and the size changes at once.
		/// </summary>
		public static void SetResolution(int w, int h, bool fullscreen) { width = w; height = h; }
	}

	public enum RuntimePlatform { WindowsEditor, WindowsPlayer, LinuxPlayer, Android, IPhonePlayer }
	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
	public enum SystemLanguage { English, Korean }

	public static class Application
	{
		public static RuntimePlatform platform { get; internal set; } = RuntimePlatform.LinuxPlayer;
		public static NetworkReachability internetReachability { get; internal set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
		public static SystemLanguage systemLanguage { get; internal set; } = SystemLanguage.English;
		public static int targetFrameRate { get; set; } = -1;
		public static string persistentDataPath { get; internal set; } =
			Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "game-standin");
		public static string dataPath => AppContext.BaseDirectory;
		/// <summary>
		/// Only logs the address; Unity opens it in the system browser.
		/// </summary>
		public static void OpenURL(string url) => Debug.Log("open url: " + url);
		/// <summary>
		/// Only sets a flag for the host to read; Unity's Quit ends the player.
		/// </summary>
		public static void Quit() { StandIn.quitRequested = true; Debug.Log("application quit"); }
	}

	public static class PlayerPrefs
	{
		static Dictionary<string, string> data;
		static string file => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
		static Dictionary<string, string> Data
		{
			get
			{
				if (data == null)
					data = File.Exists(file) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(file)) : new Dictionary<string, string>();
				return data;
			}
		}
		static void Write() { Directory.CreateDirectory(Application.persistentDataPath); File.WriteAllText(file, JsonConvert.SerializeObject(data, Formatting.Indented)); }
		internal static void Reload() => data = null;

		public static bool HasKey(string key) => Data.ContainsKey(key);
		public static string GetString(string key, string defaultValue = "") => Data.TryGetValue(key, out string v) ? v : defaultValue;
		/// <summary>
		/// Each change is written to the file at once; Unity keeps changes in memory until Save or
		/// a normal quit.
		/// </summary>
		public static void SetString(string key, string value) { Data[key] = value; Write(); }
		public static void DeleteAll() { Data.Clear(); Write(); }
		public static void Save() => Write();
	}

	public static class Debug
	{
		public static void Log(object message) => StandIn.Print("log", message?.ToString() ?? "Null");
		public static void LogWarning(object message) => StandIn.Print("warning", message?.ToString() ?? "Null");
		public static void LogError(object message) => StandIn.Print("error", message?.ToString() ?? "Null");
		public static void LogException(Exception e) => StandIn.Print("exception", e.ToString());
		// lines drawn for the editor's scene view: there is no scene view here
		public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color = default, float duration = 0) { }
	}

	public static class JsonUtility
	{
		/// <summary>
		/// Dictionary fields go through Newtonsoft.Json's own dictionary handling and come out as
		/// JSON objects, while Unity's JsonUtility leaves them out.
		/// </summary>
		class UnityFields : DefaultContractResolver
		{
			protected override List<MemberInfo> GetSerializableMembers(Type t)
			{
				var list = new List<MemberInfo>();
				for (Type x = t; x != null && x != typeof(object) && x.Assembly != typeof(Object).Assembly; x = x.BaseType)
					foreach (FieldInfo f in x.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (!f.IsDefined(typeof(NonSerializedAttribute)) && (f.IsPublic || f.IsDefined(typeof(SerializeField)))
							&& (!typeof(Object).IsAssignableFrom(f.FieldType)) && !typeof(Delegate).IsAssignableFrom(f.FieldType)) list.Add(f);
				return list;
			}
			protected override JsonProperty CreateProperty(MemberInfo m, MemberSerialization ms)
			{
				JsonProperty p = base.CreateProperty(m, ms);
				p.Readable = p.Writable = true;
				return p;
			}
		}
		static readonly JsonSerializerSettings settings = new JsonSerializerSettings { ContractResolver = new UnityFields(), ReferenceLoopHandling = ReferenceLoopHandling.Ignore };

		public static string ToJson(object obj) => ToJson(obj, false);
		public static string ToJson(object obj, bool prettyPrint) => JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, settings);
		public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json, settings);
		public static void FromJsonOverwrite(string json, object target) => JsonConvert.PopulateObject(json, target, settings);
	}
}

namespace UnityEngine
{
	public static partial class StandIn
	{
		public static bool quitRequested;
		public static void PressKey(KeyCode k) => Input.Press(k);
		public static void ReleaseKey(KeyCode k) => Input.Release(k);
		public static void SetAxis(string name, float? value) => Input.SetAxis(name, value);
		public static void SetMouse(Vector3 position) => Input.SetMouse(position);
		public static void SetTouches(params Touch[] touches) => Input.SetTouches(touches);
		public static void SetPlatform(RuntimePlatform p) => Application.platform = p;
		public static void SetInternet(bool reachable) => Application.internetReachability = reachable ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;
		public static void SetScreen(int width, int height) { Screen.width = width; Screen.height = height; }
		public static void SetDataPath(string path) { Application.persistentDataPath = path; PlayerPrefs.Reload(); }
	}
}
