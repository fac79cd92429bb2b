using UnityEngine;

public class BillboardManager : MonoBehaviour {
    public Vector3 centerPos;

    public void LookCenterPos() {
        var t = transform;

        // GetComponentsInChildren also returns this object's own transform, so it is skipped and
        // only the children turn.
        foreach (var it in GetComponentsInChildren<Transform>()) {
            if(it == t) continue;
            var dist = centerPos - it.position;
            // The vertical offset is dropped so children only yaw toward the center and stay
            // upright.
            it.rotation = Quaternion.LookRotation(new Vector3(dist.x, 0, dist.z));
        }
    }
}
