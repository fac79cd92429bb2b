/*
 * Runs the character popup: a select or view list built from a template row, and a create panel
 * that previews one template pawn at a time in 3D and turns the chosen one into a new named save
 * entry. ShowPawnSelect opens the list and UpdateLis rebuilds its rows; TryAddNewCharacter
 * switches to the create panel, building the previews once; the prev and next handlers move an
 * index that ShowSelectedPawn uses to show one pawn. The singleton ins is set in Awake.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PawnSelector : MonoBehaviour {
	
	public static PawnSelector ins;
	[SerializeField]
	GameObject root;
	[SerializeField]
	Transform root_3d;
	[SerializeField]
	GameObject pn_pawnSelect;
	[SerializeField]
	GameObject pn_pawnCreate;
	[SerializeField]
	Text txt_title;
	[SerializeField]
	Button btn_addNewCharacter;
	public UiCharacterLi p_li;
	List<UiCharacterLi> i_lis;
	public Transform liRoot;
	[SerializeField]
	Text txt_pawnName;
	[SerializeField]
	Text txt_pawnDescription;
	[SerializeField]
	Button btn_pawnPrev;
	[SerializeField]
	Button btn_pawnNext;
	[SerializeField]
	List<Pawn> refPawns;
	List<Pawn> ins_pawns = new List<Pawn>();
	int idx_ctrlToBeCreated;

	public enum Mode {
		Select, View
	}
	Mode mode;
	void Awake () {
		ins = this;
		i_lis = new List<UiCharacterLi>();
		// The template row stays hidden; UpdateLis activates each copy it makes.
		p_li.gameObject.SetActive(false);
		root.SetActive(false);
	}
	public void ShowPawnSelect (Mode _mode, List<PawnS> pawnSs) {
		root.SetActive(true);
		pn_pawnSelect.SetActive(true);
		pn_pawnCreate.SetActive(false);
		root_3d.gameObject.SetActive(false);
		mode = _mode;
		UpdateLis(pawnSs);
	}
	public void UpdateLis (List<PawnS> pawnSs) {
		
		switch (mode) {
		case Mode.Select:
			// The add button is hidden once the user's saved list holds 5 pawns, read from
			// User.ins and not from the list passed in.
			if (User.ins.s.pawnSs.Count >= 5) {
				btn_addNewCharacter.gameObject.SetActive(false);
			} else {
				btn_addNewCharacter.gameObject.SetActive(true);
			}
			txt_title.text = JLang.Get("Select a character", "캐릭터를 선택하세요.");
			break;
		case Mode.View:
			btn_addNewCharacter.gameObject.SetActive(false);
			txt_title.text = JLang.Get("Connected Character list", "현재 접속중인 캐릭터");
			break;
		}
		
		// Old rows are destroyed before rebuilding, so repeated calls don't stack rows.
		for (int i = 0; i < i_lis.Count; i++) {
			Destroy(i_lis[i].gameObject);
		}
		i_lis.Clear();
		
		for (int i = 0; i < pawnSs.Count; i++) {
			var _li = Instantiate(p_li);
			_li.gameObject.SetActive(true);
			JMethod.AttachTo(_li.gameObject, liRoot, Vector3.zero, Vector3.zero, Vector3.one);
			_li.Init(pawnSs[i], mode);
			i_lis.Add(_li);

		}
	}
	public void TryAddNewCharacter () {
		StartCoroutine("IEnum_tryAddNewCharacter");
	}
	IEnumerator IEnum_tryAddNewCharacter () {
		pn_pawnSelect.SetActive(false);
		pn_pawnCreate.SetActive(true);
		root_3d.gameObject.SetActive(true);
		// Previews are built only on the first call and reused later.
		if (ins_pawns.Count == 0) {
			for (int i = 0; i < refPawns.Count; i++) {
				var pawn = Instantiate(refPawns[i]);
				pawn.rg.isKinematic = true;
				var tr = JMethod.AttachTo(pawn.gameObject, root_3d, new Vector3(0, 100, 0), Vector3.zero, Vector3.one);
				var lodGroup = tr.GetComponentInChildren<LODGroup>();
				// Renderers of every LOD level from 1 up are switched off and the LODGroup
				// disabled, leaving level 0 drawn at any distance.
				for (int j = 1; j < lodGroup.GetLODs().Length; j++) {
					for (int k = 0; k < lodGroup.GetLODs()[j].renderers.Length; k++) {
						lodGroup.GetLODs()[j].renderers[k].gameObject.SetActive(false);
					}
				}
				lodGroup.enabled = false;
				ins_pawns.Add(pawn);
			}
			// Waits one frame after creating the previews before hiding and positioning them.
			yield return null;
		}
		for (int i = 0; i < ins_pawns.Count; i++) {
			ins_pawns[i].gameObject.SetActive(false);
			// Previews are created at height 100 and moved to the origin here.
			ins_pawns[i].tr.position = Vector3.zero;
		}
		ShowSelectedPawn();
	}
	void ShowSelectedPawn () {
		for (int i = 0; i < ins_pawns.Count; i++) {
			ins_pawns[i].gameObject.SetActive(i==idx_ctrlToBeCreated);
		}
		// idx_ctrlToBeCreated starts at 0 and is kept between openings; hiding the prev and next
		// buttons below keeps it inside ins_pawns.
		var selectedPawn = ins_pawns[idx_ctrlToBeCreated];
		txt_pawnName.text = JLang.ToStr(selectedPawn.fullName);
		txt_pawnDescription.text = JLang.ToStr(selectedPawn.description);
		string gap = "\n";
		txt_pawnDescription.text += gap;
		// At the first index only Next is shown, and at the last only Prev. With a single pawn,
		// neither shows.
		if (idx_ctrlToBeCreated < 1) {
			btn_pawnPrev.gameObject.SetActive(false);
			btn_pawnNext.gameObject.SetActive(ins_pawns.Count > 1);
		} else if (idx_ctrlToBeCreated > ins_pawns.Count-2) {
			btn_pawnPrev.gameObject.SetActive(true);
			btn_pawnNext.gameObject.SetActive(false);
		} else {
			btn_pawnPrev.gameObject.SetActive(true);
			btn_pawnNext.gameObject.SetActive(true);
		}
	}
	public void OnClick_closePawnSelectPopup () {
		root.SetActive(false);
	}
	public void OnClick_createPawn () {
		Jui.ins.ShowInputField(JLang.Get("Name your character", "캐릭터 이름을 입력하세요."), InputField.ContentType.Name, 3, 10, (na)=>{
			// The new save entry is a duplicate of the chosen template's state with the entered
			// name; it is saved and synced, then the list is shown again in Select mode.
			var pawnS_ = refPawns[idx_ctrlToBeCreated].s.Duplicate();
			pawnS_.name = na;
			User.ins.s.pawnSs.Add(pawnS_);
			User.ins.SaveAllAndSync();
			pn_pawnCreate.SetActive(false);
			root_3d.gameObject.SetActive(false);
			ShowPawnSelect(Mode.Select, User.ins.s.pawnSs);
		}, null);
	}
	public void OnClick_createPawn_cancle () {
		ShowPawnSelect(Mode.Select, User.ins.s.pawnSs);
	}
	public void OnClick_showPawnToBeCreated_prev () {
		idx_ctrlToBeCreated--;
		ShowSelectedPawn();
	}
	public void OnClick_showPawnToBeCreated_next () {
		idx_ctrlToBeCreated++;
		ShowSelectedPawn();
	}

}
