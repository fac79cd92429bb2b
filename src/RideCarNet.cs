/*
 * Syncs a car over Photon: the owner writes hp, position and rotation, and other clients lerp from
 * their pose at receipt toward the received one.
 */
using UnityEngine;

public class RideCarNet : MonoBehaviour {
	Transform tr;
	Rigidbody rg;
	PhotonView pView;

	float hp;

	private Vector3 latestCorrectPos;
	private Vector3 onUpdatePos;
	private Quaternion latestCorrectRot;
	private Quaternion onUpdateRot;
	float fraction;

	void Awake() {
		tr = transform;
		rg = GetComponent<Rigidbody>();
		pView = GetComponent<PhotonView>();

		latestCorrectPos = tr.position;
		onUpdatePos = tr.position;
		latestCorrectRot = tr.rotation;
		onUpdateRot = tr.rotation;
	}
	
	void FixedUpdate () {
		if (!PhotonNetwork.inRoom) return;

		if (pView.isMine) {

		}
		else {
			// Gaining 0.1 per physics step, the target is reached after 10 steps (0.2 s at a 0.02
			// s step) and then held, as Lerp clamps at 1.
			fraction = fraction + (.1f);
			rg.MovePosition(Vector3.Lerp(onUpdatePos, latestCorrectPos, fraction));
			rg.MoveRotation(Quaternion.Lerp(onUpdateRot, latestCorrectRot, fraction));
		}
	}

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info) {
        if (stream.isWriting) {
            latestCorrectPos = rg.position;
            latestCorrectRot = rg.rotation;
            stream.Serialize(ref hp);
            stream.Serialize(ref this.latestCorrectPos);
            stream.Serialize(ref this.latestCorrectRot);
        }
        else {
            // Reads follow the same order as the writes.
            stream.Serialize(ref hp);
            stream.Serialize(ref this.latestCorrectPos);
            stream.Serialize(ref this.latestCorrectRot);

            // Each update blends from where the car is now.
            this.onUpdatePos = rg.position;
            this.onUpdateRot = rg.rotation;
            fraction = 0;
        }
    }
}
