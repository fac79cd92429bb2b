using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
	// The small tools every scene builder uses: UI objects under a parent, and fields set as the inspector sets them.
	static class Kit
	{
		public static Transform Ui(string name, Transform parent, params Type[] components)
		{
			var go = new GameObject(name, new[] { typeof(RectTransform) }.Concat(components).ToArray());
			go.transform.SetParent(parent, false);
			return go.transform;
		}

		public static Button Btn(string name, Transform parent) => Ui(name, parent, typeof(Button)).GetComponent<Button>();
		public static Text Text(string name, Transform parent) => Ui(name, parent, typeof(Text)).GetComponent<Text>();

		public static Transform Child(Transform parent, string name, Vector3 localPos)
		{
			var t = new GameObject(name).transform;
			t.SetParent(parent, false);
			t.localPosition = localPos;
			return t;
		}

		// a field of the object's class or of a base class, public or not
		public static FieldInfo Field(object o, string name)
		{
			for (Type t = o.GetType(); t != null; t = t.BaseType) if (t.GetField(name, Filler.Fields | BindingFlags.DeclaredOnly) is FieldInfo f) return f;
			throw new MissingFieldException(o.GetType().Name, name);
		}
		public static object Get(object o, string field) => Field(o, field).GetValue(o);
		public static T Get<T>(object o, string field) => (T)Field(o, field).GetValue(o);
		public static void Set(object o, string field, object value) => Field(o, field).SetValue(o, value);
	}
}
