/*
 * Rotates and slides a 3D rigidbody platform from GameManager.ins.photonT alone, so every client
 * computes the same pose, and only while in a Photon room. A positive angSpeed sets the rotation
 * to Euler(-90, 0, angY); a positive moveInterval ping-pongs it between its start and relEndPos,
 * eased by curve.
 */
using UnityEngine;

public class PlatformMoving : MonoBehaviour {

    [SerializeField] float angSpeed = 10f;
    [SerializeField] float moveInterval = 5f;
    [SerializeField] Vector3 relEndPos;
    [SerializeField] AnimationCurve curve;

    [SerializeField] Transform tr;
    [SerializeField] Rigidbody rg;
    [HideInInspector] public float angY;
    Vector3 startPos;
    Vector3 endPos; //선형으로 곡선처리 해줌
    float t;
    float moveIntervalR;

    void Start() {
        startPos = tr.position;
        // relEndPos is in the platform's own rotated frame as of Start.
        endPos = tr.position + tr.rotation * relEndPos;
        moveIntervalR = 1f / moveInterval;
    }
    
    void Update() {
        if (!PhotonNetwork.inRoom) { return; }
        if (angSpeed > 0) {
            // The rotation derives from photon time at angSpeed deg/s, so clients agree.
            angY = GameManager.ins.photonT * angSpeed;
            rg.MoveRotation(Quaternion.Euler(new Vector3(-90, 0, angY)));
            // The transform is set as well, so tr.rotation reads the new angle at once while
            // MoveRotation waits for the physics step.
            tr.rotation = Quaternion.Euler(new Vector3(-90, 0, angY));
        }
        if (moveInterval > 0) {
            // E.g. moveInterval 5 and photonT 7: PingPong gives 3, so t = 0.6.
            t = Mathf.PingPong(GameManager.ins.photonT, moveInterval) * moveIntervalR;
            rg.MovePosition(Vector3.Lerp(startPos, endPos, curve.Evaluate(t)));
        }
    }
}
