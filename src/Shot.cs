using UnityEngine;

/// <summary>
/// Pooled projectile. Init sends it forward at DmgInfo.speed; each frame a ray from the last to the
/// new position finds what it hits, which gets OnHit(DmgInfo). With gravityFactor above zero it
/// drops like a thrown grenade; with p_explosion it bursts where it hits or when its time is up.
/// It goes back to the pool on impact or after lifeTime seconds.
/// </summary>
public class Shot : MonoBehaviour {
	[HideInInspector] public Transform tr;

	[SerializeField] LayerMask	lMask			= -1;
	[SerializeField] float		lifeTime		= 3f;
	[SerializeField] float		gravityFactor	= 0f;
	[SerializeField] Explosion	p_explosion;

	DmgInfo	d;
	Vector3	vel;
	float	t;

	void Awake() {
		tr = transform;
		// Idle until Init, so a shot taken from the pool does not move with old data.
		enabled = false;
	}

	public void Init(DmgInfo _d) {
		d		= _d;
		vel		= tr.forward * _d.speed;
		t		= 0f;
		enabled	= true;
	}

	void Update() {
		float dt_ = Time.deltaTime;
		t += dt_;

		vel += Vector3.down * 9.81f * gravityFactor * dt_;
		Vector3 from_	= tr.position;
		Vector3 step_	= vel * dt_;
		float dist_		= step_.magnitude;

		RaycastHit hit_;
		if (dist_ > 0f && Cast(from_, step_ / dist_, dist_, out hit_)) {
			// A hit at distance zero started inside the collider and has no point of its own.
			OnImpact(hit_, hit_.distance > 0f ? hit_.point : from_);
			return;
		}

		tr.position = from_ + step_;
		if (dist_ > 0f) tr.rotation = Quaternion.LookRotation(step_);

		if (t >= lifeTime) End(tr.position);
	}

	/// <summary>
	/// True for the shooter's own colliders and for those of whatever carries it (a ride).
	/// </summary>
	bool IsShooters(Transform _hitTr) {
		if (_hitTr.IsChildOf(d.from.tr)) return true;
		// The shooter's hit boxes ride on its body, which a pawn detaches from its root.
		if (d.from.body && _hitTr.IsChildOf(d.from.body.tr)) return true;
		Controllable owner_ = _hitTr.GetComponentInParent<Controllable>();
		return owner_ != null && d.from.tr.IsChildOf(owner_.tr);
	}

	/// <summary>
	/// Nearest hit along the step, skipping the shooter's own colliders.
	/// </summary>
	bool Cast(Vector3 _from, Vector3 _dir, float _dist, out RaycastHit _hit) {
		_hit = new RaycastHit();
		bool isHit_ = false;
		float nearest_ = float.MaxValue;

		// A sweep of radius zero is a ray that reports every collider along it.
		RaycastHit[] hits_ = Physics.SphereCastAll(_from, 0f, _dir, _dist, lMask);
		for (int i = 0; i < hits_.Length; i++) {
			if (d.from != null && IsShooters(hits_[i].transform)) continue;
			if (hits_[i].distance < nearest_) {
				nearest_	= hits_[i].distance;
				_hit		= hits_[i];
				isHit_		= true;
			}
		}
		return isHit_;
	}

	void OnImpact(RaycastHit _hit, Vector3 _pos) {
		tr.position = _pos;

		GameObject target_ = _hit.transform.gameObject;
		if (CanDamage(d.from, target_)) {
			DmgInfo d_ = d;
			d_.hit = _hit;
			target_.SendMessage("OnHit", d_, SendMessageOptions.DontRequireReceiver);
		}
		End(_pos);
	}

	void End(Vector3 _pos) {
		enabled = false;

		if (p_explosion) {
			Transform exTr_ = PoolManager.ins.GetObjectFromPool(p_explosion.transform, _pos, Quaternion.identity);
			exTr_.GetComponent<Explosion>().Init(d);
		}
		PoolManager.ins.ReturnObjToPool(tr);
	}

	/// <summary>
	/// The game's team rule: damage goes to other tags, or to "H" (hostile to all) even on the same
	/// tag. Without an attacker everything can be damaged.
	/// </summary>
	internal static bool CanDamage(Controllable _from, GameObject _target) {
		if (_from == null) return true;
		return !_target.CompareTag(_from.tag) || _target.CompareTag("H");
	}
}
