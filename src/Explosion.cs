using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pooled blast. Init(DmgInfo) (also sent by SendMessage) damages everything within radius once,
/// with damage and push falling off linearly to zero at the edge, then returns to the pool after
/// lifeTime seconds.
/// </summary>
public class Explosion : MonoBehaviour {
	[SerializeField] float		radius		= 5f;
	[SerializeField] float		forceFactor	= 10f;
	[SerializeField] float		lifeTime	= 2f;
	[SerializeField] LayerMask	lMask		= -1;

	Transform tr;

	void Awake() {
		tr = transform;
	}

	public void Init(DmgInfo _d) {
		Collider[] cols_ = Physics.OverlapSphere(tr.position, radius, lMask);
		// Hit boxes of one target share its IDestroyable, so each target is damaged once.
		List<object> dones_ = new List<object>();

		for (int i = 0; i < cols_.Length; i++) {
			Collider col_ = cols_[i];
			IDestroyable target_ = col_.GetComponentInParent<IDestroyable>();
			object key_ = target_ != null ? (object)target_ : col_.gameObject;
			if (dones_.Contains(key_)) continue;
			dones_.Add(key_);

			GameObject go_ = target_ != null ? ((Component)target_).gameObject : col_.gameObject;
			if (!Shot.CanDamage(_d.from, go_)) continue;

			Vector3 diff_ = go_.transform.position - tr.position;
			float falloff_ = Mathf.Clamp01(1f - diff_.magnitude / radius);
			if (falloff_ <= 0f) continue;

			DmgInfo d_ = _d;
			d_.dmg		= _d.dmg * falloff_;
			d_.force	= diff_.normalized * forceFactor * falloff_;

			if (target_ != null) target_.OnHit(d_);
			else go_.SendMessage("OnHit", d_, SendMessageOptions.DontRequireReceiver);
		}

		StopAllCoroutines();
		StartCoroutine(IEnum_returnToPool());
	}

	IEnumerator IEnum_returnToPool() {
		yield return new WaitForSeconds(lifeTime);
		PoolManager.ins.ReturnObjToPool(tr);
	}
}
