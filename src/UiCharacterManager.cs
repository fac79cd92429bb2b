using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Character panel of the title. Show(false) is the small panel beside the title main screen;
/// Show(true) opens the detail (change character, change skin), where Hide steps back to the
/// title main screen.
/// </summary>
public class UiCharacterManager : MonoBehaviour {
	[SerializeField]	CanvasGroup			cg;
	[SerializeField]	GameObject			go_detail;
	[SerializeField]	Text				txt_name;
	[SerializeField]	Text				txt_lv;
	[SerializeField]	Text				txt_curSkin;
	[SerializeField]	Button				btn_changeCharacter;
	[SerializeField]	Button				btn_changeSkin;
	[SerializeField]	Button				btn_closeCharacter;
	[SerializeField]	UiTitleMain			uiTitleMain;
	[SerializeField]	UiInventoryManager	uiInven;

	/// <summary>
	/// The detail is open (Show(true)).
	/// </summary>
	[HideInInspector]	public bool	isOnUiCharacterShowing;
	/// <summary>
	/// The panel has finished fading in.
	/// </summary>
	[HideInInspector]	public bool	isUiCharacterShown;

	void Awake () {
		btn_changeCharacter.onClick.AddListener(OnClick_changeCharacter);
		btn_changeSkin.onClick.AddListener(OnClick_changeSkin);
		btn_closeCharacter.onClick.AddListener(Hide);
		go_detail.SetActive(false);
	}

	// The lobby opens with this panel shown, so it fills itself once the user data is loaded.
	void Start () {
		UpdateUi();
	}

	public void Show (bool _isDetail) {
		LeanTween.cancel(gameObject);
		gameObject.SetActive(true);
		go_detail.SetActive(_isDetail);
		isOnUiCharacterShowing = _isDetail;
		isUiCharacterShown = false;
		UpdateUi();

		cg.alpha = 0;
		LeanTween.value(gameObject, (t) => {
			cg.alpha = t;
		}, 0, 1, 0.5f).setOnComplete(() => {
			isUiCharacterShown = true;
		});
	}

	public void Hide () {
		// From the detail, Hide goes back to the title main screen, which the detail replaced.
		if (isOnUiCharacterShowing) {
			isOnUiCharacterShowing = false;
			uiTitleMain.Show(false);
			uiInven.Show();
			Show(false);
			return;
		}

		isUiCharacterShown = false;
		LeanTween.cancel(gameObject);
		LeanTween.value(gameObject, (t) => {
			cg.alpha = t;
		}, 1, 0, 0.5f);
		LeanTween.delayedCall(gameObject, 0.5f, () => {
			gameObject.SetActive(false);
		});
	}

	void UpdateUi () {
		txt_name.text = User.ins.csd.nick;
		txt_lv.text = "Lv." + User.ins.csd.lv;
		UpdateUi_curSkin(null, null);
	}

	/// <summary>
	/// Shows the skin's name, grade and level; null arguments mean the current skin of the
	/// character in play.
	/// </summary>
	public void UpdateUi_curSkin (Skin _skin, SkinS _skinS) {
		PawnS pawnS_ = User.ins.s.pawnSs[0];
		if (_skinS == null) {
			if (pawnS_.skins == null || pawnS_.skinIdx < 0 || pawnS_.skinIdx >= pawnS_.skins.Count) {
				txt_curSkin.text = string.Empty;
				return;
			}
			_skinS = pawnS_.skins[pawnS_.skinIdx];
		}
		if (_skin == null && GameInfo.ins) {
			_skin = GameInfo.GetSkinPrefab(_skinS.na);
		}
		GradeInfo gi_ = GameInfo.ins ? ((Grade)_skinS.gr).GetInfo() : null;

		txt_curSkin.text = (_skin ? JLang.ToStr(_skin.fullName) : _skinS.na)
			+ " (" + (gi_ != null ? JLang.ToStr(gi_.name) : _skinS.gr.ToString()) + ") Lv." + _skinS.l;
		if (gi_ != null) { txt_curSkin.color = gi_.color; }
	}

	void OnClick_changeCharacter () {
		PawnSelector.ins.ShowPawnSelect(PawnSelector.Mode.Select, User.ins.s.pawnSs);
	}

	void OnClick_changeSkin () {
		SkinChanger.ins.ToggleOn();
	}
}
