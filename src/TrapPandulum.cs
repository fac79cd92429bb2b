/*
 * Swings the object about its local X axis between angFrom and angTo, timed by GameManager's
 * photonT plus tOffset rather than by local frame time.
 */
using UnityEngine;

public class TrapPandulum : MonoBehaviour
{
    public float tOffset;
    public float movingInterval = 3f;
    public float angFrom = -60f;
    public float angTo = 60f;
    private float t1;
    private Transform tr;
    float movingIntervalR;
    public AnimationCurve curve;
    private void Awake()
    {
        tr = transform;
        movingIntervalR = 1f / movingInterval;
    }

    private void Update()
    {
        // PingPong runs 0 to movingInterval and back, and the reciprocal scales that to 0..1;
        // interval 3 at time 4.5 gives 1.5, then 0.5, the middle of the curve.
        t1 = Mathf.PingPong(GameManager.ins.photonT + tOffset, movingInterval)*movingIntervalR ;        
        float _ang = Mathf.Lerp(angFrom, angTo, curve.Evaluate(t1));
        tr.localRotation = Quaternion.Euler(_ang, 0f, 0f);
    }
}
