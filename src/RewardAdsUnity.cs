/*
 * Wraps Unity Ads rewarded videos. Show passes a result callback along with the stored callbacks,
 * and that callback turns the ShowResult into the pair of calls. Failed and Skipped both give
 * finished false and dismiss true, while Finished gives finished true and dismiss false.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Advertisements;

public class RewardAdsUnity : RewardAdsBase
{
    void Start()
    {
    }
    void Update()
    {
    }

    public override bool IsInitialize()
    {
        return Advertisement.isInitialized;
    }
    public override void Initialize()
    {
        // Skips initialization on platforms that Unity Ads does not support, and IsInitialize then
        // stays false.
        if (Advertisement.isSupported && !Advertisement.isInitialized)
        {
            Advertisement.Initialize(AdvertisingDefine.UNITY_REWARD_ADS_ID, AdvertisingDefine.UNITY_REWARD_TEST_MODE);
        }
    }

    public override bool IsReady()
    {
        // Checks the placement that Show plays.
        return Advertisement.IsReady(AdvertisingDefine.UNITY_REWARD_ADS_ZONEID);
    }

    public override void Show(OnCloseRewardVideo onCloseRewardVideo, OnResultRewardVideo onResultRewardVideo)
    {
        base.Show(onCloseRewardVideo, onResultRewardVideo);

        var options = new ShowOptions { resultCallback = OnRewardVideoResultCallback };
        Advertisement.Show(AdvertisingDefine.UNITY_REWARD_ADS_ZONEID, options);
    }

    protected void OnRewardVideoResultCallback(ShowResult showResult)
    {
        // Any other ShowResult value invokes neither callback.
        if (showResult == ShowResult.Failed)
        {
            if (onResultRewardVideo != null)
            {
                onResultRewardVideo(this, false);
            }
            if (onCloseRewardVideo != null)
            {
                onCloseRewardVideo(this, true);
            }
        }
        else if (showResult == ShowResult.Skipped)
        {
            if (onResultRewardVideo != null)
            {
                onResultRewardVideo(this, false);
            }
            if (onCloseRewardVideo != null)
            {
                onCloseRewardVideo(this, true);
            }
        }
        else if (showResult == ShowResult.Finished)
        {
            if (onResultRewardVideo != null)
            {
                onResultRewardVideo(this, true);
            }
            if (onCloseRewardVideo != null)
            {
                onCloseRewardVideo(this, false);
            }
        }
    }
}
