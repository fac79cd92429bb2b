// Stand-in for Unity's Canvas, CanvasGroup and CanvasRenderer: plain state that the UI stand-ins read; nothing is drawn.
using System;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    public class Canvas : Behaviour
    {
        [field: SerializeField] public RenderMode renderMode { get; set; }
        [field: SerializeField] public Camera worldCamera { get; set; }
        [field: SerializeField] public float planeDistance { get; set; } = 100f;
    }

    public class CanvasGroup : Behaviour
    {
        [SerializeField] float m_Alpha = 1f;
        public float alpha { get => m_Alpha; set => m_Alpha = Mathf.Clamp01(value); }
        [field: SerializeField] public bool interactable { get; set; } = true;
        [field: SerializeField] public bool blocksRaycasts { get; set; } = true;
        [field: SerializeField] public bool ignoreParentGroups { get; set; }

        // Walks the enabled groups from t up the parents until one ignores its parent groups.
        internal static bool Allows(Transform t, Func<CanvasGroup, bool> test)
        {
            for (; t != null; t = t.parent)
                foreach (var g in t.GetComponents<CanvasGroup>())
                {
                    if (!g.enabled) continue;
                    if (!test(g)) return false;
                    if (g.ignoreParentGroups) return true;
                }
            return true;
        }
    }

    public class CanvasRenderer : Component
    {
        [SerializeField] Color m_Color = Color.white;
        public Color GetColor() => m_Color;
        public void SetColor(Color color) => m_Color = color;
        public void SetAlpha(float alpha) => m_Color.a = alpha;
    }
}
