// Stand-in for Unity's GameObject, Component and Behaviour: components, activation, the
// lifecycle calls (Awake, OnEnable, OnDisable, OnDestroy) and messages sent by method name.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal Scene sceneRef;
		bool _active = true;
		/// <summary>
		/// Any string can be stored as a tag here; Unity's tag setter throws when the tag is not
		/// defined in the project's tag list.
		/// </summary>
		public string tag = "Untagged";
		public int layer;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, new Type[0]) { }
		public GameObject(string name, params Type[] types)
		{
			this.name = name;
			sceneRef = StandIn.sceneForNewObjects;
			bool rect = types.Any(t => typeof(RectTransform).IsAssignableFrom(t));
			AddRaw(rect ? new RectTransform() : new Transform());
			StandIn.Track(this);
			foreach (Type t in types) if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
		}
		internal GameObject(string name, bool rect, Scene scene)
		{
			this.name = name; sceneRef = scene;
			AddRaw(rect ? new RectTransform() : new Transform());
			StandIn.Track(this);
		}

		public Transform transform => (Transform)components[0];
		public GameObject gameObject => this;
		public Scene scene => sceneRef;
		public bool activeSelf => _active;
		public bool activeInHierarchy => _active && !destroyed && sceneRef != null && !sceneRef.isAsset
			&& (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
		internal bool activeFlag { get => _active; set => _active = value; }
		public bool CompareTag(string t) => tag == t;

		public void SetActive(bool value)
		{
			if (_active == value) return;
			List<GameObject> all = transform.SelfAndDescendants().Select(t => t.gameObject).ToList();
			Dictionary<GameObject, bool> before = all.ToDictionary(g => g, g => g.activeInHierarchy);
			_active = value;
			foreach (GameObject g in all)
			{
				bool now = g.activeInHierarchy;
				if (now == before[g]) continue;
				foreach (Component c in g.components.ToArray()) if (c is Behaviour b) { if (now) b.Activated(); else b.Deactivated(); }
			}
		}

		internal void SetSceneRecursive(Scene s) { foreach (Transform t in transform.SelfAndDescendants()) t.gameObject.sceneRef = s; }

		internal void AddRaw(Component c) { c.go = this; components.Add(c); }

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type type)
		{
			foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (GetComponent(r.type) == null) AddComponent(r.type);
			Component c = (Component)Activator.CreateInstance(type, true);
			AddRaw(c);
			Cloner.InitSerialized(c);
			StandIn.OnComponentAdded(c);
			if (c is Behaviour b && activeInHierarchy && !StandIn.building) b.Activated();
			return c;
		}

		public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
		public Component GetComponent(Type type) => components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));
		public Component GetComponent(string type) => components.FirstOrDefault(c => !c.destroyed && c.GetType().Name == type);
		public T[] GetComponents<T>() => components.Where(c => !c.destroyed && c is T).Cast<T>().ToArray();
		public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
			transform.SelfAndDescendants(includeInactive).SelectMany(t => t.gameObject.GetComponents<T>()).ToArray();
		public T GetComponentInParent<T>() => GetComponentsInParent<T>().FirstOrDefault();
		public T[] GetComponentsInParent<T>(bool includeInactive = false)
		{
			var list = new List<T>();
			for (Transform t = transform; t != null; t = t.parent)
				if (includeInactive || t.gameObject.activeInHierarchy) list.AddRange(t.gameObject.GetComponents<T>());
			return list.ToArray();
		}

		public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
		public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
		public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			if (!Deliver(methodName, value) && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}
		public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			bool any = false;
			for (Transform t = transform; t != null; t = t.parent) any |= t.gameObject.Deliver(methodName, value);
			if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}
		public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			bool any = false;
			foreach (Transform t in transform.SelfAndDescendants().ToList()) any |= t.gameObject.Deliver(methodName, value);
			if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
		}

		internal bool Deliver(string methodName, object value)
		{
			if (!activeInHierarchy) return false;
			bool any = false;
			foreach (Component c in components.ToArray())
			{
				if (!(c is MonoBehaviour) || c.destroyed) continue;
				MethodInfo m = Reflect.FindMessage(c.GetType(), methodName, value);
				if (m == null) continue;
				any = true;
				StandIn.Call(c, m, m.GetParameters().Length == 0 ? null : new[] { value });
			}
			return any;
		}

		public static GameObject Find(string name)
		{
			foreach (GameObject g in StandIn.AllGameObjects())
			{
				if (!g.activeInHierarchy) continue;
				if (name.Contains('/') ? g.transform.PathEndsWith(name.TrimStart('/'), name.StartsWith("/")) : g.name == name) return g;
			}
			return null;
		}
		public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);
		public static GameObject FindGameObjectWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();
		/// <summary>
		/// A tag that is not defined just yields an empty array here, and null from the
		/// single-object finders above; Unity throws a UnityException for a tag that is not
		/// defined.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag) => StandIn.AllGameObjects().Where(g => g.activeInHierarchy && g.tag == tag).ToArray();
	}

	public class Component : Object
	{
		internal GameObject go;
		public GameObject gameObject => go;
		public Transform transform => go?.transform;
		public string tag { get => go.tag; set => go.tag = value; }
		public override string name { get => go?.name; set { if (go != null) go.name = value; } }
		public bool CompareTag(string t) => go.tag == t;
		public T GetComponent<T>() => go.GetComponent<T>();
		public Component GetComponent(Type type) => go.GetComponent(type);
		public Component GetComponent(string type) => go.GetComponent(type);
		public T[] GetComponents<T>() => go.GetComponents<T>();
		public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
		public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
		public T[] GetComponentsInParent<T>(bool includeInactive = false) => go.GetComponentsInParent<T>(includeInactive);
		public void SendMessage(string methodName) => go.SendMessage(methodName);
		public void SendMessage(string methodName, object value) => go.SendMessage(methodName, value);
		public void SendMessage(string methodName, SendMessageOptions options) => go.SendMessage(methodName, options);
		public void SendMessage(string methodName, object value, SendMessageOptions options) => go.SendMessage(methodName, value, options);
		public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => go.SendMessageUpwards(methodName, value, options);
		public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => go.BroadcastMessage(methodName, value, options);
	}

	public class Behaviour : Component
	{
		internal bool _enabled = true;
		internal bool awoken, onEnabledCalled, started;
		public bool enabled
		{
			get => _enabled;
			set
			{
				if (_enabled == value) return;
				_enabled = value;
				if (go == null || !go.activeInHierarchy || StandIn.building) return;
				if (value) Activated(); else Deactivated();
			}
		}
		public bool isActiveAndEnabled => _enabled && go != null && go.activeInHierarchy;

		// the object became active (or the behaviour enabled): Awake once, then OnEnable
		internal void Activated()
		{
			if (destroyed) return;
			if (!awoken) { awoken = true; StandIn.Lifecycle(this, "Awake"); }
			if (_enabled && !onEnabledCalled && !destroyed && go.activeInHierarchy)
			{
				onEnabledCalled = true;
				StandIn.Lifecycle(this, "OnEnable");
			}
		}
		internal void Deactivated()
		{
			if (onEnabledCalled) { onEnabledCalled = false; StandIn.Lifecycle(this, "OnDisable"); }
			if (this is MonoBehaviour mb && !go.activeInHierarchy) mb.StopAllCoroutines();
		}
	}

	static class Reflect
	{
		const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
		static readonly Dictionary<(Type, string), MethodInfo> cache = new Dictionary<(Type, string), MethodInfo>();

		// the parameterless method of that name, declared on the type or a base
		internal static MethodInfo Find(Type t, string name)
		{
			if (cache.TryGetValue((t, name), out MethodInfo m)) return m;
			for (Type x = t; x != null && m == null; x = x.BaseType)
				m = x.GetMethods(All | BindingFlags.DeclaredOnly).FirstOrDefault(mi => mi.Name == name && mi.GetParameters().Length == 0);
			return cache[(t, name)] = m;
		}

		internal static MethodInfo FindMessage(Type t, string name, object value)
		{
			for (Type x = t; x != null; x = x.BaseType)
				foreach (MethodInfo mi in x.GetMethods(All | BindingFlags.DeclaredOnly))
				{
					if (mi.Name != name) continue;
					ParameterInfo[] ps = mi.GetParameters();
					if (ps.Length == 0) return mi;
					if (ps.Length == 1 && (value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value))) return mi;
				}
			return null;
		}

		internal static MethodInfo FindWithArgs(Type t, string name, object[] args)
		{
			for (Type x = t; x != null; x = x.BaseType)
				foreach (MethodInfo mi in x.GetMethods(All | BindingFlags.DeclaredOnly))
				{
					if (mi.Name != name) continue;
					ParameterInfo[] ps = mi.GetParameters();
					if (ps.Length != args.Length) continue;
					bool ok = true;
					for (int i = 0; i < ps.Length && ok; i++)
						ok = args[i] == null ? !ps[i].ParameterType.IsValueType : ps[i].ParameterType.IsInstanceOfType(args[i]);
					if (ok) return mi;
				}
			return null;
		}
	}
}
