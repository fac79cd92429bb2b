/*
 * Places the direct children of this object onto the ground beneath them when Set is pressed in
 * the inspector. For each child a ray is cast down from 100 units above it; a child with no hit
 * within 300 units is left unchanged. A child that hits is moved to the hit point plus offset,
 * rotated according to mode, and given a random scale.
 */
using UnityEngine;
using Sirenix.OdinInspector;

public class ChildrenSetter : MonoBehaviour
{
    public enum Mode { Mode2D, Mode3DAlignedNoraml, Mode3D }

    [SerializeField]
    private Mode mode;
    [SerializeField]
    private float angXOffset;
    [SerializeField]
    private float angXZrandFactor;
    [SerializeField]
    private Vector3 offset;
    [SerializeField]
    private bool isRandRot = true;

    [SerializeField]
    private Vector3 randScaleFactorMin = Vector3.one;
    [SerializeField]
    private Vector3 randScaleFactorMax = Vector3.one;
    [SerializeField]
    private Vector3 lookPos;
    [Button(ButtonSizes.Small)]
    public void Set()
    {
        // The result includes this object and every descendant, so the two checks below keep only
        // the direct children.
        var children = this.GetComponentsInChildren<Transform>();
        for (int i = 0; i < children.Length; i++)
        {
            if (children[i].gameObject != this.gameObject)
            {
                var child = children[i];
                if (child.parent == this.transform)
                {
                    RaycastHit hit;
                    // Mask 1 hits only layer 0, and a 300-unit ray from 100 above reaches surfaces
                    // down to 200 below the child.
                    if (Physics.Raycast(child.position + Vector3.up * 100.0f, Vector3.down, out hit, 300.0f, 1))
                    {
                        child.position = hit.point + offset;
                        switch (this.mode)
                        {
                            case Mode.Mode2D:
                                // Points the child's forward horizontally toward the world origin.
                                var v = Vector3.zero - new Vector3(child.position.x, 0.0f, child.position.z);
                                child.forward = v;
                                break;
                            // LookRotation(normal) aims local Z along the surface normal. Then
                            // comes the angXOffset tilt, then an optional random yaw of 0 to 360
                            // with up to ±angXZrandFactor on X and Z.
                            case Mode.Mode3DAlignedNoraml:
                                if (isRandRot)
                                {
                                    child.rotation = Quaternion.LookRotation(hit.normal) * Quaternion.Euler(this.angXOffset, 0.0f, 0.0f)
                                        * Quaternion.Euler(UnityEngine.Random.Range(-this.angXZrandFactor, this.angXZrandFactor), UnityEngine.Random.Range(0.0f, 360.0f), UnityEngine.Random.Range(-this.angXZrandFactor, this.angXZrandFactor));
                                }
                                else
                                {
                                    child.rotation = Quaternion.LookRotation(hit.normal) * Quaternion.Euler(this.angXOffset, 0.0f, 0.0f);
                                }
                                break;
                            // Ignores the surface normal. With isRandRot off, the rotation is left
                            // as it was.
                            case Mode.Mode3D:
                                if (isRandRot)
                                {
                                    child.rotation = Quaternion.Euler(this.angXOffset, UnityEngine.Random.Range(0.0f, 360.0f), 0.0f);
                                }
                                break;
                        }
                        // Each axis is drawn separately between min and max; the defaults of one
                        // give a scale of 1.
                        child.localScale = new Vector3(UnityEngine.Random.Range(randScaleFactorMin.x, randScaleFactorMax.x), UnityEngine.Random.Range(randScaleFactorMin.y, randScaleFactorMax.y), UnityEngine.Random.Range(randScaleFactorMin.z, randScaleFactorMax.z));
                    }
                }
            }
        }
    }
}
