// Stand-in for Sirenix Odin Inspector: the inspector attributes the scripts use (they only hold their arguments) and SerializedMonoBehaviour.
using System;

namespace Sirenix.OdinInspector
{
    /// <summary>
    /// Odin's ButtonSizes also has Medium, Large and Gigantic; this stub keeps only Small.
    /// </summary>
    public enum ButtonSizes { Small }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public class ButtonAttribute : Attribute
    {
        public ButtonSizes Size;
        public ButtonAttribute() { }
        public ButtonAttribute(ButtonSizes size) { Size = size; }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public class FoldoutGroupAttribute : Attribute
    {
        public string GroupName;
        public bool Expanded;
        public FoldoutGroupAttribute(string groupName) { GroupName = groupName; }
        public FoldoutGroupAttribute(string groupName, bool expanded) { GroupName = groupName; Expanded = expanded; }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public class ReadOnlyAttribute : Attribute { }

    public abstract class SerializedMonoBehaviour : UnityEngine.MonoBehaviour { }
}
