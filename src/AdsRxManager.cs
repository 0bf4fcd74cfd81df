/*
 * Runs the same four-provider reward-video rotation, but publishes state through ReactiveProperty
 * fields instead of delegate lists. Polling starts in Start and keeps running while stopAds is
 * false. ShowAds tags the playback with a caller key in rpStartRewardVideo. When the video ends,
 * that key is copied to rpSuccessedRewardVideo or rpFailedRewardVideo, and all three are then set
 * back to null, so subscribers see the key only as a short-lived value change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UniRx;
using UnityEngine.Advertisements;

public class AdsRxManager : Singleton<AdsRxManager>
{
    private bool stopAds;

    /// <summary>
    /// These are created in Awake, so they are still null before Awake runs.
    /// </summary>
    public ReactiveProperty<bool> rpChangeStateRewardVideo;
    /// <summary>
    /// The string properties carry the ShowAds key, and null means idle. A ReactiveProperty
    /// notifies only when its value changes, so each one is set to null before it gets a key; that
    /// way a repeated key still notifies.
    /// </summary>
    public ReactiveProperty<string> rpStartRewardVideo;
    public ReactiveProperty<string> rpFailedRewardVideo;
    public ReactiveProperty<string> rpSuccessedRewardVideo;

    private int activeRewardAds = -1;
    private List<RewardAdsBase> listRewardAdsBase = new List<RewardAdsBase>();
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

    void Awake()
    {
        rpChangeStateRewardVideo = new ReactiveProperty<bool>();
        rpChangeStateRewardVideo.Value = false;
        rpStartRewardVideo = new ReactiveProperty<string>();
        rpStartRewardVideo.Value = null;
        rpFailedRewardVideo = new ReactiveProperty<string>();
        rpFailedRewardVideo.Value = null;
        rpSuccessedRewardVideo = new ReactiveProperty<string>();
        rpSuccessedRewardVideo.Value = null;
    }
    private void Start()
    {
        if (!setupRewardAds)
        {
            SetupRewardVideo();   
        }

        // Polling starts once per instance, with no listener count to start or stop it.
        StartCoroutine(StartRewardVideoAds());
    }

    /// <summary>
    /// Same conversion as AdsManager.GetBannerDesignSize: points times round(dpi/160) times
    /// manualHeight/Screen.height, truncated to int.
    /// </summary>
    public Vector3 GetBannerDesignSize(int bannerWidth = 320, int bannerHeight= 50)
    {
        UIRoot root = GameObject.FindObjectOfType<UIRoot>();

        int width = bannerWidth;
        int height = bannerHeight;

        float dpi = Screen.dpi;
        float mManualDensity = (root.manualHeight * 1f / Screen.height);
        float density = Mathf.Round(dpi / 160f);
        float designHeight = height * density * mManualDensity;
        float designWidth = width * density * mManualDensity;
        height = (int)designHeight;
        width = (int)designWidth;
        return new Vector2(width, height);
    }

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

    public bool IsRewardVideoReady()
    {
        if (0 <= activeRewardAds)
        {
            return listRewardAdsBase[activeRewardAds].IsReady();
        }
        return false;
    }

    private const float INTERVAL_NEXT_REWARD_ADS = 10f;
    private float timeWaitRewardAds;
    private bool setupRewardAds;

    /// <summary>
    /// Same loop as in AdsManager, except that readiness changes are written to
    /// rpChangeStateRewardVideo; both it and prevAdsReady start false, so only real changes are
    /// emitted.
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
            if (prevAdsReady != adsReady)
            {
                prevAdsReady = adsReady;
                rpChangeStateRewardVideo.Value = adsReady;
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
                this.activeRewardAds = (this.activeRewardAds + 1) % listRewardAdsBase.Count;
            }

            yield return new WaitForSeconds(fWaitTime);
        }
    }

    /// <summary>
    /// Returns false without touching any property if the active provider is not ready. Otherwise
    /// all three properties are cleared before the key is set, so subscribers get a change even
    /// when the key repeats.
    /// </summary>
    public bool ShowAds(string key)
    {
        var rewardAdsBase = listRewardAdsBase[activeRewardAds];
        if (!rewardAdsBase.IsReady())
        {
            return false;
        }

        rpStartRewardVideo.Value = null;
        rpFailedRewardVideo.Value = null;
        rpSuccessedRewardVideo.Value = null;
        rpStartRewardVideo.Value = key;
        // only a result during this show counts
        finishedRewardVideo = false;
        rewardAdsBase.Show(OnCallCloseRewardVideo, OnCallShowRewardAds);
        return true;
    }

    /// <summary>
    /// For providers other than RewardAdsUnity and RewardAdsTapjoy, success is decided here from
    /// finishedRewardVideo, which OnCallShowRewardAds sets; the result callback must therefore
    /// arrive before close for a success to be reported.
    /// </summary>
    protected void OnCallCloseRewardVideo(RewardAdsBase rewardAds, bool dismiss)
    {
        Time.timeScale = 1f;
        if ("RewardAdsUnity" == rewardAds.GetType().Name ||
            "RewardAdsTapjoy" == rewardAds.GetType().Name)
        {
            return;
        }

        if (finishedRewardVideo)
        {
            rpSuccessedRewardVideo.Value = rpStartRewardVideo.Value;
        }
        else
        {
            rpFailedRewardVideo.Value = rpStartRewardVideo.Value;
        }

        // Clearing right after publishing makes success or failure a one-shot signal: subscribers
        // must react to the key value, and the following null means idle.
        rpStartRewardVideo.Value = null;
        rpFailedRewardVideo.Value = null;
        rpSuccessedRewardVideo.Value = null;

        if (dismiss &&
            "RewardAdsChartboost" == rewardAds.GetType().Name)
        {
            timeWaitRewardAds = 0;
            this.activeRewardAds = (this.activeRewardAds + 1) % listRewardAdsBase.Count;
        }
    }

    private bool finishedRewardVideo = false;
    protected void OnCallShowRewardAds(RewardAdsBase rewardAds, bool finished)
    {
        if ("RewardAdsUnity" == rewardAds.GetType().Name ||
            "RewardAdsTapjoy" == rewardAds.GetType().Name)
        {
            Time.timeScale = 1f;
            StartCoroutine(CoroutineOnResultRewardVideo(finished, 1f));
            return;
        }

        Time.timeScale = 1f;
        finishedRewardVideo = finished;     // 콜백중 그냥 플래그만 셋팅 한다. CloseVideoAds에서 완료처리 된다.
    }

    /// <summary>
    /// Gives RewardAdsUnity and RewardAdsTapjoy their only completion signal, since their close is
    /// ignored. After 1 second at normal time scale it publishes success or failure and then clears
    /// all three, like the close path does.
    /// </summary>
    IEnumerator CoroutineOnResultRewardVideo(bool finished, float waitTime)
    {
        yield return new WaitForSeconds(waitTime);

        finishedRewardVideo = finished;
        if (finishedRewardVideo)
        {
            rpSuccessedRewardVideo.Value = rpStartRewardVideo.Value;
        }
        else
        {
            rpFailedRewardVideo.Value = rpStartRewardVideo.Value;
        }

        rpStartRewardVideo.Value = null;
        rpFailedRewardVideo.Value = null;
        rpSuccessedRewardVideo.Value = null;
    }
}
