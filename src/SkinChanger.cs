/*
 * Shows a panel listing the skins saved on the user's first pawn (pawnSs[0]). Each entry is
 * labeled with the skin prefab's full name and its grade name when GameInfo exists, and falls back
 * to the raw saved name and grade number otherwise. Labels also mark the skin in use and new ones.
 * ToggleOn opens the panel and rebuilds the list from the hidden template p_li, keeping the
 * buttons in i_lis. Pressing an entry sets skinIdx, clears its new flag, saves and syncs, rebuilds
 * the list, refreshes any UiCharacterManager and shows a toast.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Lists the skins of the character in play; pressing one makes it the current skin and saves.
/// </summary>
public class SkinChanger : MonoBehaviour {
	public static SkinChanger ins;

	[SerializeField]	GameObject	root;
	[SerializeField]	Text		txt_title;
	[SerializeField]	Transform	root_lis;
	[SerializeField]	Button		p_li;
	[SerializeField]	Button		btn_close;

	List<Button>	i_lis	= new List<Button>();

	void Awake () {
		ins = this;
		p_li.gameObject.SetActive(false);
		btn_close.onClick.AddListener(ToggleOff);
		root.SetActive(false);
	}

	public void ToggleOn () {
		root.SetActive(true);
		txt_title.text = JLang.Get("Select a skin", "스킨을 선택하세요.");
		UpdateLis();
	}

	public void ToggleOff () {
		root.SetActive(false);
	}

	void UpdateLis () {
		JMethod.DestroyAndClear(i_lis);
		PawnS pawnS_ = User.ins.s.pawnSs[0];
		if (pawnS_.skins == null) { return; }

		for (int i = 0; i < pawnS_.skins.Count; i++) {
			SkinS skinS_ = pawnS_.skins[i];
			Skin skin_ = GameInfo.ins ? GameInfo.GetSkinPrefab(skinS_.na) : null;
			GradeInfo gi_ = GameInfo.ins ? ((Grade)skinS_.gr).GetInfo() : null;

			string str_ = skin_ ? JLang.ToStr(skin_.fullName) : skinS_.na;
			str_ += " (" + (gi_ != null ? JLang.ToStr(gi_.name) : skinS_.gr.ToString()) + ")";
			if (i == pawnS_.skinIdx) { str_ += JLang.Get(" - in use", " - 사용중"); }
			if (skinS_.n) { str_ += " NEW"; }

			Button li_ = Instantiate(p_li);
			li_.gameObject.name = "btn_skin" + i;
			li_.gameObject.SetActive(true);
			li_.gameObject.AttachTo(root_lis, Vector2.zero);
			Text txt_ = li_.GetComponentInChildren<Text>();
			// A template without a Text child gets one created, so the label always has a place to
			// go.
			if (txt_ == null) {
				txt_ = new GameObject("txt_skin").AddComponent<Text>();
				txt_.transform.SetParent(li_.transform, false);
			}
			txt_.text = str_;

			// Copies the loop index so each listener selects its own entry, not the last value of
			// i.
			int idx_ = i;
			li_.onClick.AddListener(() => { Select(idx_); });
			i_lis.Add(li_);
		}
	}

	void Select (int _idx) {
		PawnS pawnS_ = User.ins.s.pawnSs[0];
		pawnS_.skinIdx = _idx;
		pawnS_.skins[_idx].n = false;
		User.ins.SaveAllAndSync();
		UpdateLis();

		var uiCharacter_ = FindObjectOfType<UiCharacterManager>();
		if (uiCharacter_) { uiCharacter_.UpdateUi_curSkin(null, null); }
		Jui.ins.ShowToast(Jui.Type.Notice, JLang.Get("Skin changed.", "스킨이 변경되었습니다."), 1.5f);
	}
}
