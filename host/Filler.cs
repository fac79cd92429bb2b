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
		const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		public static T Fill<T>(T c) where T : Component
		{
			FillObject(c, c.transform, 0);
			return c;
		}

		static void FillObject(object owner, Transform parent, int depth)
		{
			foreach (FieldInfo f in owner.GetType().GetFields(Fields))
			{
				if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute))) continue;
				if (!f.IsPublic && !f.IsDefined(typeof(SerializeField))) continue;
				if (f.DeclaringType.Assembly == typeof(UnityEngine.Object).Assembly) continue;
				Type t = f.FieldType;
				object v = f.GetValue(owner);
				if (typeof(UnityEngine.Object).IsAssignableFrom(t))
				{
					if (v is UnityEngine.Object o && o) continue;
					UnityEngine.Object made = Make(t, f.Name, parent);
					if (made != null) f.SetValue(owner, made);
				}
				else if (depth < 2 && t.IsClass && (t.Attributes & TypeAttributes.Serializable) != 0 && t != typeof(string) && !typeof(System.Collections.IEnumerable).IsAssignableFrom(t)
					&& t.Assembly != typeof(UnityEngine.Object).Assembly && t.GetConstructor(Type.EmptyTypes) != null)
				{
					if (v == null) f.SetValue(owner, v = Activator.CreateInstance(t));
					FillObject(v, parent, depth + 1);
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
