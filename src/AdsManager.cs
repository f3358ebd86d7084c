/*
 * Puts Unity Ads video, Google Mobile Ads banners and an IronSourceAd instance behind one object.
 * Initialize has to run first; it starts Unity Ads and IronSource, and repeat calls are ignored.
 * Rewarded videos go to IronSource when it has one ready and fall back to the Unity Ads
 * "rewardedVideo" placement otherwise. The caller's callback is kept in the shared _onCompleted
 * field until a result handler invokes it, and _adVisible stays true while an ad is up. The banner
 * is built lazily on the first ShowBanner, and the requested visibility is stored so
 * HandleBannerLoaded can apply it once loading ends.
 */
using System;
using UnityEngine;

using UnityEngine.Advertisements;
using GoogleMobileAds.Api;

public class AdsManager
{
    BannerView _banner;
    bool _showBanner;
    bool _bannerReady;
    /// <summary>
    /// Shared by ShowRewardedVideo and ShowVideo, so starting a new ad replaces any callback that
    /// is still pending.
    /// </summary>
    SSTools.Callback _onCompleted;
    string _userid;
    bool _adVisible;
    private bool _init;

    IronSourceAd _ironSource = new IronSourceAd();

    public AdsManager() { }

    public void SetUser(string id)
    {
        _userid = id;
    }

    public void Initialize()
    {
        if (_init) return;
        _init = true;
        InitializeVideo("YOUR_UNITY_ADS_GAME_ID", Globals.Beta);
        Debug.Log("UnityAds: " + Advertisement.version + ", supported=" + Advertisement.isSupported + ", test mode=" + Advertisement.debugMode);

        _ironSource.Initialize(_ironSource.GetDefaultUserId(), null);
    }

    private void InitializeVideo(string gameid, bool dev)
    {
        if (!Advertisement.isInitialized) Advertisement.Initialize(gameid, dev);
    }

    private void InitializeBanner(string gameid, bool dev)
    {
        _banner = new BannerView(gameid, AdSize.Banner, AdPosition.Top);
        _banner.OnAdLoaded += HandleBannerLoaded;
        _banner.OnAdClosed += HandleBannerClosed;
        // Load
        _banner.LoadAd(createAdRequest());
    }

    /// <summary>
    /// IronSource is asked first, and only once it reports initialized; otherwise the answer comes
    /// from the Unity Ads rewarded placement.
    /// </summary>
    public bool IsRewardedVideoReady()
    {
        // IronSource
        if (_ironSource.IsInitialized() && _ironSource.IsVideoReady()) return true;

        // UnityAds
        return Advertisement.IsReady("rewardedVideo");
    }

    public bool IsVideoReady()
    {
        return Advertisement.IsReady("video");
    }

    public bool IsAdVisible()
    {
        return _adVisible;
    }

    /// <summary>
    /// The first call only creates the banner and starts loading it. Until the load finishes, later
    /// calls just record the wanted visibility in _showBanner.
    /// </summary>
    public void ShowBanner(bool show)
    {
        _showBanner = show;
        if (_banner == null) InitializeBanner("YOUR_ADMOB_BANNER_UNIT_ID", Globals.Beta);
        else if (_bannerReady)
        {
            if (show) _banner.Show();
            else _banner.Hide();
        }
    }

    /// <summary>
    /// Hides the banner only if it has loaded, then drops it so the next ShowBanner builds and
    /// loads a fresh one.
    /// </summary>
    public void UnloadBanner()
    {
        if (_bannerReady) _banner.Hide();
        _banner.Destroy();
        _banner = null;
    }

    public void ShowRewardedVideo(SSTools.Callback onCompleted)
    {
        // already showing
        if (_ironSource.IsVideoOpen()) return;

        if (_ironSource.IsVideoReady()) // check IronSource availability
        {
            _adVisible = true;
            _onCompleted = onCompleted;

            // The first callback ignores its argument and runs the caller's callback. The second
            // only clears visibility, without rewarding.
            _ironSource.ShowVideo(new SSTools.CallbackArg((arg) => {
                _adVisible = false;
                if(_onCompleted != null) _onCompleted();
            }),
            new SSTools.Callback(() => {
                _adVisible = false;
            }));
        }
        else if (Advertisement.isShowing) return;
        else
        {
            _onCompleted = onCompleted;
            var options = new ShowOptions();
            // VideoCallback runs the caller's callback only for a Finished result.
            options.resultCallback = VideoCallback;
            Advertisement.Show("rewardedVideo", options);
            _adVisible = true;
        }
    }

    /// <summary>
    /// Unlike the rewarded path, ReadyCallback runs the callback whatever the result, including
    /// skipped or failed shows.
    /// </summary>
    public void ShowVideo(SSTools.Callback done = null)
    {
        if (Advertisement.isShowing) return;
        _onCompleted = done;
        ShowOptions options = new ShowOptions();
        options.resultCallback = ReadyCallback;
        Advertisement.Show("video", options);
        _adVisible = true;
    }

    /// <summary>
    /// Pause state is forwarded to IronSource only after it has initialized.
    /// </summary>
    public void OnPause(bool pauseStatus)
    {
        if (_ironSource.IsInitialized())
        {
            _ironSource.OnPause(pauseStatus);
        }
    }

    private void VideoCallback(ShowResult res)
    {
        _adVisible = false;
        if (res == ShowResult.Finished)
        {
            if (_onCompleted != null) _onCompleted();
        }
    }

    private void ReadyCallback(ShowResult res)
    {
        _adVisible = false;
        if (_onCompleted != null) _onCompleted();
    }

    /// <summary>
    /// Marks the banner ready and applies the last visibility that ShowBanner requested before
    /// loading finished.
    /// </summary>
    public void HandleBannerLoaded(object sender, EventArgs args)
    {
        _bannerReady = true;
        if (_showBanner) _banner.Show();
        else _banner.Hide();
    }

    public void HandleBannerClosed(object sender, EventArgs args)
    {
    }

    private static AdRequest createAdRequest()
    {
        return new AdRequest.Builder().AddKeyword("game").AddKeyword("racing").AddKeyword("simulation").
                SetGender(Gender.Male).TagForChildDirectedTreatment(false).AddExtra("color_bg", "000000").Build();
    }
}
