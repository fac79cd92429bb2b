using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Shared popups, toasts, screen messages, dialogs and the progress bar, each built on its own UI
/// objects so the player answers them with the buttons below.
/// </summary>
public class Jui : MonoBehaviour {
	public static Jui ins;

	public enum Type {
		Notice, Error
	}

	public AudioSource aSource;
	[SerializeField]	AudioClip	ac_notice;
	[SerializeField]	AudioClip	ac_error;

	// toast
	[SerializeField]	GameObject	go_toast;
	[SerializeField]	Text		txt_toast;
	[SerializeField]	Color		col_notice	= Color.white;
	[SerializeField]	Color		col_error	= new Color(1f, 0.4f, 0.4f, 1f);

	// yes / no
	[SerializeField]	GameObject	go_popupYesNo;
	[SerializeField]	Text		txt_popupYesNo;
	[SerializeField]	Button		btn_popupYes;
	[SerializeField]	Button		btn_popupNo;

	// ok
	[SerializeField]	GameObject	go_popupOk;
	[SerializeField]	Text		txt_popupOk;
	[SerializeField]	Button		btn_popupOk;

	// slider
	[SerializeField]	GameObject	go_popupSlide;
	[SerializeField]	Text		txt_popupSlide;
	[SerializeField]	Slider		slider_popupSlide;
	[SerializeField]	Text		txt_popupSlideVal;
	[SerializeField]	Button		btn_popupSlideYes;
	[SerializeField]	Button		btn_popupSlideNo;

	// input field
	[SerializeField]	GameObject	go_inputField;
	[SerializeField]	Text		txt_inputField;
	[SerializeField]	InputField	if_input;
	[SerializeField]	Button		btn_inputOk;
	[SerializeField]	Button		btn_inputCancel;

	// select
	[SerializeField]	GameObject	go_selectPopup;
	[SerializeField]	Text		txt_selectPopup;
	[SerializeField]	Transform	root_selectPopupBtns;
	[SerializeField]	Button		p_selectPopupBtn;
	[SerializeField]	Button		btn_selectPopupClose;

	// messages
	[SerializeField]	GameObject	go_mainMsg;
	[SerializeField]	Text		txt_mainMsg;
	[SerializeField]	GameObject	go_subMsg;
	[SerializeField]	Text		txt_subMsg;

	// dialog
	[SerializeField]	GameObject	go_dialog;
	[SerializeField]	Text		txt_dialog;
	[SerializeField]	Button		btn_dialogNext;

	// progress
	[SerializeField]	GameObject	go_progress;
	[SerializeField]	Text		txt_progress;
	[SerializeField]	Image		img_progressBar;
	[SerializeField]	Button		btn_progressCancel;

	/// <summary>
	/// Slider value at the moment the slide popup's yes was pressed.
	/// </summary>
	[HideInInspector]	public float	sliderVal;

	Action				act_yes, act_no, act_ok, act_slideYes, act_slideNo, act_inputCancel;
	Action<string>		act_inputOk;
	int					inputMin, inputMax;
	List<Button>		i_selectPopupBtns	= new List<Button>();
	Coroutine			cor_toast;
	string				toastBlockedMsg;
	int					dialogId, progressId;
	bool				isDialogNext, isProgressCanceled;

	void Awake () {
		ins = this;
		if (aSource == null) {
			aSource = GetComponent<AudioSource>();
			if (aSource == null) { aSource = gameObject.AddComponent<AudioSource>(); }
		}

		btn_popupYes.onClick.AddListener(OnClick_popupYes);
		btn_popupNo.onClick.AddListener(OnClick_popupNo);
		btn_popupOk.onClick.AddListener(OnClick_popupOk);
		btn_popupSlideYes.onClick.AddListener(OnClick_popupSlideYes);
		btn_popupSlideNo.onClick.AddListener(OnClick_popupSlideNo);
		slider_popupSlide.onValueChanged.AddListener(OnSlideChanged);
		btn_inputOk.onClick.AddListener(OnClick_inputOk);
		btn_inputCancel.onClick.AddListener(OnClick_inputCancel);
		btn_selectPopupClose.onClick.AddListener(HideSelectPopup);
		btn_dialogNext.onClick.AddListener(OnClick_dialogNext);
		btn_progressCancel.onClick.AddListener(OnClick_progressCancel);

		go_toast.SetActive(false);
		go_popupYesNo.SetActive(false);
		go_popupOk.SetActive(false);
		go_popupSlide.SetActive(false);
		go_inputField.SetActive(false);
		go_selectPopup.SetActive(false);
		go_mainMsg.SetActive(false);
		go_subMsg.SetActive(false);
		go_dialog.SetActive(false);
		go_progress.SetActive(false);
		p_selectPopupBtn.gameObject.SetActive(false);
	}

