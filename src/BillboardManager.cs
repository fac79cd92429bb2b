/*
 * Turns each descendant transform, but not this one, to face centerPos horizontally, ignoring
 * height so the descendants stay upright.
 */
using UnityEngine;

public class BillboardManager : MonoBehaviour {
    public Vector3 centerPos;

    public void LookCenterPos() {
        var tr = transform;

        foreach (var it in GetComponentsInChildren<Transform>()) {
            if(it == tr) continue;
            var toCenter = centerPos - it.position;
            it.rotation = Quaternion.LookRotation(new Vector3(toCenter.x, 0, toCenter.z));
        }
    }
}
