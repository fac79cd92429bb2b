// Stand-in for Unity's UnityEngine.Object family: the destroyed-equals-null rule, Destroy,
// Instantiate, Find*, the inspector attributes and the blank asset types (Sprite, AudioClip, Texture).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSave = 52, HideAndDontSave = 61 }

	public class Object
	{
		static int nextId;
		internal readonly int id = ++nextId;
		internal bool destroyed;
		string _name;
		public HideFlags hideFlags;

		public virtual string name { get => _name; set => _name = value; }
		public int GetInstanceID() => id;
		/// <summary>
		/// Gives the short type name, as in "Cube (GameObject)", where Unity writes the full one,
		/// "Cube (UnityEngine.GameObject)".
		/// </summary>
		public override string ToString() => name + " (" + GetType().Name + ")";

		public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
		public static bool operator ==(Object a, Object b)
		{
			bool aLive = a, bLive = b;
			if (!aLive || !bLive) return aLive == bLive;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) => !(a == b);
		public override bool Equals(object o) => o is Object other ? this == other : o == null && !this;
		public override int GetHashCode() => id;

		public static void Destroy(Object obj) => Destroy(obj, 0f);
		public static void Destroy(Object obj, float t)
		{
			if (!obj) return;
			StandIn.ScheduleDestroy(obj, t);
		}
		public static void DestroyImmediate(Object obj) { if (obj) StandIn.DestroyNow(obj); }
		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go == null) return;
			go.transform.root.gameObject.SetSceneRecursive(StandIn.dontDestroyScene);
		}

		public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
		public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent, false);
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Instantiate((Object)original, parent, worldPositionStays);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Instantiate((Object)original, position, rotation);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Instantiate((Object)original, position, rotation, parent);
		public static Object Instantiate(Object original) => Cloner.Clone(original, null, false, null, null);
		public static Object Instantiate(Object original, Transform parent) => Cloner.Clone(original, parent, false, null, null);
		public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) => Cloner.Clone(original, parent, instantiateInWorldSpace, null, null);
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Cloner.Clone(original, null, true, position, rotation);
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => Cloner.Clone(original, parent, true, position, rotation);

		public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
		public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType(typeof(T)).Cast<T>().ToArray();
		public static Object FindObjectOfType(Type type) => StandIn.LiveObjects(type).FirstOrDefault();
		public static Object[] FindObjectsOfType(Type type) => StandIn.LiveObjects(type).ToArray();

		internal Object ShallowCopy() => (Object)MemberwiseClone();
	}

	public class SerializeField : Attribute { }
	public class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class RequireComponent : Attribute { public readonly Type type; public RequireComponent(Type t) { type = t; } }

	public class ScriptableObject : Object
	{
		/// <summary>
		/// Only runs the constructor: unlike Unity's CreateInstance, no Awake or OnEnable is called
		/// on the new object.
		/// </summary>
		public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T));
	}

	// Art is not part of the project: every asset below is a blank placeholder carrying its name.
	public class Texture : Object
	{
		public virtual int width { get; set; } = 1;
		public virtual int height { get; set; } = 1;
	}
	public class Sprite : Object
	{
		public Texture texture;
		public Rect rect;
	}
	public class AudioClip : Object
	{
		/// <summary>
		/// Every clip reports one second, whatever it stands for; in Unity the length comes from
		/// the loaded audio.
		/// </summary>
		public float length = 1f;
	}
}