	#region toast
	/// <summary>
	/// Shows the message for _duration seconds, replacing any toast on screen. With
	/// autoDisableButtonDuration the same message cannot be shown again until this one hides, so a
	/// button pressed repeatedly does not restart it.
	/// </summary>
	public void ShowToast (Type _type, string _msg, float _duration = 2, bool _isPlaySound = false, bool autoDisableButtonDuration = false) {
		if (toastBlockedMsg != null && toastBlockedMsg == _msg && go_toast.activeSelf) {
			return;
		}
		toastBlockedMsg = autoDisableButtonDuration ? _msg : null;

		txt_toast.text = _msg;
		txt_toast.color = _type == Type.Error ? col_error : col_notice;
		go_toast.SetActive(true);

		if (_isPlaySound) {
			AudioClip clip_ = _type == Type.Error ? ac_error : ac_notice;
			if (clip_ != null) { aSource.PlayOneShot(clip_); }
		}

		if (cor_toast != null) { StopCoroutine(cor_toast); }
		cor_toast = StartCoroutine(IEnum_hideToast(_duration));
	}

	IEnumerator IEnum_hideToast (float _duration) {
		yield return new WaitForSeconds(_duration);
		go_toast.SetActive(false);
		toastBlockedMsg = null;
		cor_toast = null;
	}
	#endregion

	#region yes no / ok
	public void ShowPopupYesNo (string _msg, Action _yes, Action _no = null) {
		txt_popupYesNo.text = _msg;
		act_yes = _yes;
		act_no = _no;
		go_popupYesNo.SetActive(true);
	}

	// The popup is closed before the callback runs, so a callback may open the same popup again.
	void OnClick_popupYes () {
		var act_ = act_yes;
		act_yes = null;
		act_no = null;
		go_popupYesNo.SetActive(false);
		if (act_ != null) { act_(); }
	}

	void OnClick_popupNo () {
		var act_ = act_no;
		act_yes = null;
		act_no = null;
		go_popupYesNo.SetActive(false);
		if (act_ != null) { act_(); }
	}

	public void Show_popupOk (string _msg, Action _ok) {
		txt_popupOk.text = _msg;
		act_ok = _ok;
		go_popupOk.SetActive(true);
	}

	void OnClick_popupOk () {
		var act_ = act_ok;
		act_ok = null;
		go_popupOk.SetActive(false);
		if (act_ != null) { act_(); }
	}
	#endregion

	#region slide
	/// <summary>
	/// Asks for a whole quantity from 1 to _max, starting at _max; sliderVal holds the chosen value
	/// when _yes runs.
	/// </summary>
	public void ShowPopupSlide (string _msg, int _max, Action _yes, Action _no) {
		txt_popupSlide.text = _msg;
		act_slideYes = _yes;
		act_slideNo = _no;
		slider_popupSlide.wholeNumbers = true;
		slider_popupSlide.minValue = Mathf.Min(1, _max);
		slider_popupSlide.maxValue = _max;
		slider_popupSlide.value = _max;
		sliderVal = _max;
		txt_popupSlideVal.text = _max.ToString();
		go_popupSlide.SetActive(true);
	}

	void OnSlideChanged (float _val) {
		sliderVal = _val;
		txt_popupSlideVal.text = ((int)_val).ToString();
	}

	void OnClick_popupSlideYes () {
		sliderVal = slider_popupSlide.value;
		var act_ = act_slideYes;
		act_slideYes = null;
		act_slideNo = null;
		go_popupSlide.SetActive(false);
		if (act_ != null) { act_(); }
	}

	void OnClick_popupSlideNo () {
		var act_ = act_slideNo;
		act_slideYes = null;
		act_slideNo = null;
		go_popupSlide.SetActive(false);
		if (act_ != null) { act_(); }
	}
	#endregion

	#region input field
	/// <summary>
	/// Ok hands the typed text to _ok only when its length is within _min.._max; otherwise a toast
	/// explains the limit and the field stays open.
	/// </summary>
	public void ShowInputField (string _msg, InputField.ContentType _contentType, int _min, int _max, Action<string> _ok, Action _cancel) {
		txt_inputField.text = _msg;
		inputMin = _min;
		inputMax = _max;
		act_inputOk = _ok;
		act_inputCancel = _cancel;
		if_input.contentType = _contentType;
		if_input.characterLimit = _max;
		if_input.text = string.Empty;
		go_inputField.SetActive(true);
	}

	void OnClick_inputOk () {
		string str_ = if_input.text == null ? string.Empty : if_input.text.Trim();
		if (str_.Length < inputMin || str_.Length > inputMax) {
			ShowToast(Type.Error, JLang.Get(
				"Enter " + inputMin + " to " + inputMax + " characters.",
				inputMin + "~" + inputMax + "자로 입력하세요."), 2f, true);
			return;
		}
		var act_ = act_inputOk;
		act_inputOk = null;
		act_inputCancel = null;
		go_inputField.SetActive(false);
		if (act_ != null) { act_(str_); }
	}

	void OnClick_inputCancel () {
		var act_ = act_inputCancel;
		act_inputOk = null;
		act_inputCancel = null;
		go_inputField.SetActive(false);
		if (act_ != null) { act_(); }
	}
	#endregion

