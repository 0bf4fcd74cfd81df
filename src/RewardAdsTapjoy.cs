/*
 * Wraps a Tapjoy placement for rewarded videos. Initialize connects the SDK, or calls the connect
 * handler directly if the SDK is already connected. That handler creates the placement and
 * subscribes the static placement events. IsReady requests content whenever the placement has
 * none, so polling it is what drives loading. A completed video sets rewardVideoComplete, and the
 * dismiss or video-error handler then reports the result and the close.
 */
using UnityEngine;
using UnityEngine.UI;
using TapjoyUnity;

public class RewardAdsTapjoy : RewardAdsBase 
{
	bool init = false;
    TJPlacement placement;
	bool rewardVideoComplete = false;

    void Start()
    {
    }
    void Update()
    {
    }

    public override bool IsInitialize()
    {
        // Becomes true as soon as Initialize runs, before the connection has succeeded. IsReady
        // still returns false until the placement exists.
        return init;
    }
    public override void Initialize()
    {
        base.Initialize();

        Tapjoy.SetDebugEnabled(AdvertisingDefine.TAPJOY_SDK_TEST_MODE);

        // Removed first, so a second Initialize does not add it twice.
        Tapjoy.OnConnectSuccess -= HandleConnectSuccess;
        Tapjoy.OnConnectSuccess += HandleConnectSuccess;
        
        if (!Tapjoy.IsConnected)
        {
            Tapjoy.Connect(AdvertisingDefine.TAPJOY_SDK_ID);
        }else{
            HandleConnectSuccess();
        }
        
        init = true;
    }

    //タップジョイ接続で呼ばれる
	public void HandleConnectSuccess()
	{
		//広告管理変数に広告を代入
        placement = TJPlacement.CreatePlacement(AdvertisingDefine.TAPJOY_PLACEMENT_NAME);
		
        // These are static events shared by all placements, and the handlers below ignore which
        // placement fired them. Each is removed first, so a reconnect does not add it twice.
        TJPlacement.OnRequestSuccess -= HandlePlacementRequestSuccess;
        TJPlacement.OnRequestSuccess += HandlePlacementRequestSuccess;
        TJPlacement.OnRequestFailure -= HandlePlacementRequestFailure;
        TJPlacement.OnRequestFailure += HandlePlacementRequestFailure;
        TJPlacement.OnContentReady -= HandlePlacementContentReady;
        TJPlacement.OnContentReady += HandlePlacementContentReady;
        TJPlacement.OnContentShow -= HandlePlacementContentShow;
        TJPlacement.OnContentShow += HandlePlacementContentShow;
        TJPlacement.OnContentDismiss -= HandlePlacementContentDismiss;
        TJPlacement.OnContentDismiss += HandlePlacementContentDismiss;
        TJPlacement.OnVideoComplete -= HandlePlacementVideoComplete;
        TJPlacement.OnVideoComplete += HandlePlacementVideoComplete;
        TJPlacement.OnVideoError -= HandlePlacementVideoError;
        TJPlacement.OnVideoError += HandlePlacementVideoError;
	}

    public override bool IsReady()
    {
        // Null until the connect handler has run.
        if (placement == null)
        {
            return false;
        }
		
        if (Tapjoy.IsConnected)
        {
			if (!placement.IsContentReady())
			{
				// Starts a request and reports not ready; a later call returns true once the
				// content has arrived.
				placement.RequestContent();
                return false;
			}else{
				return true;
			}
        }
        return false;
    }
	

    public override void Show(OnCloseRewardVideo onCloseRewardVideo, OnResultRewardVideo onResultRewardVideo)
    {
        base.Show(onCloseRewardVideo, onResultRewardVideo);

        if (placement == null)
        {
			// The callbacks were already stored by base.Show, but nothing plays here, so none of
			// them fire.
			return;
        }
        
        if (placement.IsContentReady())
        {
            // Cleared before showing, so only a completion during this show counts.
            rewardVideoComplete = false;
            placement.ShowContent();
        }
    }

    public void HandlePlacementRequestSuccess(TJPlacement placement)
    {
    }
    public void HandlePlacementRequestFailure(TJPlacement placement, string error)
    {
    }
    public void HandlePlacementContentReady(TJPlacement placement)
    {
    }
    public void HandlePlacementContentShow(TJPlacement placement)
    {
    }
    public void HandlePlacementContentDismiss(TJPlacement placement)
    {
        // The result depends on whether HandlePlacementVideoComplete ran. The close always reports
        // dismiss false here, even when the video did not complete.
        if (onResultRewardVideo != null)
        {
            onResultRewardVideo(this, rewardVideoComplete);
        }
        if (onCloseRewardVideo != null)
        {
            onCloseRewardVideo(this, false);
        }
    }
    public void HandlePlacementVideoComplete(TJPlacement placement)
    {
        rewardVideoComplete = true;
    }
    public void HandlePlacementVideoError(TJPlacement placement, string errorMessage)
    {
        // A playback error reports no reward and dismiss true.
        if (onResultRewardVideo != null)
        {
            onResultRewardVideo(this, false);
        }
        if (onCloseRewardVideo != null)
        {
            onCloseRewardVideo(this, true);
        }
    }
}
