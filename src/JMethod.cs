using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shared helpers: attaching objects under a parent, clearing spawned lists, recursive tag, layer
/// and name lookups, number sequences and small format helpers.
/// </summary>
public static class JMethod {
	#region attach
	public static Transform AttachTo(this GameObject _go, Transform _parent) {
		return AttachTo(_go, _parent, Vector3.zero, Vector3.zero, Vector3.one);
	}

	/// <summary>
	/// For UI rows: local scale one, no rotation, placed by anchored position.
	/// </summary>
	public static RectTransform AttachTo(this GameObject _go, Transform _parent, Vector2 _anchoredPos) {
		Transform tr_ = _go.transform;
		tr_.SetParent(_parent, false);
		tr_.localRotation	= Quaternion.identity;
		tr_.localScale		= Vector3.one;

		RectTransform rt_ = _go.GetComponent<RectTransform>();
		if (rt_ != null) rt_.anchoredPosition = _anchoredPos;
		else tr_.localPosition = _anchoredPos;
		return rt_;
	}

	public static Transform AttachTo(this GameObject _go, Transform _parent, Vector3 _localPos) {
		return AttachTo(_go, _parent, _localPos, Vector3.zero, Vector3.one);
	}

	public static Transform AttachTo(this GameObject _go, Transform _parent, Vector3 _localPos, Vector3 _localEuler, Vector3 _localScale) {
		Transform tr_ = _go.transform;
		tr_.SetParent(_parent, false);
		tr_.localPosition		= _localPos;
		tr_.localEulerAngles	= _localEuler;
		tr_.localScale			= _localScale;
		return tr_;
	}
	#endregion

	#region destroy
	/// <summary>
	/// Destroys the GameObject of every entry (the entry itself when it is a GameObject), then
	/// empties the list.
	/// </summary>
	public static void DestroyAndClear<T>(List<T> _list) where T : Object {
		if (_list == null) return;

		for (int i = 0; i < _list.Count; i++) {
			Object obj_ = _list[i];
			if (!obj_) continue;

			if (obj_ is Component) Object.Destroy(((Component)obj_).gameObject);
			else Object.Destroy(obj_);
		}
		_list.Clear();
	}

	public static void DestroyImmediateAndClear(this List<GameObject> _gos) {
		if (_gos == null) return;

		for (int i = 0; i < _gos.Count; i++) {
			if (_gos[i]) Object.DestroyImmediate(_gos[i]);
		}
		_gos.Clear();
	}
	#endregion

	#region hierarchy
	public static void ChangeTagsRecursively(Transform _tr, string _tag) {
		_tr.gameObject.tag = _tag;
		for (int i = 0; i < _tr.childCount; i++) {
			ChangeTagsRecursively(_tr.GetChild(i), _tag);
		}
	}

	public static void ChangeLayersRecursively(this Transform _tr, int _layer) {
		_tr.gameObject.layer = _layer;
		for (int i = 0; i < _tr.childCount; i++) {
			ChangeLayersRecursively(_tr.GetChild(i), _layer);
		}
	}

	/// <summary>
	/// Depth-first search of all descendants (not the transform itself); null when none has the
	/// name.
	/// </summary>
	public static Transform Search(this Transform _tr, string _name) {
		for (int i = 0; i < _tr.childCount; i++) {
			Transform child_ = _tr.GetChild(i);
			if (child_.name == _name) return child_;

			Transform found_ = Search(child_, _name);
			if (found_ != null) return found_;
		}
		return null;
	}
	#endregion

	/// <summary>
	/// Keeps the capsule's bottom where it was: the centre is moved to half the new height.
	/// </summary>
	public static void SetSize(CapsuleCollider _col, float _height, float _radius) {
		_col.height	= _height;
		_col.radius	= _radius;
		_col.center	= new Vector3(_col.center.x, _height * 0.5f, _col.center.z);
	}

	#region sequence
	/// <summary>
	/// n-th term: a1 + d(n - 1).
	/// </summary>
	public static float GetArithmeticSequence(float _a1, float _d, float _n) {
		return _a1 + _d * (_n - 1);
	}

	/// <summary>
	/// n-th term: a1 * r^(n - 1).
	/// </summary>
	public static float GetGeometricSequence(float _a1, float _r, float _n) {
		return _a1 * Mathf.Pow(_r, _n - 1);
	}

	/// <summary>
	/// Sum of the first n terms: a1 (r^n - 1) / (r - 1), or a1 * n when r is 1.
	/// </summary>
	public static float GetGeometricSequenceSum(float _a1, float _r, float _n) {
		if (Mathf.Abs(_r - 1f) < 1e-6f) return _a1 * _n;
		return _a1 * (Mathf.Pow(_r, _n) - 1f) / (_r - 1f);
	}
	#endregion

	#region format
	/// <summary>
	/// Seconds as "m:ss" (75 gives "1:15"); negative time shows as "0:00".
	/// </summary>
	public static string ToMinuteAndSecond(float _sec) {
		// Truncation equals flooring here, since negative time is clamped to zero.
		int total_ = Mathf.Max(0, (int)_sec);
		return (total_ / 60) + ":" + (total_ % 60).ToString("00");
	}

	/// <summary>
	/// "RRGGBB" in upper-case hex, without alpha.
	/// </summary>
	public static string ToHex(this Color32 _c) {
		return _c.r.ToString("X2") + _c.g.ToString("X2") + _c.b.ToString("X2");
	}
	#endregion

	public static FactionInfo GetInfo(this Faction _faction) {
		return FactionManager.ins.GetFactionInfo(_faction);
	}
}
