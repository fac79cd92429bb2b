// Stand-in for Unity's Object.Instantiate: a deep copy of the hierarchy and of its components'
// serialized fields, with references inside the copy pointed at the copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	static class Cloner
	{
		const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly Assembly stubs = typeof(Object).Assembly;

		internal static Object Clone(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
		{
			if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
			if (srcGo == null)
			{
				Object copy = original.ShallowCopy();
				copy.name = original.name + "(Clone)";
				return copy;
			}
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			Scene scene = parent != null ? parent.gameObject.sceneRef : StandIn.sceneForNewObjects;
			List<Transform> srcAll = srcGo.transform.SelfAndDescendants().ToList();
			foreach (Transform st in srcAll)
			{
				var g = new GameObject(st.gameObject.name, st is RectTransform, scene) { tag = st.gameObject.tag, layer = st.gameObject.layer };
				g.activeFlag = st.gameObject.activeSelf;
				map[st.gameObject] = g; map[st] = g.transform;
			}
			var pairs = new List<(Component src, Component dst)>();
			foreach (Transform st in srcAll)
			{
				var g = (GameObject)map[st.gameObject];
				foreach (Component sc in st.gameObject.components)
				{
					if (sc.destroyed) continue;
					Component dc = sc is Transform ? g.transform : (Component)Activator.CreateInstance(sc.GetType(), true);
					if (!(sc is Transform)) g.AddRaw(dc);
					map[sc] = dc;
					pairs.Add((sc, dc));
				}
			}
			foreach (Transform st in srcAll)
			{
				var dt = (Transform)map[st];
				dt.localPosition = st.localPosition; dt.localRotation = st.localRotation; dt.localScale = st.localScale;
				if (st != srcGo.transform) { dt._parent = (Transform)map[st._parent]; dt._parent.children.Add(dt); }
			}
			foreach (var (sc, dc) in pairs) CopyFields(sc, dc, map);

			var root = (GameObject)map[srcGo];
			root.name = srcGo.name + "(Clone)";
			Transform rt = root.transform;
			if (parent != null)
			{
				rt._parent = parent; parent.children.Add(rt);
				if (pos.HasValue) { rt.position = pos.Value; rt.rotation = rot.Value; }
				else if (worldStays) { rt.position = srcGo.transform.position; rt.rotation = srcGo.transform.rotation; }
			}
			else if (pos.HasValue) { rt.localPosition = pos.Value; rt.localRotation = rot.Value; }
			else { rt.localPosition = srcGo.transform.position; rt.localRotation = srcGo.transform.rotation; }

			foreach (var (_, dc) in pairs) if (!(dc is Transform)) StandIn.OnComponentAdded(dc);
			if (!StandIn.building && root.activeInHierarchy) StandIn.ActivateHierarchy(root);
			return (Object)map[original];
		}

		static void CopyFields(object src, object dst, Dictionary<object, object> map)
		{
			bool gameType = src.GetType().Assembly != stubs;
			bool odin = false;
			for (Type t = src.GetType(); t != null; t = t.BaseType) if (t.Name == "SerializedMonoBehaviour") odin = true;
			for (Type t = src.GetType(); t != null && t != typeof(Component) && t != typeof(Transform); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(Fields))
				{
					if (t == typeof(Behaviour)) { if (f.Name == "_enabled") f.SetValue(dst, f.GetValue(src)); continue; }
					if (t == typeof(MonoBehaviour)) continue;
					if (f.IsInitOnly || f.IsLiteral) continue;
					if (t.Assembly != stubs && !Serialized(f, odin)) continue;
					if (t.Assembly == stubs && f.IsDefined(typeof(NonSerializedAttribute))) continue;
					f.SetValue(dst, Copy(f.GetValue(src), map, 0, gameType && !odin));
				}
			}
		}

		// as Unity's serializer does for a new component: serializable classes, lists and arrays are never null
		internal static void InitSerialized(object o, int depth = 0)
		{
			if (o.GetType().Assembly == stubs || depth > 4) return;
			for (Type t = o.GetType(); t != null && t.Assembly != stubs; t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(Fields))
				{
					if (f.IsInitOnly || !Serialized(f, false) || f.GetValue(o) != null) continue;
					Type ft = f.FieldType;
					object v = null;
					if (ft.IsArray) v = Array.CreateInstance(ft.GetElementType(), 0);
					else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) v = Activator.CreateInstance(ft);
					else if (ft.IsClass && (ft.Attributes & TypeAttributes.Serializable) != 0 && ft != typeof(string) && !typeof(IEnumerable).IsAssignableFrom(ft) && !typeof(Object).IsAssignableFrom(ft) && !typeof(Delegate).IsAssignableFrom(ft)
						&& !ft.IsAbstract && ft.GetConstructor(Type.EmptyTypes) != null && ft != o.GetType())
					{
						v = Activator.CreateInstance(ft);
						InitSerialized(v, depth + 1);
					}
					if (v != null) f.SetValue(o, v);
				}
		}

		static bool Serialized(FieldInfo f, bool odin)
		{
			if (f.IsDefined(typeof(NonSerializedAttribute))) return false;
			if (f.IsPublic || f.IsDefined(typeof(SerializeField))) return true;
			return odin && f.GetCustomAttributes().Any(a => a.GetType().Name == "OdinSerializeAttribute");
		}

		static object Copy(object v, Dictionary<object, object> map, int depth, bool unityRules)
		{
			if (v == null) return null;
			if (v is Object o) return map.TryGetValue(o, out object m) ? m : o;
			Type t = v.GetType();
			if (v is Delegate) return null;
			if (t.IsPrimitive || t.IsEnum || v is string || depth > 8) return v;
			if (t.IsValueType)
			{
				if (t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).All(f => f.FieldType.IsValueType)) return v;
				object boxed = v;
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
					f.SetValue(boxed, Copy(f.GetValue(v), map, depth + 1, unityRules));
				return boxed;
			}
			if (v is Array a)
			{
				Array na = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) na.SetValue(Copy(a.GetValue(i), map, depth + 1, unityRules), i);
				return na;
			}
			// Dictionary entries are copied into the clone here. Unity's own serializer does not
			// serialize Dictionary fields, so a clone of a plain MonoBehaviour made by Unity does
			// not get the original's entries.
			if (v is IDictionary d)
			{
				var nd = (IDictionary)Activator.CreateInstance(t);
				foreach (DictionaryEntry e in d) nd[Copy(e.Key, map, depth + 1, unityRules)] = Copy(e.Value, map, depth + 1, unityRules);
				return nd;
			}
			if (v is IList l && t.IsGenericType)
			{
				var nl = (IList)Activator.CreateInstance(t);
				foreach (object e in l) if (!(e is Delegate)) nl.Add(Copy(e, map, depth + 1, unityRules));
				return nl;
			}
			if (unityRules && (t.Attributes & TypeAttributes.Serializable) == 0) return null;
			if (map.TryGetValue(v, out object done)) return done;
			object copy = RuntimeHelpers.GetUninitializedObject(t);
			map[v] = copy;
			for (Type x = t; x != null && x != typeof(object); x = x.BaseType)
				foreach (FieldInfo f in x.GetFields(Fields))
					if (!f.IsLiteral && !f.IsDefined(typeof(NonSerializedAttribute))) f.SetValue(copy, Copy(f.GetValue(v), map, depth + 1, unityRules));
			return copy;
		}
	}
}
