/*
 * Buoyancy for a rigidbody. Water's trigger messages switch the component on and off. While it is
 * on, FixedUpdate pushes the body up whenever it sinks below the surface plus offsetY.
 */
using UnityEngine;

public class WaterFloatingObj : MonoBehaviour
{
    Rigidbody rg;
    Transform tr;
    float massFactor;
    public float density = 0.9f;
    public float offsetY = -0.8f;
    Water water;

    private void Awake()
    {
        tr = transform;
        rg = GetComponent<Rigidbody>();
        // For example, mass 2 and density 0.9 give 2 / 0.9 × 50 ≈ 111.1.
        massFactor = rg.mass * 1f / density * 50f;
        // Stays disabled until EnterToWater sets water, which FixedUpdate reads.
        enabled = false;
    }

    private void EnterToWater(Water _water)
    {
        water = _water;        
        rg.drag = 5f;
        rg.angularDrag = 5f;
        rg.useGravity = false;
        enabled = true;
    }

    private void ExitFromWater(Water _water)
    {
        rg.drag = 0f;
        rg.angularDrag = 1f;
        rg.useGravity = true;
        enabled = false;
    }

    private void FixedUpdate()
    {
        float _dy = tr.position.y - water.surfacePosY;

        if (_dy < offsetY)
        {
            rg.useGravity = false;
            // Lerp clamps its input, so the push grows with depth past offsetY and is full one
            // unit deeper.
            float _lerpT = Mathf.Lerp(0f, 1f, -_dy + offsetY);
            rg.AddForce(Vector3.up * massFactor * _lerpT * Time.fixedDeltaTime);
        }
        else
        {
            rg.useGravity = true;
        }
    }
}
