// Stand-in for Unity's Camera: perspective projection math from the transform, fieldOfView and Screen size.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float[] layerCullDistances { get; set; } = new float[32];

        float aspect => Screen.height > 0 ? (float)Screen.width / Screen.height : 1f;
        float tanHalfFov => System.MathF.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

        // x, y in pixels from the bottom left; z is the distance in front of the camera.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        }

        /// <summary>
        /// Unlike Unity, where WorldToViewportPoint is public, it is internal here, so game scripts
        /// can't call it. Only perspective projection is computed, with no orthographic mode.
        /// </summary>
        internal Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 l = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            if (l.z == 0) l.z = 1e-6f;
            float ndcX = l.x / (l.z * tanHalfFov * aspect), ndcY = l.y / (l.z * tanHalfFov);
            return new Vector3((ndcX + 1) * 0.5f, (ndcY + 1) * 0.5f, l.z);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            float ndcX = Screen.width > 0 ? 2f * position.x / Screen.width - 1f : 0f;
            float ndcY = Screen.height > 0 ? 2f * position.y / Screen.height - 1f : 0f;
            Vector3 dir = transform.rotation * new Vector3(ndcX * tanHalfFov * aspect, ndcY * tanHalfFov, 1f);
            return new Ray(transform.position + dir * nearClipPlane, dir);
        }
    }
}
