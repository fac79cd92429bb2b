/*
 * Holds the shared loading UI, the stage list and the audio sources behind a static instance.
 * ChangeScene shows the small loading panel, and a coroutine then loads the scene asynchronously,
 * drives the progress bar and finally sets isSceneLoadComplete. The fade screen and the small
 * panel share one canvas, and each turns that canvas off only once nothing else under it is still
 * active.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;

public class SceneControl : MonoBehaviour
{
	#region isContainResultWeightTest
	public static SceneControl	ins;

	[System.Serializable]
	public class R
	{
		public Canvas		cv;
		public CanvasGroup	cg_loadingMini;
		public CanvasGroup	cg_stroy;
		public CanvasGroup	cg_fadeScreen;

		public Image	img_progressBar;
		public Text		txt_sceneTitle;
		public Text		txt_sceneDescription;
		public Text		txt_gameTip;
		public Text		txt_stroy;
		public Text		txt_progress;
		public UiChatText	progressTxt;
		public Text		txt_loadingMiniMsg;

		public List<AudioSource>	aSources_bgm;
		public List<AudioSource>	aSources_ambient;
	}
	public R			r;

	public StageInfo	stage;
	public	List<StageInfo>		stageInfos;
	[System.Serializable]
	public class StageInfo
	{
		public bool	isUseInThisGame;
		public Stage.Mode		mode;
		public string			name;
		public string			sceneName;
	}

	[SerializeField]	string				lobbyStagePath;
	[SerializeField]	List<JLang.LongData>		tips;

	[HideInInspector]	public string		photonRoomName;

	[HideInInspector]	public AudioSource[]	aSources;

	[HideInInspector]	public bool			isSceneLoadComplete;

	bool								isFadeScreenOn;

	void	Awake(){
		// Only the first instance initialises and becomes ins; a later one leaves the existing
		// reference untouched.
		if(ins == null){
			aSources	= GetComponents<AudioSource>();
			r.cg_fadeScreen.gameObject.SetActive(false);
			ToggleLodingUiMini(false, string.Empty);

			ins	= this;
		}
	}

	public void	ChangeScene(string _sceneName, bool _isControlBanner, bool _useBanner,TextAnchor _bannerAnchor, GADBannerSize _bannerSize, float _delay = 0.0f){
		StartCoroutine(IEnum_changeScene(_sceneName, _isControlBanner, _useBanner, _bannerAnchor, _bannerSize, _delay));
	}
	IEnumerator	IEnum_changeScene(string _sceneName, bool _isControlBanner, bool _useBanner,TextAnchor _bannerAnchor, GADBannerSize _bannerSize, float _delay){
        ToggleLodingUiMini(true, JLang.Get("Loading a stage...", "스테이지 로딩중..."));
        // The flag drops to false before the delay, so code polling it waits through the whole
        // load plus the 0.5 second pause.
        isSceneLoadComplete = false;
		yield return new WaitForSeconds(_delay);

		AsyncOperation operation	= SceneManager.LoadSceneAsync(_sceneName);

		bool	isCamDeativated	= false;
        while(true){
			AudioListener[] aListeners = FindObjectsOfType<AudioListener>();
			if(isCamDeativated == false && aListeners.Length > 1){
				isCamDeativated	= true;
			}

            // The bar starts at 0.15, the same value the fade screen sets, and maps progress onto
            // 0.15..1; for example, progress 0.5 gives 0.575.
            r.img_progressBar.fillAmount	= Mathf.Lerp(0.15f, 1, operation.progress);

            if (operation.isDone){
                break;
            }

			yield return null;
		}
		yield return new WaitForSeconds (0.5f);

		if(_isControlBanner){
			App.ins.ToggleBannerUpperCenter(_useBanner);
		}

		SceneControl.ins.isSceneLoadComplete	= true;
    }

	public void	ToggleFadeScreen(bool _isOn){
        if (_isOn){
            // isFadeScreenOn makes both directions idempotent, so repeated calls don't restart
            // tweens or pick a new tip.
            if (isFadeScreenOn){
                return;
            }
			isFadeScreenOn = true;

            r.img_progressBar.fillAmount = 0.15f;
            r.txt_progress.text = JLang.Get("Loading", "로딩중");

            App.ins.ToggleBannerUpperCenter(false);
			App.ins.ToggleBannerLarge(true);
			// The tips list must not be empty: Random.Range(0, 0) returns 0, and indexing an empty
			// list throws.
			r.txt_gameTip.text = JLang.ToStr(tips[Random.Range(0, tips.Count)]);

			r.cg_fadeScreen.gameObject.SetActive(true);
			r.cv.gameObject.SetActive(true);

            LeanTween.value(gameObject, t =>{
				r.cg_fadeScreen.alpha	= t;
			}, 0, 1, 1.0f);
        }
        else
		{
            if (!isFadeScreenOn){
                return;
            }
			isFadeScreenOn = false;

			App.ins.ToggleBannerLarge(false);

			LeanTween.value(gameObject, t =>
			{
				r.cg_fadeScreen.alpha = t;
			},1,0, 1.0f);
			// Deactivation waits for the one-second fade-out to end. GetComponentsInChildren skips
			// inactive objects and includes the canvas itself, so a count of 1 means no other
			// active child remains.
			LeanTween.delayedCall(1.0f, ()=> {
				r.cg_fadeScreen.gameObject.SetActive(false);
				var	childs	= r.cv.transform.GetComponentsInChildren<Transform>();
				if(childs.Length <= 1){
					r.cv.gameObject.SetActive(false);
				}
			});
        }
	}

	public void	ToggleLodingUiMini(bool _isOn, string _msg){
		if(_isOn)
		{
			r.txt_loadingMiniMsg.text	= _msg;
			// The message goes to both the small panel and the fade screen's progress text.
			r.txt_progress.text			= _msg;
			r.cv.gameObject.SetActive(true);
			r.cg_loadingMini.gameObject.SetActive(true);
		}else{
			r.cg_loadingMini.gameObject.SetActive(false);

			var	childs	= r.cv.transform.GetComponentsInChildren<Transform>();

			if(childs.Length <= 1){
				r.cv.gameObject.SetActive(false);
			}
		}
	}
}
#endregion
