// Stand-in for Stan's Assets ads (GoogleMobileAd, GoogleMobileAdBanner, GADBannerSize,
// UM_AdManager). Not an ad network: what it can show comes from GoogleMobileAd.Network, which has
// nothing (no video is ever ready, banners and interstitials never load; a video or interstitial
// load reports its failure); only a test installs another. Creating, showing and hiding ads write a line.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum GADBannerSize { BANNER, SMART_BANNER, MEDIUM_RECTANGLE, FULL_BANNER, LEADERBOARD }

/// <summary>What the ad network has to show, by format: "rewarded", "interstitial", "banner".</summary>
public interface IAdNetwork
{
    bool HasFill(string format);
}

/// <summary>The stand-in's own network: no ad is ever filled.</summary>
public sealed class NoFillNetwork : IAdNetwork
{
    public bool HasFill(string format) { return false; }
}

public class GoogleMobileAdBanner
{
    public int id;
    public bool ShowOnLoad = true;
    public bool IsLoaded { get; private set; }
    public event Action<GoogleMobileAdBanner> OnLoadedAction = delegate { };

    internal void Loaded()
    {
        IsLoaded = true;
        OnLoadedAction(this);
        if (ShowOnLoad) Show();
    }
    public void Show() { Engine.Output.WriteLine("[ads] banner " + id + " shown"); }
    public void Hide() { Engine.Output.WriteLine("[ads] banner " + id + " hidden"); }
}

public static class GoogleMobileAd
{
    public static IAdNetwork Network = new NoFillNetwork();
    static readonly Dictionary<int, GoogleMobileAdBanner> banners = new Dictionary<int, GoogleMobileAdBanner>();
    static bool videoReady;

    public static event Action OnRewardedVideoLoaded = delegate { };
    public static event Action OnRewardedVideoAdLeftApplication = delegate { };
    public static event Action<int> OnRewardedVideoAdFailedToLoad = delegate { };
    public static event Action OnRewardedVideoAdOpened = delegate { };
    public static event Action OnRewardedVideoStarted = delegate { };
    public static event Action OnRewardedVideoAdClosed = delegate { };
    public static event Action<string, int> OnRewarded = delegate { };
    static GoogleMobileAd()
    {
        Engine.Resetting += () =>
        {
            OnRewardedVideoLoaded = OnRewardedVideoAdLeftApplication = OnRewardedVideoAdOpened = OnRewardedVideoStarted = OnRewardedVideoAdClosed = delegate { };
            OnRewardedVideoAdFailedToLoad = delegate { };
            OnRewarded = delegate { };
            banners.Clear(); videoReady = false; IsInited = false;
        };
    }

    public static bool IsInited { get; private set; }
    public static void Init() { IsInited = true; }
    public static bool IsRewardedVideoReady { get { return videoReady; } }

    public static void LoadRewardedVideo()
    {
        // no fill is reported as a failed load (error 3, no fill) on a later frame
        if (!Network.HasFill("rewarded")) { Engine.Post(() => OnRewardedVideoAdFailedToLoad(3)); return; }
        Engine.Post(() => { videoReady = true; OnRewardedVideoLoaded(); });
    }

    /// <summary>A loaded video plays to its end and rewards; without one the show fails to load.</summary>
    public static void ShowRewardedVideo()
    {
        Engine.Output.WriteLine("[ads] rewarded video " + (videoReady ? "shown" : "not ready"));
        if (!videoReady) { Engine.Post(() => OnRewardedVideoAdFailedToLoad(3)); return; }
        videoReady = false;
        Engine.Post(() =>
        {
            OnRewardedVideoAdOpened();
            OnRewardedVideoStarted();
            OnRewarded("reward", 1);
            OnRewardedVideoAdClosed();
        });
    }

    internal static GoogleMobileAdBanner CreateBanner()
    {
        GoogleMobileAdBanner banner = new GoogleMobileAdBanner { id = banners.Count + 1 };
        banners[banner.id] = banner;
        if (Network.HasFill("banner")) Engine.Post(() => banner.Loaded());
        return banner;
    }
    public static GoogleMobileAdBanner GetBanner(int id)
    {
        GoogleMobileAdBanner b;
        return banners.TryGetValue(id, out b) ? b : null;
    }
}

public static class UM_AdManager
{
    public static event Action OnInterstitialLoaded = delegate { };
    public static event Action OnInterstitialLoadFail = delegate { };
    public static event Action OnInterstitialClosed = delegate { };
    static UM_AdManager() { Engine.Resetting += () => OnInterstitialLoaded = OnInterstitialLoadFail = OnInterstitialClosed = delegate { }; }

    public static void Init() { GoogleMobileAd.Init(); }

    public static int CreateAdBanner(TextAnchor anchor, GADBannerSize size)
    {
        GoogleMobileAdBanner banner = GoogleMobileAd.CreateBanner();
        Engine.Output.WriteLine("[ads] banner " + banner.id + " created " + size + " " + anchor);
        return banner.id;
    }
    public static void ShowBanner(int id) { GoogleMobileAd.GetBanner(id)?.Show(); }
    public static void HideBanner(int id) { GoogleMobileAd.GetBanner(id)?.Hide(); }
    public static void DestroyBanner(int id) { Engine.Output.WriteLine("[ads] banner " + id + " destroyed"); }

    public static void LoadInterstitialAd()
    {
        if (GoogleMobileAd.Network.HasFill("interstitial")) Engine.Post(() => OnInterstitialLoaded());
        else Engine.Post(() => OnInterstitialLoadFail());
    }
    public static void ShowInterstitialAd()
    {
        Engine.Output.WriteLine("[ads] interstitial shown");
        Engine.Post(() => OnInterstitialClosed());
    }
}
