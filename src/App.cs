/*
 * Acts as the app-wide object that sets up ads, leaderboard events and the mobile resolution when
 * it awakes, and then serves ad and leaderboard requests from other code. Each show request turns
 * on SceneControl's mini loading UI, and the matching provider callback (closed, failed, finished,
 * left) turns it off again. Rewarded video results are passed to AdRewardManager: a reward or a
 * load failure grants the reward, and a close with no reward cancels it. Unity Ads results go to
 * the callbacks stored by IEnum_showUnityAdWhenReady.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using SA.Common.Pattern;
using AndroidAdMob;
using UnityEngine.Advertisements;

public class App : MonoBehaviour
{
    /// <summary>
    /// Inspector-set pair of localized name and icon, used by the gold and exp fields.
    /// </summary>
    [Serializable]
    public class Specific
    {
        public JLang.Data name;
        public Sprite icon;
    }

    /// <summary>
    /// Set by the first App to awake; any later App destroys its own GameObject instead.
    /// </summary>
    public static App ins;
    public string gameName, marketUrl;
    public float version;
    [Sirenix.OdinInspector.FoldoutGroup("Photon")]
    public bool
        isUsePhotonServerAsTest;
    [Sirenix.OdinInspector.FoldoutGroup("Photon")]
    public string photonAppId_main;
    [Sirenix.OdinInspector.FoldoutGroup("Photon")]
    public string photonAppId_test;
    [SerializeField]
    private string LEADERBOARD_ID, LEADERBOARD_NAME;

    [Sirenix.OdinInspector.FoldoutGroup("Admob")]
    [SerializeField]
    private bool isAdmobTestMode = true;
    [Sirenix.OdinInspector.FoldoutGroup("Admob")]
    public bool isShowBannerOnInvenOpen;
    [Sirenix.OdinInspector.FoldoutGroup("Admob")]
    [SerializeField]
    private bool useAdmobBanner;
    [Sirenix.OdinInspector.FoldoutGroup("Admob")]
    [SerializeField]
    private bool useAdmobInterstitial;
    [Sirenix.OdinInspector.FoldoutGroup("Admob")]
    [SerializeField]
    private bool useAdmobVideo;
    [Sirenix.OdinInspector.FoldoutGroup("Admob")]
    [SerializeField]
    private string bannerId;
    [Sirenix.OdinInspector.FoldoutGroup("Admob")]
    [SerializeField]
    private string interstisialId;
    [Sirenix.OdinInspector.FoldoutGroup("Admob")]
    [SerializeField]
    private string videoId;
    [Sirenix.OdinInspector.FoldoutGroup("Admob")]
    [SerializeField]
    private GADBannerSize upperCenterBannerSize;

    [SerializeField]
    private bool useUnityAds;
    [SerializeField]
    private string testDeviceId, unityAdsGameId;
    /// <summary>
    /// Copied into leftCntForShowingUnityAd when Unity Ads is initialized.
    /// </summary>
    [SerializeField]
    private int targetLeftCntForShowingUnityAd = 2;

    public Specific gold, exp;

    public float resolutionRatio = 1.0f;

    /// <summary>
    /// Shared across instances. Each banner is created by the first toggle call that turns it on,
    /// and is only shown or hidden after that.
    /// </summary>
    public static GoogleMobileAdBanner googleBanner;
    public static GoogleMobileAdBanner googleBannerLarge;

    private bool isUnityAdsWatchingEnd;
    private int leftCntForShowingUnityAd;

    private System.Action actOnUnityAdFinished;
    private System.Action actOnUnityAdSkipped;
    private System.Action actOnUnityAdFailed;

    /// <summary>
    /// True from the start of IEnum_showUnityAdWhenReady until AdCallbackhandler runs.
    /// </summary>
    public bool isFocusOutByAd;

    protected void Awake()
    {
        // Duplicate guard: a second App skips all the setup below, so SDK init and event
        // subscriptions happen only once.
        if (ins)
            Destroy(this.gameObject);
        else
        {
            App.ins = this;

			// The fixed test IDs must be in place before any ID is passed to the SDK below, so
			// this replacement comes first.
			if (this.isAdmobTestMode)
			{
				this.bannerId = "YOUR_ADMOB_BANNER_UNIT_ID";
				this.interstisialId = "YOUR_ADMOB_INTERSTITIAL_UNIT_ID";
				this.videoId = "YOUR_ADMOB_REWARDED_VIDEO_UNIT_ID";
			}

            if (useAdmobBanner)
            {
                AndroidAdMob.Client.Init(this.bannerId);
            }
            if (useAdmobInterstitial)
            {
                AndroidAdMob.Client.SetInterstisialsUnitID(this.interstisialId);
                // An already initialized controller keeps running and only has its unit ID swapped
                // when it differs; otherwise it is initialized with this ID.
                if (AndroidAdMobController.Instance.IsInited)
                {
                    if (!AndroidAdMobController.Instance.InterstisialUnitId.Equals(this.interstisialId))
                    {
                        AndroidAdMobController.Instance.SetInterstisialsUnitID(this.interstisialId);
                    }
                }
                else
                {
                    AndroidAdMobController.Instance.Init(this.interstisialId);
                }
                AndroidAdMobController.Instance.OnInterstitialLoaded += OnInterstisialsLoaded;
                AndroidAdMobController.Instance.OnInterstitialOpened += OnInterstisialsOpen;
                AndroidAdMobController.Instance.OnInterstitialClosed += OnInterstitialClosed;
                AndroidAdMobController.Instance.OnInterstitialFailedLoading += OnInterstitialFailedLoading;
                AndroidAdMobController.Instance.OnInterstitialLeftApplication += OnInterstitialLeftApplication;
            }
            if (useAdmobVideo)
            {
                AndroidAdMobController.Instance.SetRewardedVideoAdUnitID(this.videoId);
                AndroidAdMobController.Instance.OnRewardedVideoLoaded += this.HandleOnRewardedVideoLoaded;
                AndroidAdMobController.Instance.OnRewardedVideoAdClosed += this.HandleOnRewardedVideoAdClosed;
                AndroidAdMobController.Instance.OnRewardedVideoAdFailedToLoad += this.HandleOnRewardedVideoAdFailedToLoad;
                AndroidAdMobController.Instance.OnRewarded += this.OnRewarded;
            }
            // Unity Ads starts only when a game ID is set, meaning neither null nor empty.
            if (this.unityAdsGameId != null && this.unityAdsGameId != string.Empty)
            {
                UnityEngine.Advertisements.Advertisement.Initialize(this.unityAdsGameId);
                this.leftCntForShowingUnityAd = this.targetLeftCntForShowingUnityAd;
            }
            // google play
            GooglePlayManager.ActionScoreSubmited += OnScoreSubmited;
            GooglePlayManager.ActionScoresListLoaded += OnScoreUpdated;
            GooglePlayManager.ActionLeaderboardsLoaded += OnLeaderboardLoaded;
            // The load result reaches OnLeaderboardLoaded, which hides the mini loading UI.
            SA.Common.Pattern.Singleton<GooglePlayManager>.Instance.LoadLeaderBoards();

            switch (Application.platform)
            {
                case RuntimePlatform.Android:
                case RuntimePlatform.IPhonePlayer:

                    // Mathf.Lerp clamps its t, so widths up to 1280 give 0.7 and widths from 1920
                    // up give 0.5. For example, a width of 1600 gives t = 0.5 and a ratio of 0.6.
                    resolutionRatio = Mathf.Lerp(0.7f, 0.5f, (Screen.currentResolution.width - 1280.0f) / 640.0f);
                    // Both axes are scaled by the same ratio, which keeps the aspect ratio;
                    // 1600x900 becomes 960x540.
                    Screen.SetResolution((int)(Screen.currentResolution.width * resolutionRatio), (int)(Screen.currentResolution.height * resolutionRatio), false);
                    Screen.sleepTimeout = SleepTimeout.NeverSleep;

                    break;
                default:

                    // Desktop and editor builds keep native resolution and are capped at 60 fps.
                    Application.targetFrameRate = 60;

                    break;
            }
        }
    }

    /// <summary>
    /// Does nothing unless useAdmobBanner is set. Turning on shows the existing banner or creates
    /// one at upper center with the inspector size; turning off hides it only if it exists, because
    /// the is-check fails on null.
    /// </summary>
    public void ToggleBannerUpperCenter(bool _isOn)
    {
        if (!this.useAdmobBanner)
            return;

        if (_isOn)
        {
            if (App.googleBanner is GoogleMobileAdBanner)
            {
                App.googleBanner.Show();
            }
            else
            {
                App.googleBanner = AndroidAdMob.Client.CreateAdBanner(TextAnchor.UpperCenter, this.upperCenterBannerSize);
            }
        }
        else
        {
            if (App.googleBanner is GoogleMobileAdBanner)
            {
                App.googleBanner.Hide();
            }
        }
    }
    /// <summary>
    /// Works the same as ToggleBannerUpperCenter, but for a medium-rectangle banner at middle
    /// center.
    /// </summary>
    public void ToggleBannerLarge(bool _isOn)
    {
        if (!this.useAdmobBanner)
            return;

        if (_isOn)
        {
            if (App.googleBannerLarge is GoogleMobileAdBanner)
            {
                App.googleBannerLarge.Show();
            }
            else
            {
                App.googleBannerLarge = AndroidAdMob.Client.CreateAdBanner(TextAnchor.MiddleCenter, GADBannerSize.MEDIUM_RECTANGLE);
            }
        }
        else
        {
            if (App.googleBannerLarge is GoogleMobileAdBanner)
            {
                App.googleBannerLarge.Hide();
            }
        }
    }
    /// <summary>
    /// A random value above 0.3 (about 70% of calls) sends the request to Unity Ads through the
    /// coroutine; the rest go to an AdMob interstitial. Both paths hide the loading UI from their
    /// result callbacks.
    /// </summary>
    public void ShowFullScreenAd()
    {
        SceneControl.ins.ToggleLodingUiMini(true, JLang.Get("Loading...", "로딩중..."));
        if (UnityEngine.Random.Range(0.0f, 1.0f) > 0.3f)
            this.StartCoroutine("IEnum_showUnityAdWhenReady");
        else
            ShowInterstisials();
    }
    public void ShowInterstisials()
    {
        AndroidAdMobController.Instance.StartInterstitialAd();
    }
    void OnInterstisialsLoaded()
    {
    }
    void OnInterstisialsOpen()
    {
    }
    /// <summary>
    /// Closed, failed loading and left application all end the interstitial flow by hiding the
    /// loading UI.
    /// </summary>
    void OnInterstitialClosed()
    {
        SceneControl.ins.ToggleLodingUiMini(false, string.Empty);
    }
    void OnInterstitialFailedLoading()
    {
        SceneControl.ins.ToggleLodingUiMini(false, string.Empty);
    }
    void OnInterstitialLeftApplication()
    {
        SceneControl.ins.ToggleLodingUiMini(false, string.Empty);
    }

    /// <summary>
    /// Reset by ShowVideo and set by OnRewarded. It is read when the video closes to decide whether
    /// the reward is cancelled.
    /// </summary>
    bool isWatchAdCompletely;

    /// <summary>
    /// Only requests a load. HandleOnRewardedVideoLoaded shows the video once the load callback
    /// arrives, and the loading UI is shown only on mobile.
    /// </summary>
    public void ShowVideo()
    {
        isWatchAdCompletely = false;
        AndroidAdMob.Client.LoadRewardedVideo();
        switch (Application.platform)
        {
            case RuntimePlatform.Android:
            case RuntimePlatform.IPhonePlayer:

                SceneControl.ins.ToggleLodingUiMini(true, JLang.Get("Loading", "로딩중"));

                break;
            default:

                print("모바일이 아니라 광고를 로딩한다는 로딩UI를 보여주지 않음");
                break;
        }
    }
    void HandleOnRewardedVideoLoaded()
    {
        AndroidAdMob.Client.ShowRewardedVideo();
    }
    /// <summary>
    /// Both arguments are ignored; any reward event counts as a completed watch.
    /// </summary>
    void OnRewarded(string _str, int _i)
    {
        isWatchAdCompletely = true;
        if (AdRewardManager.ins)
        {
            AdRewardManager.ins.GetReward();
        }
    }
    /// <summary>
    /// In the Windows editor a close always grants the reward. Elsewhere, a close with no earlier
    /// OnRewarded cancels it. The loading UI is hidden in every case.
    /// </summary>
    void HandleOnRewardedVideoAdClosed()
    {
        if (Application.platform == RuntimePlatform.WindowsEditor)
        {
            isWatchAdCompletely = true;
            if (AdRewardManager.ins)
            {
                AdRewardManager.ins.GetReward();
            }
        }
        else
        {
            if (!isWatchAdCompletely)
                if (AdRewardManager.ins)
                {
                    AdRewardManager.ins.CancleReward();
                }
        }
        SceneControl.ins.ToggleLodingUiMini(false, string.Empty);
    }
    /// <summary>
    /// A failed load still grants the reward and hides the loading UI.
    /// </summary>
    void HandleOnRewardedVideoAdFailedToLoad(int i)
    {
        isWatchAdCompletely = true;
        if (AdRewardManager.ins)
        {
            AdRewardManager.ins.GetReward();
        }
        SceneControl.ins.ToggleLodingUiMini(false, string.Empty);
    }

    /// <summary>
    /// Stores its three optional callbacks in fields for AdCallbackhandler, so a second call before
    /// the first result replaces them. The coroutine keeps running until the result arrives, so a
    /// caller can yield on it.
    /// </summary>
    public IEnumerator IEnum_showUnityAdWhenReady(System.Action _actOnFinished = null, System.Action _actOnSkipped = null, System.Action _actOnFailed = null)
    {
        this.isFocusOutByAd = true;
        if (GameManager.ins)
        {
            // Hands the master role to another player's non-scene controller before the ad pauses
            // this client; alone in the room it keeps the role.
            var masterCtrl = GameManager.ins.GetCtrls().Find(x => !x.pView.isSceneView && x.pView.owner != PhotonNetwork.player);
            if (masterCtrl) PhotonNetwork.SetMasterClient(masterCtrl.pView.owner);
        }

        this.actOnUnityAdFinished = _actOnFinished;
        this.actOnUnityAdSkipped = _actOnSkipped;
        this.actOnUnityAdFailed = _actOnFailed;
        // Cleared before Show because AdCallbackhandler sets it, and that ends the wait loop
        // below.
        this.isUnityAdsWatchingEnd = false;
        ShowOptions options = new ShowOptions();
        options.resultCallback = AdCallbackhandler;
        // Waits up to 5 s until a rewardedVideo ad is ready; without one Show reports the result (Failed).
        for (float waited = 0f; !Advertisement.IsReady("rewardedVideo") && waited < 5f; waited += Time.unscaledDeltaTime)
        {
            yield return null;
        }
        Advertisement.Show("rewardedVideo", options);
        while (!this.isUnityAdsWatchingEnd)
        {
            yield return null;
        }
    }
    /// <summary>
    /// Runs the callback that matches the result, if one is set. It then hides the loading UI,
    /// clears isFocusOutByAd and releases the waiting coroutine.
    /// </summary>
    private void AdCallbackhandler(UnityEngine.Advertisements.ShowResult result)
    {
        switch (result)
        {
            case UnityEngine.Advertisements.ShowResult.Finished:
                if (this.actOnUnityAdFinished != null)
                    actOnUnityAdFinished();
                break;
            case UnityEngine.Advertisements.ShowResult.Skipped:
                if (this.actOnUnityAdSkipped != null)
                    actOnUnityAdSkipped();
                break;
            case UnityEngine.Advertisements.ShowResult.Failed:
                if (this.actOnUnityAdFailed != null)
                    this.actOnUnityAdFailed();
                break;
        }
        SceneControl.ins.ToggleLodingUiMini(false, string.Empty);
        this.isUnityAdsWatchingEnd = true;
        this.isFocusOutByAd = false;
    }
    /// <summary>
    /// Unsubscribes itself on its first call. On success it reads the current player's all-time
    /// global score for LEADERBOARD_ID; a missing board only logs and returns.
    /// </summary>
    void OnLeaderBoardsLoaded(GooglePlayResult result)
    {
        Debug.Log("UnityJ : OnLeaderBoardsLoaded");
        GooglePlayManager.ActionLeaderboardsLoaded -= OnLeaderBoardsLoaded;
        if (result.IsSucceeded)
        {
            if (Singleton<GooglePlayManager>.Instance.GetLeaderBoard(LEADERBOARD_ID) == null)
            {
                Debug.Log("UnityJ : OnLeaderBoardsLoaded id null");
                return;
            }
            var lead = Singleton<GooglePlayManager>.Instance.GetLeaderBoard(LEADERBOARD_ID);
            var score_ = lead.GetCurrentPlayerScore(
                GPBoardTimeSpan.ALL_TIME,
                GPCollectionType.GLOBAL
            ).LongScore;
            Debug.Log("UnityJ : OnLeaderBoardsLoaded ... score");
        }
        else
        {
            Debug.Log("UnityJ : OnLeaderBoardsLoaded error" + result.Message);
        }

    }
    /// <summary>
    /// Submits User.ins.csd.kills to the fixed ID "rank_killCount", not LEADERBOARD_ID.
    /// OnScoreSubmited opens the board after a successful submit. Without a connection only an
    /// error toast appears and no loading UI is shown.
    /// </summary>
    public void ShowLeaderBoards()
    {
        if (SA.Common.Pattern.Singleton<GooglePlayConnection>.Instance.IsConnected)
        {
            SceneControl.ins.ToggleLodingUiMini(true, JLang.Get("Loading...", "로딩중..."));
            Debug.Log("UnityJ : ShowLeaderBoards - score - " + User.ins.csd.kills);
            SA.Common.Pattern.Singleton<GooglePlayManager>.Instance.SubmitScore("rank_killCount", User.ins.csd.kills);
        }
        else
        {
            Jui.ins.ShowToast(Jui.Type.Error, JLang.Get("Google play service not connected.", "구글 플레이 서비스가 연결되어 있지 않습니다."));
        }
    }
    void OnScoreSubmited(GP_LeaderboardResult result)
    {
        // Either way the loading UI that ShowLeaderBoards turned on is hidden.
        SceneControl.ins.ToggleLodingUiMini(false, string.Empty);
        if (result.IsSucceeded)
        {
            Debug.Log("UnityJ : OnScoreSubmited - t");
            // Opened only on success; a failed submit just logs.
            SA.Common.Pattern.Singleton<GooglePlayManager>.Instance.ShowLeaderBoard("rank_killCount");
        }
        else
        {
            Debug.Log("UnityJ : OnScoreSubmited - f - " + result.Message);
        }
    }
    void OnScoreUpdated(GooglePlayResult res)
    {

    }
    void OnLeaderboardLoaded(GooglePlayResult _result)
    {
        SceneControl.ins.ToggleLodingUiMini(false, string.Empty);
    }
}
