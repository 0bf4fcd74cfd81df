/*
 * Keeps a fixed rotation of four reward-video providers and reports their readiness, start, result
 * and close to registered delegate lists. AttachRewardVideo registers callbacks and, when no
 * change-state listener existed yet, starts a polling coroutine. Every 3 seconds that coroutine
 * checks the active provider, reports readiness changes and moves to the next provider after 10
 * seconds without an ad. DetachRewardVideo stops polling once no change-state listener remains.
 * ShowAds plays the active provider, whose close and result callbacks come back through
 * OnCallCloseRewardVideo and OnCallShowRewardAds. The polling and preload coroutines share
 * activeRewardAds and timeWaitRewardAds, so either one can advance the rotation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UniRx;
using UnityEngine.Advertisements;

public class AdsManager : Singleton<AdsManager>
{

    public delegate void OnChangeStateRewardVideo(bool isReady);
    public delegate void OnStartRewardVideo();
    public delegate void OnCloseRewardVideo(bool dismiss);
    public delegate void OnResultRewardVideo(bool finished);

    /// <summary>
    /// Only listOnChangeStateRewardVideo decides whether polling runs: polling starts when this
    /// list is empty at attach time and stops when it becomes empty again.
    /// </summary>
    public List<OnChangeStateRewardVideo> listOnChangeStateRewardVideo = new List<OnChangeStateRewardVideo>();
    public List<OnStartRewardVideo> listOnStartRewardVideo = new List<OnStartRewardVideo>();
    public List<OnCloseRewardVideo> listOnCloseRewardVideo = new List<OnCloseRewardVideo>();
    public List<OnResultRewardVideo> listOnResultRewardVideo = new List<OnResultRewardVideo>();

    /// <summary>
    /// Set by DetachRewardVideo so that the polling and preload loops both exit at their next
    /// check; AttachRewardVideo clears it before it restarts polling.
    /// </summary>
    private bool stopAds;

    /// <summary>
    /// Index of the provider that is polled and shown; it stays -1 until SetupRewardVideo sets it
    /// to 0, and IsRewardVideoReady treats -1 as not ready.
    /// </summary>
    private int activeRewardAds = -1;
    private List<RewardAdsBase> listRewardAdsBase = new List<RewardAdsBase>();
    /// <summary>
    /// Builds the provider list on first access, so callers never receive it before setup.
    /// </summary>
    public List<RewardAdsBase> ListRewardAdsBase
    {
        get
        {
            if (!setupRewardAds)
            {
                SetupRewardVideo();
            }
            return listRewardAdsBase;
        }
    }

    /// <summary>
    /// Only builds the list; polling is started by AttachRewardVideo, not here.
    /// </summary>
    private void Start()
    {
        if (!setupRewardAds)
        {
            SetupRewardVideo();   
        }
    }

    private void Update()
    {
        
    }

    /// <summary>
    /// Converts a banner size in points into NGUI design units: points times round(dpi/160) gives
    /// pixels, and pixels times UIRoot.manualHeight/Screen.height gives design units. A UIRoot must
    /// exist in the scene. Example: 320x50 at 480 dpi on a 1920-pixel-high screen with manualHeight
    /// 1280 gives 3 * 0.667, so about 640x100 before truncation to int.
    /// </summary>
    public Vector3 GetBannerDesignSize(int bannerWidth = 320, int bannerHeight= 50)
    {
        UIRoot root = GameObject.FindObjectOfType<UIRoot>();

        int width = bannerWidth;
        int height = bannerHeight;

        float dpi = Screen.dpi;
        float mManualDensity = (root.manualHeight * 1f / Screen.height);
        // Rounds to the nearest density bucket: 320 dpi gives 2, 480 dpi gives 3.
        float density = Mathf.Round(dpi / 160f);
        float designHeight = height * density * mManualDensity;
        float designWidth = width * density * mManualDensity;
        height = (int)designHeight;
        width = (int)designWidth;
        return new Vector2(width, height);
    }

    /// <summary>
    /// Rebuilds the rotation in the fixed order Admob, Unity, Tapjoy, Chartboost with new provider
    /// instances and puts the index back to 0.
    /// </summary>
    public void SetupRewardVideo()
    {
        listRewardAdsBase.Clear();
        listRewardAdsBase.Add(new RewardAdsAdmob());
        listRewardAdsBase.Add(new RewardAdsUnity());
        listRewardAdsBase.Add(new RewardAdsTapjoy());
        listRewardAdsBase.Add(new RewardAdsChartboost());

        activeRewardAds = 0;
        setupRewardAds = true;
    }

    /// <summary>
    /// Starts a preload pass without keeping its subscription, so only stopAds can end it early.
    /// </summary>
    public void PreloadRewardVideo()
    {
        if (!setupRewardAds)
        {
            SetupRewardVideo();   
        }

        Observable.FromCoroutine(() => PreloadRewardVideoAds()).Subscribe();
    }

    /// <summary>
    /// A delegate registered again has its earlier entry removed first, so it runs at most once per
    /// event; null arguments are skipped.
    /// </summary>
    public void AttachRewardVideo(OnChangeStateRewardVideo onChangeStateRewardVideo,
        OnStartRewardVideo onStartRewardVideo,
        OnCloseRewardVideo onCloseRewardVideo,
        OnResultRewardVideo onResultRewardVideo)
    {
        if (!setupRewardAds)
        {
            SetupRewardVideo();
        }
        
        // Taken before anything is added: true only when no change-state listener existed, which
        // is the case where polling must start.
        var existCall = (0 >= listOnChangeStateRewardVideo.Count) ? true : false;

        if (onChangeStateRewardVideo != null)
        {
            listOnChangeStateRewardVideo.RemoveAll(obj => obj == onChangeStateRewardVideo);
            listOnChangeStateRewardVideo.Add(onChangeStateRewardVideo);
        }

        if (onStartRewardVideo != null)
        {
            listOnStartRewardVideo.RemoveAll(obj => obj == onStartRewardVideo);
            listOnStartRewardVideo.Add(onStartRewardVideo);
        }

        if (onCloseRewardVideo != null)
        {
            listOnCloseRewardVideo.RemoveAll(obj => obj == onCloseRewardVideo);
            listOnCloseRewardVideo.Add(onCloseRewardVideo);
        }

        if (onResultRewardVideo != null)
        {
            listOnResultRewardVideo.RemoveAll(obj => obj == onResultRewardVideo);
            listOnResultRewardVideo.Add(onResultRewardVideo);
        }

        if (existCall)
        {
            stopAds = false;
            // A loop started by an earlier attach with no change-state listener ends first.
            if (null != disposableCoroutineStartRewardVideoAds)
            {
                disposableCoroutineStartRewardVideoAds.Dispose();
            }
            // The subscription is kept so DetachRewardVideo can dispose it, which ends the
            // coroutine.
            disposableCoroutineStartRewardVideoAds = Observable.FromCoroutine(() => StartRewardVideoAds()).Subscribe();
        } 
    }

    /// <summary>
    /// Removes every entry equal to each given delegate. When the last change-state listener is
    /// gone, polling stops, and the next attach starts a new loop whose prevAdsReady is false
    /// again.
    /// </summary>
    public void DetachRewardVideo(OnChangeStateRewardVideo onChangeStateRewardVideo,
        OnStartRewardVideo onStartRewardVideo,
        OnCloseRewardVideo onCloseRewardVideo,
        OnResultRewardVideo onResultRewardVideo)
    {
        listOnChangeStateRewardVideo.RemoveAll(obj => obj == onChangeStateRewardVideo);
        listOnStartRewardVideo.RemoveAll(obj => obj == onStartRewardVideo);
        listOnCloseRewardVideo.RemoveAll(obj => obj == onCloseRewardVideo);
        listOnResultRewardVideo.RemoveAll(obj => obj == onResultRewardVideo);

        if (0 >= listOnChangeStateRewardVideo.Count)
        {
            stopAds = true;
            if (null != disposableCoroutineStartRewardVideoAds)
            {
                disposableCoroutineStartRewardVideoAds.Dispose();
                disposableCoroutineStartRewardVideoAds = null;
            }
        }
    }

    /// <summary>
    /// Asks only the active provider and does not run setup.
    /// </summary>
    public bool IsRewardVideoReady()
    {
        if (0 <= activeRewardAds)
        {
            return listRewardAdsBase[activeRewardAds].IsReady();
        }
        return false;
    }

    /// <summary>
    /// Not-ready time after which the rotation advances. With 3-second polls the wait goes 3, 6, 9,
    /// 12, so the switch happens on the fourth not-ready poll.
    /// </summary>
    private const float INTERVAL_NEXT_REWARD_ADS = 10f;
    /// <summary>
    /// Shared by both coroutines and reset when a dismissed RewardAdsChartboost ad forces a switch.
    /// </summary>
    private float timeWaitRewardAds;
    private bool setupRewardAds;

    System.IDisposable disposableCoroutineStartRewardVideoAds = null;

    /// <summary>
    /// The first wait gives providers 3 seconds before the first check. Providers are initialized
    /// lazily when they become active.
    /// </summary>
    private IEnumerator StartRewardVideoAds()
    {
        const float fWaitTime = 3f;
        var prevAdsReady = false;
        yield return new WaitForSeconds(fWaitTime);

        while (!stopAds)
        {
            if (0 >= listRewardAdsBase.Count)
            {
                yield return new WaitForSeconds(fWaitTime);
                continue;
            }

            var rewardAdsBase = listRewardAdsBase[activeRewardAds];
            if (!rewardAdsBase.IsInitialize())
            {
                rewardAdsBase.Initialize();
            }
            var adsReady = rewardAdsBase.IsReady();

            // prevAdsReady starts false, so listeners hear nothing until an ad first becomes
            // ready; a later drop back to not ready is reported too.
            if (prevAdsReady != adsReady)
            {
                prevAdsReady = adsReady;
                foreach (var receiver in new List<OnChangeStateRewardVideo>(listOnChangeStateRewardVideo))
                {
                    receiver.Invoke(adsReady);
                }
            }

            if (adsReady)
            {
                timeWaitRewardAds = 0;
            }
            else
            {
                timeWaitRewardAds += fWaitTime;
            }

            if (timeWaitRewardAds >= INTERVAL_NEXT_REWARD_ADS)
            {
                timeWaitRewardAds = 0;
                // The modulo wraps after the last provider, so with four providers the index
                // cycles 0, 1, 2, 3, 0.
                this.activeRewardAds = (this.activeRewardAds + 1) % listRewardAdsBase.Count;
            }

            yield return new WaitForSeconds(fWaitTime);
        }
    }

    /// <summary>
    /// Unlike polling, this loop stops at the first ready provider, starting from the current
    /// index. It breaks instead of wrapping once the last provider has waited its full interval, so
    /// each provider is visited at most once.
    /// </summary>
    private IEnumerator PreloadRewardVideoAds()
    {
        const float fWaitTime = 3f;

        yield return new WaitForSeconds(fWaitTime);

        while (!stopAds)
        {
            if (null == listRewardAdsBase || 0 >= listRewardAdsBase.Count)
            {
                yield return new WaitForSeconds(fWaitTime);
                continue;
            }

            var rewardAdsBase = listRewardAdsBase[activeRewardAds];
            if (!rewardAdsBase.IsInitialize())
            {
                rewardAdsBase.Initialize();
            }
            if (rewardAdsBase.IsReady())
            {
                break;
            }

            timeWaitRewardAds += fWaitTime;
            if (timeWaitRewardAds >= INTERVAL_NEXT_REWARD_ADS)
            {
                // This break leaves timeWaitRewardAds unreset, so the polling loop inherits the
                // count.
                if (activeRewardAds == listRewardAdsBase.Count-1)
                {
                    break;
                }

                timeWaitRewardAds = 0;
                this.activeRewardAds = (this.activeRewardAds + 1) % listRewardAdsBase.Count;
            }

            yield return new WaitForSeconds(fWaitTime);
        }
    }

    /// <summary>
    /// Returns false and notifies nobody if the active provider is not ready; otherwise start
    /// listeners run before Show is called.
    /// </summary>
    public bool ShowAds()
    {
        var rewardAdsBase = listRewardAdsBase[activeRewardAds];
        if (!rewardAdsBase.IsReady())
        {
            return false;
        }

        foreach (var receiver in new List<OnStartRewardVideo>(listOnStartRewardVideo))
        {
            receiver.Invoke();
        }

        // The provider passes itself back as the first argument of these callbacks; its class name
        // then picks the per-network path below.
        rewardAdsBase.Show(OnCallCloseRewardVideo, OnCallShowRewardAds);
        return true;
    }

    /// <summary>
    /// Restores normal time scale on every close. RewardAdsUnity and RewardAdsTapjoy closes are
    /// ignored here because CoroutineOnResultRewardVideo sends both result and close for them.
    /// Listeners run from a copy, so they may detach during the call.
    /// </summary>
    protected void OnCallCloseRewardVideo(RewardAdsBase rewardAds, bool dismiss)
    {
        Time.timeScale = 1f;
        if ("RewardAdsUnity" == rewardAds.GetType().Name ||
            "RewardAdsTapjoy" == rewardAds.GetType().Name)
        {
            return;
        }

        var listOnCloseRewardVideoCopy = new List<OnCloseRewardVideo>(listOnCloseRewardVideo);
        foreach (var receiver in listOnCloseRewardVideoCopy)
        {
            receiver.Invoke(dismiss);
        }

        // Only a dismissed RewardAdsChartboost ad advances the rotation at once and resets the
        // wait count.
        if (dismiss &&
            "RewardAdsChartboost" == rewardAds.GetType().Name)
        {
            timeWaitRewardAds = 0;
            this.activeRewardAds = (this.activeRewardAds + 1) % listRewardAdsBase.Count;
        }
    }

    /// <summary>
    /// For RewardAdsUnity and RewardAdsTapjoy, the result and a close with false are sent after a
    /// 0.9-second delay; for the other providers the result goes out now, and the close comes
    /// separately through OnCallCloseRewardVideo.
    /// </summary>
    protected void OnCallShowRewardAds(RewardAdsBase rewardAds, bool finished)
    {
        if ("RewardAdsUnity" == rewardAds.GetType().Name ||
            "RewardAdsTapjoy" == rewardAds.GetType().Name)
        {
            Time.timeScale = 1f;
            StartCoroutine(CoroutineOnResultRewardVideo(finished, 0.9f));
            return;
        }

        Time.timeScale = 1f;
        var listOnResultRewardVideoCopy = new List<OnResultRewardVideo>(listOnResultRewardVideo);
        foreach (var receiver in listOnResultRewardVideoCopy)
        {
            receiver.Invoke(finished);
        }
    }

    /// <summary>
    /// Time scale is already 1 when this starts, so the scaled wait runs at normal speed. The
    /// result is sent before the close, each to a snapshot of its list.
    /// </summary>
    IEnumerator CoroutineOnResultRewardVideo(bool finished, float waitTime)
    {
        yield return new WaitForSeconds(waitTime);
        var listOnResultRewardVideoCopy = new List<OnResultRewardVideo>(listOnResultRewardVideo);
        foreach (var receiver in listOnResultRewardVideoCopy)
        {
            receiver.Invoke(finished);
        }
        var listOnCloseRewardVideoCopy = new List<OnCloseRewardVideo>(listOnCloseRewardVideo);
        foreach (var receiver in listOnCloseRewardVideoCopy)
        {
            receiver.Invoke(false);
        }
    }
}
