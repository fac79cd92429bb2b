/*
 * Moves a 2D rigidbody platform by GameManager.ins.photonT, so clients sharing that clock see it
 * in the same place. With a Dreamteck SplineUser on the object it loops along the spline once per
 * interval seconds, optionally backwards; otherwise it ping-pongs between its start and start plus
 * endOffset, eased by curve.
 */
using UnityEngine;

public class Platform2D : MonoBehaviour
{
    [SerializeField] AnimationCurve curve;
    [SerializeField] Vector3 endOffset; //상대좌표
    [SerializeField] float interval = 3f;
    [SerializeField] bool isInverse;

    Transform tr;
    Rigidbody2D rg2d;
    
    Vector3 startPos;
    Vector3 endPos; //선형으로 곡선처리 해줌
    float t; 
    float intervalR;

    Dreamteck.Splines.SplineUser slUser;

    void Awake() {
        tr = transform;
        rg2d = GetComponent<Rigidbody2D>();
        slUser = GetComponent<Dreamteck.Splines.SplineUser>();
        startPos = tr.position;
        endPos = startPos + endOffset;
        // Reciprocal of interval, so FixedUpdate multiplies instead of dividing.
        intervalR = 1f / interval;
    }

    void FixedUpdate() {
        if (slUser) {
            if (isInverse) {
                // Shared Photon time keeps every client on the same spline point; inverted, t runs from 1
                // back to 0.
                t = 1f - GameManager.ins.photonT * intervalR % 1;
            } else {
                // The modulo applies to the product; e.g. photonT 7 with interval 3 gives 7/3 % 1
                // = 0.333.
                t = GameManager.ins.photonT * intervalR % 1;
            }
            rg2d.MovePosition(slUser.EvaluatePosition(t));
        } else {
            // PingPong runs 0..interval and back, then scales to 0..1; e.g. photonT 4 with
            // interval 3 gives 2, so t = 0.667 before the curve eases it.
            t = Mathf.PingPong(GameManager.ins.photonT, interval) * intervalR;
            rg2d.MovePosition(Vector3.Lerp(startPos, endPos, curve.Evaluate(t)));
        }
    }
}
