/*
 * Wraps Chartboost rewarded videos at the default location. Initialize creates the SDK session
 * once, subscribes the static event handlers and caches the first video, while IsReady asks the
 * SDK directly. didCompleteRewardedVideo marks the reward, and didCloseRewardedVideo reports the
 * result and the close, then caches the next video.
 */
using UnityEngine;
using UnityEngine.UI;
using ChartboostSDK;

public class RewardAdsChartboost : RewardAdsBase 
{
	bool init = false;
	bool ready = false;
	bool isVideoRewarded = false;

    void Start()
    {
    }
    void Update()
    {
    }

    public override bool IsInitialize()
    {
        // True only after this wrapper's Initialize has run and the SDK itself reports that it is
        // initialized.
        return init && Chartboost.isInitialized();
    }
    public override void Initialize()
    {
        base.Initialize();

        // The init guard keeps the handlers from being added twice when Initialize is called
        // again.
        if (!init)
        {
            Chartboost.CreateWithAppId(AdvertisingDefine.CHARTBOOST_APP_ID, AdvertisingDefine.CHARTBOOST_APP_SIGNATURE);

            Chartboost.didDisplayRewardedVideo += didDisplayRewardedVideo;
            Chartboost.didCacheRewardedVideo += didCacheRewardedVideo;
            Chartboost.didFailToLoadRewardedVideo += didFailToLoadRewardedVideo;
            Chartboost.didDismissRewardedVideo += didDismissRewardedVideo;
            Chartboost.didCloseRewardedVideo += didCloseRewardedVideo;
            Chartboost.didCompleteRewardedVideo += didCompleteRewardedVideo;

            Chartboost.cacheRewardedVideo(CBLocation.Default);

            init = true;
        }
    }
	
    public override bool IsReady()
    {
        return Chartboost.hasRewardedVideo(CBLocation.Default);
    }
	
    public override void Show(OnCloseRewardVideo onCloseRewardVideo, OnResultRewardVideo onResultRewardVideo)
    {
        base.Show(onCloseRewardVideo, onResultRewardVideo);

        // When no video is cached, nothing is shown, so the stored callbacks are not invoked for
        // this call.
        if (IsReady())
        {
            Chartboost.showRewardedVideo(CBLocation.Default);
        }
    }


    void didDisplayRewardedVideo(CBLocation location)
    {
        // Resets the reward flag at the start of each display, so an earlier completion does not
        // carry over.
        isVideoRewarded = false;
    }

    void didCacheRewardedVideo(CBLocation location)
    {
        ready = true;
    }

    void didFailToLoadRewardedVideo(CBLocation location, CBImpressionError error)
    {
        ready = false;
        // A failed load is retried immediately, with no delay.
        Chartboost.cacheRewardedVideo(CBLocation.Default);
    }

    void didDismissRewardedVideo(CBLocation location)
    {
    }
    
    /// <summary>
    /// Caches the next video before reporting. The close callback gets dismiss true when no
    /// completion arrived.
    /// </summary>
    void didCloseRewardedVideo(CBLocation location)
    {
        ready = false;
        Chartboost.cacheRewardedVideo(CBLocation.Default);
        if (onResultRewardVideo != null)
        {
            onResultRewardVideo(this, isVideoRewarded);
        }
        if (onCloseRewardVideo != null)
        {
            onCloseRewardVideo(this, isVideoRewarded ? false : true);
        }
    }

    void didCompleteRewardedVideo(CBLocation location, int reward)
    {
        isVideoRewarded = true;
    }

}
