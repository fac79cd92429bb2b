// Stand-in for Unity's Renderer family (Mesh, SkinnedMesh, Sprite, Line): materials and drawing state, no drawing.
namespace UnityEngine.Rendering
{
    public enum LightProbeUsage { Off = 0, BlendProbes = 1 }
}

namespace UnityEngine
{
    public class Renderer : Component
    {
        // Arrays are replaced, never written in place, so a copied renderer does not share edits.
        Material[] shared = new Material[0];

        public bool enabled { get; set; } = true;
        public Rendering.LightProbeUsage lightProbeUsage { get; set; } = Rendering.LightProbeUsage.BlendProbes;

        public Material[] sharedMaterials
        {
            get => (Material[])shared.Clone();
            set => shared = value == null ? new Material[0] : (Material[])value.Clone();
        }

        public Material sharedMaterial
        {
            get => shared.Length > 0 ? shared[0] : null;
            set => SetSlot0(value);
        }

        // Like Unity, reading material or materials gives this renderer its own copies.
        public Material material
        {
            get
            {
                if (shared.Length == 0 || shared[0] == null) return null;
                if (shared[0].owner != this) SetSlot0(Instance(shared[0]));
                return shared[0];
            }
            set => SetSlot0(value);
        }

        public Material[] materials
        {
            get
            {
                var a = (Material[])shared.Clone();
                for (int i = 0; i < a.Length; i++)
                    if (a[i] != null && a[i].owner != this) a[i] = Instance(a[i]);
                shared = a;
                return (Material[])a.Clone();
            }
            set => sharedMaterials = value;
        }

        // Visible when the renderer is on and its position lies inside the view of an enabled camera.
        public bool isVisible
        {
            get
            {
                if (!enabled || !gameObject.activeInHierarchy) return false;
                foreach (var cam in FindObjectsOfType<Camera>())
                {
                    if (!cam.enabled) continue;
                    // Only the transform position is tested. Unity tests the renderer's bounds, so
                    // a large object whose pivot is off screen can count as visible in Unity but
                    // not here.
                    Vector3 v = cam.WorldToViewportPoint(transform.position);
                    if (v.z >= cam.nearClipPlane && v.z <= cam.farClipPlane && v.x >= 0 && v.x <= 1 && v.y >= 0 && v.y <= 1)
                        return true;
                }
                return false;
            }
        }

        Material Instance(Material m)
        {
            var copy = new Material(m) { owner = this };
            copy.name = m.name + " (Instance)";
            return copy;
        }

        void SetSlot0(Material m)
        {
            var a = shared.Length > 0 ? (Material[])shared.Clone() : new Material[1];
            a[0] = m;
            shared = a;
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Color color { get; set; } = new Color(1, 1, 1, 1);
    }

    public class LineRenderer : Renderer
    {
        Vector3[] points = { new Vector3(0, 0, 0), new Vector3(0, 0, 1) };

        public bool useWorldSpace { get; set; } = true;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public Color startColor { get; set; } = new Color(1, 1, 1, 1);
        public Color endColor { get; set; } = new Color(1, 1, 1, 1);

        public int positionCount
        {
            get => points.Length;
            set
            {
                var a = new Vector3[Mathf.Max(0, value)];
                System.Array.Copy(points, a, Mathf.Min(points.Length, a.Length));
                points = a;
            }
        }

        // Only the first positionCount points are taken, as in Unity.
        public void SetPositions(Vector3[] positions)
        {
            var a = (Vector3[])points.Clone();
            System.Array.Copy(positions, a, Mathf.Min(positions.Length, a.Length));
            points = a;
        }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= points.Length)
            {
                Debug.LogError("LineRenderer.SetPosition index " + index + " out of bounds (positionCount " + points.Length + ")");
                return;
            }
            var a = (Vector3[])points.Clone();
            a[index] = position;
            points = a;
        }

        public Vector3 GetPosition(int index) => points[index];
    }
}
