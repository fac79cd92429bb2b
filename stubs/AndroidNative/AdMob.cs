// Stand-in for Stan's Assets Android Native AdMob: banners remember shown/hidden; interstitial and rewarded
// loads fail with no fill (answered on the next frame). Test hook: a test sets
// `AndroidAdMobController.StandInNextAd = AndroidAdMobController.StandInAd.Rewarded` (or Closed) before its own
// call; the next interstitial/rewarded load then fills, and the show ends rewarded (OnRewarded, then closed) or
// closed without reward. The hook clears when a load uses it.
using System;
using SA.Common.Pattern;
using UnityEngine;

public enum GADBannerSize { Banner, SMART_BANNER, MEDIUM_RECTANGLE }

public class GoogleMobileAdBanner
{
    public TextAnchor anchor;
    public GADBannerSize size;
    public bool IsOnScreen;
    public GoogleMobileAdBanner(TextAnchor anchor, GADBannerSize size) { this.anchor = anchor; this.size = size; IsOnScreen = true; }
    public void Show() { IsOnScreen = true; }
    public void Hide() { IsOnScreen = false; }
}

public class AndroidAdMobController : Singleton<AndroidAdMobController>
{
    public enum StandInAd { NoFill, Rewarded, Closed }
    public static StandInAd StandInNextAd = StandInAd.NoFill;
    const int ERROR_CODE_INVALID_REQUEST = 1, ERROR_CODE_NO_FILL = 3;

    public Action OnInterstitialLoaded, OnInterstitialOpened, OnInterstitialClosed, OnInterstitialFailedLoading, OnInterstitialLeftApplication;
    public Action OnRewardedVideoLoaded, OnRewardedVideoAdClosed;
    public Action<int> OnRewardedVideoAdFailedToLoad;
    public Action<string, int> OnRewarded;

    public bool IsInited { get; private set; }
    public string InterstisialUnitId { get; private set; } = string.Empty;
    string rewardedVideoUnitId;
    StandInAd loadedVideo = StandInAd.NoFill;

    public void Init(string adUnitId)
    {
        if (InterstisialUnitId.Length == 0) InterstisialUnitId = adUnitId;
        IsInited = true;
    }

    public void SetInterstisialsUnitID(string adUnitId) { InterstisialUnitId = adUnitId; }
    public void SetRewardedVideoAdUnitID(string adUnitId) { rewardedVideoUnitId = adUnitId; }

    public GoogleMobileAdBanner CreateAdBanner(TextAnchor anchor, GADBannerSize size) { return new GoogleMobileAdBanner(anchor, size); }

    static StandInAd TakeAd() { var a = StandInNextAd; StandInNextAd = StandInAd.NoFill; return a; }

    public void StartInterstitialAd()
    {
        var ad = TakeAd();
        // Loaded, opened and closed all fire together on the next frame, whereas a real
        // interstitial stays on screen until the user closes it; a Rewarded or Closed hook both
        // count only as a fill here.
        AndroidNativeStandInLoop.Later(() =>
        {
            if (ad == StandInAd.NoFill || InterstisialUnitId.Length == 0) { OnInterstitialFailedLoading?.Invoke(); return; }
            OnInterstitialLoaded?.Invoke();
            OnInterstitialOpened?.Invoke();
            OnInterstitialClosed?.Invoke();
        });
    }

    public void LoadRewardedVideo()
    {
        var ad = TakeAd();
        AndroidNativeStandInLoop.Later(() =>
        {
            if (string.IsNullOrEmpty(rewardedVideoUnitId)) { OnRewardedVideoAdFailedToLoad?.Invoke(ERROR_CODE_INVALID_REQUEST); return; }
            loadedVideo = ad;
            if (ad == StandInAd.NoFill) OnRewardedVideoAdFailedToLoad?.Invoke(ERROR_CODE_NO_FILL);
            else OnRewardedVideoLoaded?.Invoke();
        });
    }

    // Plays the loaded video; without one nothing shows.
    public void ShowRewardedVideo()
    {
        var ad = loadedVideo;
        loadedVideo = StandInAd.NoFill;
        if (ad == StandInAd.NoFill) return;
        AndroidNativeStandInLoop.Later(() =>
        {
            // The reward type and amount are fixed here, while AdMob reports those set up for the
            // ad unit.
            if (ad == StandInAd.Rewarded) OnRewarded?.Invoke("reward", 1);
            OnRewardedVideoAdClosed?.Invoke();
        });
    }
}

namespace AndroidAdMob
{
    public static class Client
    {
        public static void Init(string adUnitId) { AndroidAdMobController.Instance.Init(adUnitId); }
        public static void SetInterstisialsUnitID(string adUnitId) { AndroidAdMobController.Instance.SetInterstisialsUnitID(adUnitId); }
        public static GoogleMobileAdBanner CreateAdBanner(TextAnchor anchor, GADBannerSize size) { return AndroidAdMobController.Instance.CreateAdBanner(anchor, size); }
        public static void LoadRewardedVideo() { AndroidAdMobController.Instance.LoadRewardedVideo(); }
        public static void ShowRewardedVideo() { AndroidAdMobController.Instance.ShowRewardedVideo(); }
    }
}
