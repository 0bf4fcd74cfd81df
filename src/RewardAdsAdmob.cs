/*
 * Drives Google Mobile Ads rewarded videos behind the RewardAdsBase interface. Init subscribes to
 * the SDK's static events, and the handlers keep flags for whether a show is in progress, whether
 * playback has started and whether a reward arrived. IsReady polls the SDK, and when no video is
 * loaded it schedules a reload through a UniRx timer; it reports ready only after a video has
 * stayed loaded for three seconds. Show plays the video and starts a five-second watchdog that
 * reports a close if playback never starts. Every close, whether real or from the watchdog,
 * reports the result, then the close, and queues the next load.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

public class RewardAdsAdmob : RewardAdsBase
{
	/// <summary>
	/// Set once Init has subscribed to the SDK events, so repeated Start or IsReady calls do not
	/// subscribe twice.
	/// </summary>
	bool isInit = false;
	bool isVideoRewarded = false;
	bool isShowingRewarded = false;
    bool rewardedVideoStarted = false;
    /// <summary>
    /// Time.time when the video was first seen loaded. A value of 0 means it has not been seen yet
    /// or was reset by Show.
    /// </summary>
    float timeReady;
    /// <summary>
    /// Pending reload timer. A non-null value means a load is already queued, and ReloadVideo
    /// ignores new requests.
    /// </summary>
    IDisposable disposableCallReloadVideo;
    IDisposable disposableCheckShowRewardedVideo;

    void Start()
    {
        if (!isInit)
        {
            Init();
        }
    }

    /// <summary>
    /// Cancels both pending timers so that neither fires after this object is gone.
    /// </summary>
    void OnDestroy()
    {
        if (disposableCallReloadVideo != null)
        {
            disposableCallReloadVideo.Dispose();
            disposableCallReloadVideo = null;
        }
        if (disposableCheckShowRewardedVideo != null)
        {
            disposableCheckShowRewardedVideo.Dispose();
            disposableCheckShowRewardedVideo = null;
        }
    }

	/// <summary>
	/// Removes the SDK event subscriptions that Init made.
	/// </summary>
	void Destroy()
	{
        GoogleMobileAd.OnRewardedVideoLoaded -= OnRewardedVideoLoaded;
        GoogleMobileAd.OnRewardedVideoAdLeftApplication -= OnRewardedVideoAdLeftApplication;
        GoogleMobileAd.OnRewardedVideoAdFailedToLoad -= OnRewardedVideoAdFailedToLoad;
        GoogleMobileAd.OnRewardedVideoAdOpened -= OnRewardedVideoAdOpened;
        GoogleMobileAd.OnRewardedVideoStarted -= OnRewardedVideoStarted;
        GoogleMobileAd.OnRewardedVideoAdClosed -= OnRewardedVideoAdClosed;
        GoogleMobileAd.OnRewarded -= OnRewarded;
    }

	void Init()
	{
		GoogleMobileAd.OnRewardedVideoLoaded += OnRewardedVideoLoaded;
	    GoogleMobileAd.OnRewardedVideoAdLeftApplication += OnRewardedVideoAdLeftApplication;
	    GoogleMobileAd.OnRewardedVideoAdFailedToLoad += OnRewardedVideoAdFailedToLoad;
	    GoogleMobileAd.OnRewardedVideoAdOpened += OnRewardedVideoAdOpened;
	    GoogleMobileAd.OnRewardedVideoStarted += OnRewardedVideoStarted;
	    GoogleMobileAd.OnRewardedVideoAdClosed += OnRewardedVideoAdClosed;
        GoogleMobileAd.OnRewarded += OnRewarded;

        isInit = true;
	}
    /// <summary>
    /// Reports the SDK's own init state, not isInit.
    /// </summary>
    public override bool IsInitialize()
    {
        return GoogleMobileAd.IsInited;
    }
    public override void Initialize()
    {
        if (!GoogleMobileAd.IsInited)
        {
            GoogleMobileAd.Init();
        }
    }
	/// <summary>
	/// Returns false for the whole of a show, so the caller cannot start a second one.
	/// </summary>
	public override bool IsReady() 
	{
        if (isShowingRewarded)
        {
            return false;
        }

		bool isReady = false;
		bool isVideoReady = GoogleMobileAd.IsRewardedVideoReady;
        // No video is loaded: make sure the events are subscribed, queue a load one second later
        // and restart the three-second wait.
        if (!isVideoReady)
        {
            if (!isInit)
            {
                Init();
            }
            ReloadVideo(1);
            timeReady = 0;
        }
        else
        {
            // Example: the video is first seen loaded at Time.time 10.0, so timeReady becomes
            // 10.0, and IsReady returns true only on a call made after 13.0.
            if (timeReady == 0)
            {
                timeReady = Time.time;
            }
            if ((Time.time - timeReady) > 3.0f)
            {
                isReady = true;
            }
        }
		
		return isReady;
	}
	
	public override void Show(OnCloseRewardVideo onCloseRewardVideo, OnResultRewardVideo onResultRewardVideo)
    {
        base.Show(onCloseRewardVideo, onResultRewardVideo);
		// Forces the next IsReady to wait three fresh seconds after this show.
		timeReady = 0;
        isShowingRewarded = true;
		GoogleMobileAd.ShowRewardedVideo();
        rewardedVideoStarted = false;

        if (disposableCheckShowRewardedVideo != null)
        {
            disposableCheckShowRewardedVideo.Dispose();
            disposableCheckShowRewardedVideo = null;
        }
        // Watchdog: if OnRewardedVideoStarted has not fired within five seconds, the show counts
        // as failed and the close handler reports no reward.
        disposableCheckShowRewardedVideo = Observable.Timer(TimeSpan.FromSeconds(5))
            .Subscribe(_ => {
                if (!rewardedVideoStarted)
                {
                    isVideoRewarded = false;
                    OnRewardedVideoAdClosed();
                }
                disposableCheckShowRewardedVideo = null;
            });
    }
    /// <summary>
    /// Queues one LoadRewardedVideo call after the given delay. Requests made while one is pending
    /// are dropped, so failures and closes cannot stack up loads.
    /// </summary>
    void ReloadVideo(double seconds)
    {
        if (disposableCallReloadVideo != null) return;

        disposableCallReloadVideo = Observable.Timer(TimeSpan.FromSeconds(seconds))
            .Subscribe(_ =>
           {
               GoogleMobileAd.LoadRewardedVideo();
               disposableCallReloadVideo = null;
           });
    }


    // Rewarded video listeners
    void OnRewardedVideoLoaded()
    {
    }
	void OnRewardedVideoAdLeftApplication()
    {
    }
	void OnRewardedVideoAdFailedToLoad(int errorCode) 
	{
        // Retries the load five seconds after a failure.
        ReloadVideo(5);
	}
	void OnRewardedVideoAdOpened()
    {
        // Clears any reward left from an earlier show, so only an OnRewarded during this show
        // counts.
        isVideoRewarded = false;
    }
    void OnRewardedVideoStarted()
    {
        rewardedVideoStarted = true;
    }
	void OnRewardedVideoAdClosed() 
	{
        // a close ends the watchdog, so it cannot report this show again
        if (disposableCheckShowRewardedVideo != null)
        {
            disposableCheckShowRewardedVideo.Dispose();
            disposableCheckShowRewardedVideo = null;
        }
        //1秒後に再表示
        ReloadVideo(1);
        // The result callback runs before the close callback. dismiss is the inverse of the
        // reward, so a rewarded view reports finished true and then dismiss false.
        if (onResultRewardVideo != null)
        {
            onResultRewardVideo(this, isVideoRewarded);
        }
        if (onCloseRewardVideo != null)
        {
            onCloseRewardVideo(this, isVideoRewarded ? false : true);
        }   
        // Cleared last, so IsReady stays false while the callbacks run.
        isShowingRewarded = false;
    }

    void OnRewarded(string itemId, int count)
    {
        isVideoRewarded = true;
    }
	
}
