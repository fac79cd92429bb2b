using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One character row of PawnSelector. In Select mode pressing it makes that character the one in
/// play (the first of the user's pawns) and saves.
/// </summary>
public class UiCharacterLi : MonoBehaviour {
	public Text			txt_name;
	public Text			txt_lv;
	public GameObject	go_selected;
	public Button		btn_select;

	PawnS				pawnS;
	PawnSelector.Mode	mode;

	public void Init (PawnS _pawnS, PawnSelector.Mode _mode) {
		pawnS = _pawnS;
		mode = _mode;
		txt_name.text = string.IsNullOrEmpty(_pawnS.name) ? _pawnS.path : _pawnS.name;
		txt_lv.text = "Lv." + _pawnS.l;
		go_selected.SetActive(User.ins.s.pawnSs.Count > 0 && User.ins.s.pawnSs[0] == _pawnS);
		btn_select.interactable = _mode == PawnSelector.Mode.Select;
		btn_select.onClick.RemoveAllListeners();
		btn_select.onClick.AddListener(OnClick_select);
	}

	public void OnClick_select () {
		if (mode != PawnSelector.Mode.Select) { return; }
		var pawnSs_ = User.ins.s.pawnSs;
		int idx_ = pawnSs_.IndexOf(pawnS);
		if (idx_ < 0) { return; }
		// Everything reads the first pawn as the one in play, so the chosen one moves to the front.
		pawnSs_.RemoveAt(idx_);
		pawnSs_.Insert(0, pawnS);
		User.ins.SaveAllAndSync();
		PawnSelector.ins.OnClick_closePawnSelectPopup();
		if (UiUserProfile.ins) { UiUserProfile.ins.UpdateUi(); }
		var uiCharacter_ = FindObjectOfType<UiCharacterManager>();
		if (uiCharacter_) { uiCharacter_.UpdateUi_curSkin(null, null); }
		Jui.ins.ShowToast(Jui.Type.Notice, JLang.Get("Character changed.", "캐릭터가 변경되었습니다."), 1.5f);
	}
}
