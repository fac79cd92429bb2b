using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Nickname, level and gold of the saved user.
/// </summary>
public class UiUserProfile : MonoBehaviour {
	public static UiUserProfile ins;

	[SerializeField]	Text	txt_nick;
	[SerializeField]	Text	txt_lv;
	[SerializeField]	Text	txt_gold;

	void Awake () {
		ins = this;
	}

	public void UpdateUi () {
		var csd_ = User.ins.csd;
		txt_nick.text = csd_.nick;
		txt_lv.text = "Lv." + csd_.lv;
		txt_gold.text = csd_.gold.ToString("N0") + "G";
	}
}
