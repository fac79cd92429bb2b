// Stand-in for Unity's player loop, Time, scenes (SceneManager) and Resources. `StandIn` holds the
// calls that the console host makes in the engine's place: step a frame, register scenes and
// resources, set input; Unity itself has no such class.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Time
	{
		public static float deltaTime { get; internal set; }
		public static float unscaledDeltaTime { get; internal set; }
		public static float time { get; internal set; }
		public static float unscaledTime { get; internal set; }
		/// <summary>
		/// This is the sum of the stepped frame times, so it stays fixed within a frame. In Unity
		/// it reads the real clock and advances even during a frame.
		/// </summary>
		public static float realtimeSinceStartup => unscaledTime;
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float timeScale { get; set; } = 1f;
		public static int frameCount { get; internal set; }
	}

	/// <summary>
	/// Scene is a class here and is compared by reference, whereas Unity's Scene is a struct.
	/// </summary>
	public class Scene
	{
		public string name { get; internal set; }
		public int buildIndex { get; internal set; }
		internal bool isAsset;
		/// <summary>
		/// True only for the active scene. In Unity, additively loaded scenes also report true.
		/// </summary>
		public bool isLoaded => this == StandIn.activeScene;
	}

	public class AsyncOperation : YieldInstruction
	{
		public float progress { get; internal set; }
		public bool isDone { get; internal set; }
		public bool allowSceneActivation { get; set; } = true;
		internal string scene;
	}

	namespace SceneManagement
	{
		public enum LoadSceneMode { Single, Additive }
		/// <summary>
		/// No overload here takes a LoadSceneMode, so every load replaces the active scene, as
		/// Single mode does in Unity.
		/// </summary>
		public static class SceneManager
		{
			public static Scene GetActiveScene() => StandIn.activeScene;
			public static void LoadScene(string sceneName) => StandIn.LoadSceneAsync(sceneName, 0f);
			public static void LoadScene(int index) => LoadScene(StandIn.SceneName(index));
			public static AsyncOperation LoadSceneAsync(string sceneName) => StandIn.LoadSceneAsync(sceneName, StandIn.sceneLoadSeconds);
			public static AsyncOperation LoadSceneAsync(int index) => LoadSceneAsync(StandIn.SceneName(index));
		}
	}

	public static class Resources
	{
		public static Object Load(string path) => Load(path, typeof(Object));
		public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
		public static Object Load(string path, Type type)
		{
			StandIn.resources.TryGetValue(path, out Object o);
			// For a path that is not registered, Sprite, AudioClip, Texture and Material types get
			// a named blank placeholder, reused per type and path. Unity returns null for a
			// missing path.
			return o ? As(o, type) : StandIn.Placeholder(path, type);
		}
		// a prefab answers for its GameObject and for each of its components
		static Object As(Object o, Type type)
		{
			if (type.IsInstanceOfType(o)) return o;
			GameObject g = o as GameObject ?? (o as Component)?.gameObject;
			if (g == null) return null;
			return type == typeof(GameObject) ? g : typeof(Component).IsAssignableFrom(type) ? g.GetComponent(type) : null;
		}
		public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).Cast<T>().ToArray();
		public static Object[] LoadAll(string path) => LoadAll(path, typeof(Object));
		public static Object[] LoadAll(string path, Type type)
		{
			string prefix = path.TrimEnd('/') + "/";
			return StandIn.resources.Where(kv => (path == "" || kv.Key.StartsWith(prefix)) && kv.Value)
				.Select(kv => As(kv.Value, type))
				.Where(o => o != null).ToArray();
		}
	}

	public static partial class StandIn
	{
		// -- what the host sets --
		public static float sceneLoadSeconds = 1f;
		public static bool logOn = true;
		public static Action<string> output = Console.WriteLine;
		public static readonly List<string> errors = new List<string>();

		internal static readonly Dictionary<string, Object> resources = new Dictionary<string, Object>();
		static readonly List<(string name, Action build)> scenes = new List<(string, Action)>();
		internal static Scene activeScene = new Scene { name = "", buildIndex = -1 };
		internal static readonly Scene dontDestroyScene = new Scene { name = "DontDestroyOnLoad", buildIndex = -1 };
		internal static readonly Scene assetScene = new Scene { name = "(assets)", buildIndex = -1, isAsset = true };
		internal static bool building;
		static Scene creatingIn;
		internal static Scene sceneForNewObjects => creatingIn ?? activeScene;

		// Runs the host's code that makes prefabs: what it creates is an asset outside every scene, never woken.
		public static void BuildPrefabs(Action build)
		{
			Scene wasIn = creatingIn; bool was = building;
			creatingIn = assetScene; building = true;
			try { build(); }
			finally { creatingIn = wasIn; building = was; }
		}

		static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<(Object obj, float at)> pendingDestroy = new List<(Object, float)>();
		static readonly List<AsyncOperation> loads = new List<AsyncOperation>();
		static readonly Dictionary<string, Object> placeholders = new Dictionary<string, Object>();
		static float fixedAccum;

		public static void RegisterScene(string name, Action build) { scenes.RemoveAll(s => s.name == name); scenes.Add((name, build)); }
		public static void RegisterResource(string path, Object obj) => resources[path] = obj;
		public static string ActiveSceneName => activeScene.name;
		internal static string SceneName(int index) => index >= 0 && index < scenes.Count ? scenes[index].name : null;

		// Moves an object built by the host out of the scene: it becomes a prefab (asset) that only Instantiate wakes.
		public static T AsPrefab<T>(T obj) where T : Object
		{
			GameObject g = obj as GameObject ?? (obj as Component).gameObject;
			g.transform._parent?.children.Remove(g.transform);
			g.transform._parent = null;
			g.SetSceneRecursive(assetScene);
			return obj;
		}

		// Loads a scene at once (the host's boot).
		public static void LoadScene(string name) => DoLoad(name);

		public static void Reset()
		{
			foreach (GameObject g in objects.ToList()) if (g.transform._parent == null) DestroyNow(g);
			objects.Clear(); behaviours.Clear(); coroutines.Clear(); pendingDestroy.Clear(); loads.Clear();
			resources.Clear(); scenes.Clear(); placeholders.Clear(); errors.Clear();
			activeScene = new Scene { name = "", buildIndex = -1 };
			Time.time = Time.unscaledTime = 0; Time.frameCount = 0; Time.timeScale = 1; fixedAccum = 0;
			Input.Reset();
			Screen.width = 1280; Screen.height = 720;
			PhotonNetwork.StandInReset();
		}

		internal static AsyncOperation LoadSceneAsync(string name, float seconds)
		{
			if (!scenes.Any(s => s.name == name)) { Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings"); return null; }
			var op = new AsyncOperation { scene = name };
			loadSeconds[op] = seconds;
			loads.Add(op);
			return op;
		}
		static readonly Dictionary<AsyncOperation, float> loadSeconds = new Dictionary<AsyncOperation, float>();

		static void DoLoad(string name)
		{
			var entry = scenes.FirstOrDefault(s => s.name == name);
			if (entry.build == null) throw new ArgumentException("scene not registered: " + name);
			foreach (GameObject g in objects.ToList())
				if (g.transform._parent == null && g.sceneRef == activeScene) DestroyNow(g);
			activeScene = new Scene { name = name, buildIndex = scenes.IndexOf(entry) };
			building = true;
			try { entry.build(); }
			finally { building = false; }
			foreach (GameObject g in objects.ToList())
				if (g.transform._parent == null && g.sceneRef == activeScene && g.activeInHierarchy) ActivateHierarchy(g);
			Debug.Log("scene loaded: " + name);
		}

		internal static void ActivateHierarchy(GameObject root)
		{
			foreach (Transform t in root.transform.SelfAndDescendants(false).ToList())
				foreach (Component c in t.gameObject.components.ToArray())
					if (c is Behaviour b && t.gameObject.activeInHierarchy) b.Activated();
		}

		internal static Object Placeholder(string path, Type type)
		{
			bool blank = type == typeof(Sprite) || type == typeof(AudioClip) || typeof(Texture).IsAssignableFrom(type) || type.Name == "Material";
			if (!blank) return null;
			string key = type.Name + ":" + path;
			if (!placeholders.TryGetValue(key, out Object o))
			{
				o = (Object)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
				try { o = (Object)Activator.CreateInstance(type, true); } catch (MissingMethodException) { }
				o.name = path.Split('/').Last();
				placeholders[key] = o;
			}
			return o;
		}

		internal static void Track(GameObject g) => objects.Add(g);
		internal static void Track(Coroutine c) => coroutines.Add(c);
		internal static void OnComponentAdded(Component c) { if (c is MonoBehaviour mb) behaviours.Add(mb); }
		internal static IEnumerable<GameObject> AllGameObjects() => objects.ToList();
		internal static IEnumerable<Object> LiveObjects(Type type)
		{
			if (!typeof(Component).IsAssignableFrom(type) && type != typeof(Object)) yield break;
			foreach (GameObject g in objects.ToList())
			{
				if (!g.activeInHierarchy) continue;
				if (type == typeof(GameObject) || type == typeof(Object)) { yield return g; continue; }
				foreach (Component c in g.components.ToArray()) if (!c.destroyed && type.IsInstanceOfType(c)) yield return c;
			}
		}

		internal static void Lifecycle(Behaviour b, string method)
		{
			MethodInfo m = Reflect.Find(b.GetType(), method);
			if (m == null) return;
			object r = Call(b, m, null);
			if (method == "Start" && r is IEnumerator e && b is MonoBehaviour mb) mb.StartCoroutine(e);
		}

		internal static object Call(object target, MethodInfo m, object[] args)
		{
			try { return m.Invoke(target, args); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
		}

		internal static void ScheduleDestroy(Object obj, float t) => pendingDestroy.Add((obj, Time.time + t));

		/// <summary>
		/// Given a Transform, this destroys its whole GameObject. Unity refuses to destroy a
		/// Transform component and logs an error instead.
		/// </summary>
		internal static void DestroyNow(Object obj)
		{
			if (!obj) return;
			if (obj is GameObject g)
			{
				foreach (Transform t in g.transform.SelfAndDescendants().Reverse().ToList())
				{
					foreach (Component c in t.gameObject.components.ToArray()) DestroyComponent(c);
					t.gameObject.destroyed = true;
				}
				g.transform._parent?.children.Remove(g.transform);
				g.transform._parent = null;
				objects.RemoveAll(o => o.destroyed);
			}
			else if (obj is Transform) DestroyNow(((Component)obj).gameObject);
			else if (obj is Component c) { DestroyComponent(c); c.go.components.Remove(c); }
			else obj.destroyed = true;
		}

		static void DestroyComponent(Component c)
		{
			if (c.destroyed) return;
			if (c is Behaviour b)
			{
				if (b.onEnabledCalled) { b.onEnabledCalled = false; Lifecycle(b, "OnDisable"); }
				if (b.awoken) Lifecycle(b, "OnDestroy");
			}
			if (c is MonoBehaviour mb) { mb.StopAllCoroutines(); mb.invokes.Clear(); behaviours.Remove(mb); }
			c.destroyed = true;
		}

		// Runs one frame of dt seconds: scene loads, Start, FixedUpdate + physics, Update, coroutines,
		// Invoke, LateUpdate, end of frame, destroys.
		public static void Step(float dt)
		{
			Time.unscaledDeltaTime = dt;
			// No upper limit is put on deltaTime, so one large dt runs as many FixedUpdate steps
			// as fit. Unity clamps the frame time to Time.maximumDeltaTime.
			Time.deltaTime = dt * Time.timeScale;
			Time.unscaledTime += dt;
			Time.time += Time.deltaTime;
			Time.frameCount++;
			Input.BeginFrame();

			foreach (AsyncOperation op in loads.ToList())
			{
				float secs = loadSeconds[op];
				op.progress = secs <= 0 ? 0.9f : Mathf.Min(0.9f, op.progress + 0.9f * dt / secs);
				if (op.progress >= 0.9f && op.allowSceneActivation)
				{
					loads.Remove(op); loadSeconds.Remove(op);
					DoLoad(op.scene);
					op.progress = 1f; op.isDone = true;
				}
			}

			foreach (MonoBehaviour b in behaviours.ToList())
				if (!b.started && b.awoken && b.isActiveAndEnabled && !b.destroyed) { b.started = true; Lifecycle(b, "Start"); }

			fixedAccum += Time.deltaTime;
			while (fixedAccum >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0)
			{
				fixedAccum -= Time.fixedDeltaTime;
				float keep = Time.deltaTime;
				Time.deltaTime = Time.fixedDeltaTime;
				Each("FixedUpdate");
				Physics.StandInStep(Time.fixedDeltaTime);
				Resume(Coroutine.Phase.Fixed);
				Time.deltaTime = keep;
			}

			Each("Update");
			Resume(Coroutine.Phase.Update);
			foreach (MonoBehaviour b in behaviours.ToList()) if (!b.destroyed && b.invokes.Count > 0) b.RunInvokes();
			Each("LateUpdate");
			Resume(Coroutine.Phase.EndOfFrame);

			foreach (var p in pendingDestroy.ToList())
				if (Time.time >= p.at) { pendingDestroy.Remove(p); DestroyNow(p.obj); }
			Input.EndFrame();
		}

		static void Each(string method)
		{
			foreach (MonoBehaviour b in behaviours.ToList())
			{
				if (!b.started || b.destroyed || !b.isActiveAndEnabled) continue;
				MethodInfo m = Reflect.Find(b.GetType(), method);
				if (m != null) Call(b, m, null);
			}
		}

		static void Resume(Coroutine.Phase phase)
		{
			foreach (Coroutine c in coroutines.ToList())
			{
				if (c.done) continue;
				if (c.Ready(phase)) c.Step();
			}
			coroutines.RemoveAll(c => c.done);
			foreach (MonoBehaviour b in behaviours) b.coroutines.RemoveAll(c => c.done);
		}

		internal static void Print(string kind, string msg)
		{
			if (kind != "log") errors.Add(msg);
			if (logOn || kind == "exception") output?.Invoke((kind == "log" ? "" : "[" + kind + "] ") + msg);
		}
	}
}
