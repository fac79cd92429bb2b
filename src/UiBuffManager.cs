using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Row of buff icons for the local player's running buffs.
/// </summary>
public class UiBuffManager : MonoBehaviour {
	public static UiBuffManager ins;

	[SerializeField]	UiBuffIcon	p_uiBuffIcon;
	[SerializeField]	Transform	root_uiBuffIcons;

	List<UiBuffIcon>	i_uiBuffIcons	= new List<UiBuffIcon>();

	void Awake () {
		ins = this;
		p_uiBuffIcon.gameObject.SetActive(false);
	}

	/// <summary>
	/// Adds an icon for _buff that counts down from _remainT seconds.
	/// </summary>
	public UiBuffIcon AddBuffIcon (Buff _buff, float _remainT) {
		UiBuffIcon icon_ = Instantiate(p_uiBuffIcon);
		icon_.gameObject.SetActive(true);
		icon_.gameObject.AttachTo(root_uiBuffIcons, Vector2.zero);
		icon_.Init(_buff, _remainT);
		i_uiBuffIcons.Add(icon_);
		return icon_;
	}

	/// <summary>
	/// A null icon (a buff on a non-local target has none) is ignored.
	/// </summary>
	public void RemoveUiBuffIcon (UiBuffIcon _icon) {
		if (_icon == null) { return; }
		i_uiBuffIcons.Remove(_icon);
		Destroy(_icon.gameObject);
	}
}
