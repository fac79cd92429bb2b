/*
 * Animates one coin of a gold burst. Init places it at the start with a random push and a random Y
 * spin, then activates it. Update blends the push into a pull toward the end point and returns the
 * coin to its owner's pool within 30 units.
 */
using UnityEngine;

public class UiAboveGoldBurstItem : MonoBehaviour
{
    [HideInInspector]
    public Transform tr;
    [HideInInspector]
    public UiAboveGoldBurst uiAboveGoldBurst;

    [SerializeField]
    private AnimationCurve curve_force;
    private Vector3 endLocPos;
    private Vector3 startForce;
    private Vector3 endForce;
    private float t = 0.0f;

    [SerializeField]
    private float angVelY;
    private float angVelY_;

    public void Init(Vector3 _startLocPos, Vector3 _endLocPos)
    {
        t = 0.0f;
        this.tr.localPosition = _startLocPos;
        this.endLocPos = _endLocPos;
        // Each push component lies in ±500.
        this.startForce = new Vector3(UnityEngine.Random.Range(-10.0f, 10.0f), UnityEngine.Random.Range(-10.0f, 10.0f), 0.0f) * 50.0f;
        this.endForce = Vector3.zero;
        this.angVelY_ = UnityEngine.Random.Range(-this.angVelY, this.angVelY);
        this.gameObject.SetActive(true);
    }
    private void Update()
    {
        // t grows by one per second and is the input to curve_force.
        t += Time.deltaTime * 1.0f;
        var towardForce = this.endLocPos - this.tr.localPosition;
        var evt = this.curve_force.Evaluate(t);

        // The push decays toward zero by the curve value each frame, while the pull grows with the
        // same value up to a speed of 800 toward the target.
        this.startForce = Vector3.Lerp(this.startForce, Vector3.zero, evt);
        this.endForce = Vector3.Lerp(Vector3.zero, towardForce.normalized * 800.0f, evt);
        var force = startForce + endForce;
        // The factor 2 doubles the speed, so a full pull moves 1600 units per second.
        this.tr.localPosition += force * Time.deltaTime * 2.0f;
        this.tr.rotation *= Quaternion.Euler(0.0f, this.angVelY_ * Time.deltaTime, 0.0f);

        // Arrival is checked against the distance measured before this frame's move.
        if (towardForce.magnitude < 30.0f)
        {
            this.uiAboveGoldBurst.pool.Enqueue(this);
            this.gameObject.SetActive(false);
        }
    }
}
