// Stand-in for Unity's UnityEngine.UI ScrollRect and LayoutRebuilder: positions from the rects as set; there is no layout engine.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour
    {
        [field: SerializeField] public RectTransform content { get; set; }
        [field: SerializeField] public RectTransform viewport { get; set; }

        // 1 shows the top of the content, 0 its bottom (content pivoted and anchored at the top).
        public float verticalNormalizedPosition
        {
            get { float h = HiddenHeight(); return h > 0f ? Mathf.Clamp01(1f - content.anchoredPosition.y / h) : 1f; }
            set
            {
                if (content == null) return;
                var p = content.anchoredPosition;
                p.y = (1f - Mathf.Clamp01(value)) * HiddenHeight();
                content.anchoredPosition = p;
            }
        }

        float HiddenHeight()
        {
            var view = viewport != null ? viewport : transform as RectTransform;
            return content == null || view == null ? 0f : Mathf.Max(0f, content.rect.height - view.rect.height);
        }
    }

    public class LayoutRebuilder
    {
        // No layout engine: sizes and positions stay as set, so there is nothing to rebuild.
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }
}
