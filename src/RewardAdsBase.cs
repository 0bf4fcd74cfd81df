/*
 * Common interface for the rewarded-ad wrappers: Initialize, IsReady and Show. Show stores two
 * callbacks that each subclass invokes when its ad closes. The base versions report not
 * initialized and not ready.
 */
using UnityEngine;
using UnityEngine.UI;

public class RewardAdsBase 
{
    public delegate void OnCloseRewardVideo(RewardAdsBase rewardAds, bool dismiss);
    public delegate void OnResultRewardVideo(RewardAdsBase rewardAds, bool finished);
	
	public OnCloseRewardVideo onCloseRewardVideo;
	public OnResultRewardVideo onResultRewardVideo;
	
    void Start() 
    {
	}
	
    void Update() 
    {
	}

    public virtual bool IsInitialize()
    {
        return false;
    }
    public virtual void Initialize()
    {
    }
    public virtual bool IsReady()
    {
        return false;
    }

    /// <summary>
    /// Subclasses call this first so their SDK handlers can reach the callbacks. Each new Show
    /// replaces the previous pair.
    /// </summary>
    public virtual void Show(OnCloseRewardVideo onCloseRewardVideo, OnResultRewardVideo onResultRewardVideo)
	{
		this.onCloseRewardVideo = onCloseRewardVideo;
		this.onResultRewardVideo = onResultRewardVideo;
	}
	
}
