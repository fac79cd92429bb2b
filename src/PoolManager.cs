using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Reuses copies of prefabs. A copy goes back into its prefab's pool only when it is returned
/// (ReturnObjToPool); copies handed out stay out of the pool even while inactive (e.g. holstered
/// items). Copies live under this object unless a caller reparents them.
/// </summary>
public class PoolManager : MonoBehaviour {
	public static PoolManager ins;

	Transform								tr;
	Dictionary<Transform, List<Transform>>	pools		= new Dictionary<Transform, List<Transform>>();
	Dictionary<Transform, Transform>		prefabsOfIns	= new Dictionary<Transform, Transform>();

	void Awake() {
		ins	= this;
		tr	= transform;
	}

	/// <summary>
	/// Takes a returned, still inactive copy of the prefab, or makes a new one; places and
	/// activates it.
	/// </summary>
	public Transform GetObjectFromPool(Transform _prefab, Vector3 _pos, Quaternion _rot) {
		Transform ins_ = null;

		List<Transform> pool_;
		if (pools.TryGetValue(_prefab, out pool_)) {
			while (ins_ == null && pool_.Count > 0) {
				Transform last_ = pool_[pool_.Count - 1];
				pool_.RemoveAt(pool_.Count - 1);
				// Destroyed copies (their parent went with a scene or owner) and copies switched
				// on again by someone else are skipped.
				if (last_ && !last_.gameObject.activeSelf) ins_ = last_;
			}
		}

		if (ins_ == null) {
			ins_ = Instantiate(_prefab);
			prefabsOfIns[ins_] = _prefab;
		}

		ins_.SetParent(tr, true);
		ins_.position = _pos;
		ins_.rotation = _rot;
		ins_.gameObject.SetActive(true);
		return ins_;
	}

	/// <summary>
	/// Deactivates the object and keeps it for reuse; objects that did not come from the pool are
	/// only deactivated.
	/// </summary>
	public void ReturnObjToPool(Transform _tr) {
		if (!_tr) return;

		_tr.gameObject.SetActive(false);

		Transform prefab_;
		if (!prefabsOfIns.TryGetValue(_tr, out prefab_)) return;

		List<Transform> pool_;
		if (!pools.TryGetValue(prefab_, out pool_)) {
			pool_ = new List<Transform>();
			pools.Add(prefab_, pool_);
		}
		if (!pool_.Contains(_tr)) pool_.Add(_tr);
	}

	public void ReturnObjToPoolAndSetParentToPoolRoot(Transform _tr) {
		if (!_tr) return;

		ReturnObjToPool(_tr);
		_tr.SetParent(tr, true);
	}

	public Shot GetShot(Shot _prefab, Vector3 _pos, Quaternion _rot) {
		Shot shot_ = GetObjectFromPool(_prefab.transform, _pos, _rot).GetComponent<Shot>();
		shot_.tr = shot_.transform;
		return shot_;
	}
}
