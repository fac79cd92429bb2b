/*
 * A car ride with arcade physics: ApplyInput stores move input and smooths the detached body
 * toward the rigidbody, and FixedUpdate turns that input into speed and yaw. Start takes hp from
 * stats and, for the local owner, builds weapons and takes the controls; copies it does not own
 * are kinematic.
 */
using UnityEngine;

public class RideCar : Ride {
	[SerializeField] Transform meshRoot;
	RaycastHit hit;
	public float maxSpeed = 150;

	Vector2 moveInput;

	public WheelCollider[] wheelFs;
	public WheelCollider[] wheelRs;

	public Vector3 centerOfMass;

	float hoverHeightR;

	[SerializeField] AudioClip ac_engineStart;
	[SerializeField] AudioClip ac_engineOn;

	protected override void Awake() {
		base.Awake();
		rg.centerOfMass = centerOfMass;
	}

	void Start () {
		isLocal = IsLocal();

		hp = StatStatic.Get(s.stats, StatType.Hp);

		if (isLocal) {
			InitThings();
			UiControl.ins.Init(this, null, GetComponentInChildren<Cam>(true));
			UiControl.ins.OnAfterCtrlSSetted(); // the hp bar takes the ride's hp

		}
		else {

		}

		if (!pView.isMine) {
			rg.isKinematic = true;
		}
	}

	float speed;
	Vector3 vel;

	void FixedUpdate() {
		relVel = tr.InverseTransformVector(rg.velocity);

		// Holding throttle adds moveInput.y each physics step, up to maxSpeed either way;
		// releasing keeps the current speed.
		speed = Mathf.Clamp(speed + moveInput.y, -maxSpeed, maxSpeed);
		// Velocity points along the facing and keeps the vertical part; speed 20 at yaw 90° gives
		// (20, y, 0).
		vel = rg.rotation * new Vector3(0, 0, speed);
		rg.velocity = new Vector3(vel.x, rg.velocity.y, vel.z);

		// Steering sets the yaw rate directly, 2 rad/s at full input, and stops turning as soon as
		// input is released.
		rg.angularVelocity = new Vector3(0, moveInput.x * 2f, 0);
	}

	public override void GetIn(Pawn _rider) {
		base.GetIn(_rider);

		aSource.enabled = true;
		aSource.PlayOneShot(ac_engineStart);
		// The engine loop replaces the start sound after 1 s.
		LeanTween.delayedCall(1f, () => {
			aSource.clip = ac_engineOn;
			aSource.Play();
		});
		// Unparented so ApplyInput can smooth it on its own.
		body.tr.SetParent(null);
	}

	public override void GetOut() {
		base.GetOut();
		aSource.enabled = false;
	}

	Vector3 bodyPosSmoothDamp;
	Quaternion lerpedBodyRot;

	public override void ApplyInput(Vector2 move, Vector2 look, float _delT) {
		this.moveInput = move;

		// SmoothDamp over one physics step closes most of the gap per call; rotation lerps by 5 ×
		// _delT.
		body.tr.position = Vector3.SmoothDamp(body.tr.position, rg.position, ref bodyPosSmoothDamp, Time.fixedDeltaTime);
		lerpedBodyRot = Quaternion.Lerp(lerpedBodyRot, rg.rotation, _delT * 5f);
		body.tr.rotation = lerpedBodyRot;
	}
	public override SlotItem ToggleBtnSlotItem(int index, bool isOn, Actor _targetActor = null, int optIdx = 0) {
		// The button's weapon is used on the target.
		return btnThings[index] ? btnThings[index].Use(this, isOn, _targetActor, optIdx) : null;
	}
	public override void ToggleAccel(bool isOn) {
	}
	public override void ToggleDecel(bool isOn) {
	}
	public override void ToggleSprint(bool isOn) {
	}
	public override void Reload() {
	}
}
