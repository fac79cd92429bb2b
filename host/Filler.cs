using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Host
{
	// Gives every null serialized reference field of a component a blank object named after the field,
	// a child of its owner (UI parts, sub-objects), and fields holding prefabs (the author's `p_` prefix)
	// an object outside the scene (an asset: only Instantiate wakes its copies). Nested [Serializable] classes of the component are filled too.
	public static class Filler
	{
		internal const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		// nestUnderPanels (as a scene nests a panel's parts): walking the fields in declaration order, each
		// non-prefab GameObject field is a panel, and the objects made for the fields after it, up to the next
		// panel, become its children. For a class whose parts do not follow their panel, Nest names them instead.
		public static T Fill<T>(T c, bool nestUnderPanels = false) where T : Component
		{
			FillObject(c, c.transform, 0, nestUnderPanels);
			return c;
		}

		public static void Nest(Component c, string panel, params string[] parts)
		{
			foreach (string p in parts) Tr(c, p).SetParent(Tr(c, panel), false);
		}

		static Transform Tr(Component c, string field)
		{
			object v = c.GetType().GetField(field, Fields).GetValue(c);
			return v is GameObject g ? g.transform : ((Component)v).transform;
		}

		static void FillObject(object owner, Transform parent, int depth, bool nest)
		{
			Transform under = parent;
			var fields = new List<FieldInfo>();
			for (Type x = owner.GetType(); x != null; x = x.BaseType) fields.InsertRange(0, x.GetFields(Fields | BindingFlags.DeclaredOnly));
			foreach (FieldInfo f in fields)
			{
				// fields the inspector hides are left as the scene leaves them: empty
				if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute)) || f.IsDefined(typeof(HideInInspector))) continue;
				if (!f.IsPublic && !f.IsDefined(typeof(SerializeField))) continue;
				if (f.DeclaringType.Assembly == typeof(UnityEngine.Object).Assembly) continue;
				Type t = f.FieldType;
				object v = f.GetValue(owner);
				if (typeof(UnityEngine.Object).IsAssignableFrom(t))
				{
					bool panel = nest && t == typeof(GameObject) && !f.Name.StartsWith("p_");
					if (!(v is UnityEngine.Object o && o) && (v = Make(t, f.Name, panel ? parent : under)) != null) f.SetValue(owner, v);
					if (panel && v is GameObject g) under = g.transform;
				}
				else if (depth < 2 && t.IsClass && (t.Attributes & TypeAttributes.Serializable) != 0 && t != typeof(string) && !typeof(System.Collections.IEnumerable).IsAssignableFrom(t)
					&& t.Assembly != typeof(UnityEngine.Object).Assembly && t.GetConstructor(Type.EmptyTypes) != null)
				{
					if (v == null) f.SetValue(owner, v = Activator.CreateInstance(t));
					FillObject(v, under, depth + 1, false);
				}
			}
		}

		static UnityEngine.Object Make(Type t, string name, Transform parent)
		{
			if (t == typeof(Sprite) || t == typeof(AudioClip) || typeof(Texture).IsAssignableFrom(t) || t.Name == "Material")
				return Resources.Load(name, t);
			if (t.IsAbstract || !(t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t))) return null;
			bool ui = parent is RectTransform;
			var go = new GameObject(name, ui ? new[] { typeof(RectTransform) } : new Type[0]);
			Component c = t == typeof(GameObject) || t == typeof(Transform) || t == typeof(RectTransform) ? null : go.AddComponent(t);
			if (name.StartsWith("p_")) StandIn.AsPrefab(go);
			else go.transform.SetParent(parent, false);
			if (t == typeof(GameObject)) return go;
			if (typeof(Transform).IsAssignableFrom(t)) return go.transform;
			return c;
		}
	}
}