	#region select popup
	/// <summary>
	/// One button per title (btn_option0, btn_option1...); a disabled entry is shown but cannot be
	/// pressed. Pressing an entry closes the popup, then runs its action. _isShowCloseBtn adds a
	/// close button that only closes it.
	/// </summary>
	public GameObject Show_selectPopup (string _title, List<string> _titles, List<bool> _isEnableds, List<UnityAction> _acts, float _width, bool _isShowCloseBtn) {
		txt_selectPopup.text = _title;
		JMethod.DestroyAndClear(i_selectPopupBtns);

		var rt_ = go_selectPopup.transform as RectTransform;
		if (rt_ != null) {
			rt_.sizeDelta = new Vector2(_width, rt_.sizeDelta.y);
		}

		for (int i = 0; i < _titles.Count; i++) {
			Button btn_ = Instantiate(p_selectPopupBtn);
			btn_.gameObject.name = "btn_option" + i;
			btn_.gameObject.SetActive(true);
			btn_.gameObject.AttachTo(root_selectPopupBtns, Vector2.zero);

			Text txt_ = btn_.GetComponentInChildren<Text>();
			if (txt_ == null) {
				txt_ = new GameObject("txt_option").AddComponent<Text>();
				txt_.transform.SetParent(btn_.transform, false);
			}
			txt_.text = _titles[i];

			btn_.interactable = i < _isEnableds.Count ? _isEnableds[i] : true;
			UnityAction act_ = i < _acts.Count ? _acts[i] : null;
			btn_.onClick.AddListener(() => {
				HideSelectPopup();
				if (act_ != null) { act_(); }
			});
			i_selectPopupBtns.Add(btn_);
		}

		btn_selectPopupClose.gameObject.SetActive(_isShowCloseBtn);
		go_selectPopup.SetActive(true);
		return go_selectPopup;
	}

	public void HideSelectPopup () {
		go_selectPopup.SetActive(false);
	}
	#endregion

	#region messages
	public void ShowMainMsg (string _msg) {
		txt_mainMsg.text = _msg;
		go_mainMsg.SetActive(true);
	}

	public void UpdateMainMsg (string _msg) {
		txt_mainMsg.text = _msg;
	}

	public void HideMainMsg () {
		go_mainMsg.SetActive(false);
	}

	public void ShowSubMsg (string _msg) {
		txt_subMsg.text = _msg;
		go_subMsg.SetActive(true);
	}

	public void UpdateSubMsg (string _msg) {
		txt_subMsg.text = _msg;
	}

	public void HideSubMsg () {
		go_subMsg.SetActive(false);
	}
	#endregion

	#region dialog
	/// <summary>
	/// Runs on the caller's coroutine. Shows one line at a time and waits for btn_dialogNext; after
	/// the last line it hides and runs _done. A newer dialog or Stop_dialog ends this one without
	/// running _done.
	/// </summary>
	public IEnumerator IEnum_showDialog (List<JLang.LongData> _dials, Action _done = null) {
		int id_ = ++dialogId;

		if (_dials != null) {
			for (int i = 0; i < _dials.Count; i++) {
				txt_dialog.text = JLang.ToStr(_dials[i]);
				go_dialog.SetActive(true);
				isDialogNext = false;
				while (!isDialogNext) {
					if (id_ != dialogId) { yield break; }
					yield return null;
				}
				if (id_ != dialogId) { yield break; }
			}
		}

		go_dialog.SetActive(false);
		if (_done != null) { _done(); }
	}

	void OnClick_dialogNext () {
		isDialogNext = true;
	}

	public void Stop_dialog () {
		dialogId++;
		go_dialog.SetActive(false);
	}
	#endregion

	#region progress
	/// <summary>
	/// Fills the bar from 0 to 1 over _seconds on the caller's coroutine, then hides and runs _done.
	/// With _isCancelable a cancel button ends it early without running _done. A newer progress
	/// replaces this one, which then ends without running _done.
	/// </summary>
	public IEnumerator IEnum_showProgress (string _msg, float _seconds, bool _isCancelable, Action _done) {
		int id_ = ++progressId;
		isProgressCanceled = false;

		txt_progress.text = _msg;
		img_progressBar.fillAmount = 0;
		btn_progressCancel.gameObject.SetActive(_isCancelable);
		go_progress.SetActive(true);

		float t = 0;
		while (t < _seconds) {
			if (id_ != progressId) { yield break; }
			if (isProgressCanceled) {
				go_progress.SetActive(false);
				yield break;
			}
			t += Time.deltaTime;
			img_progressBar.fillAmount = Mathf.Clamp01(t / _seconds);
			yield return null;
		}

		if (id_ != progressId) { yield break; }
		img_progressBar.fillAmount = 1;
		go_progress.SetActive(false);
		if (_done != null) { _done(); }
	}

	void OnClick_progressCancel () {
		isProgressCanceled = true;
	}
	#endregion
}
