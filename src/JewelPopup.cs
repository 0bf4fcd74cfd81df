/*
 * Jewel shop popup. It serves as the TableView data source over IapManager.ListDiamondItems and
 * keeps the title's jewel count in step with rpJewel. While the user is subscribed, the list is
 * hidden behind a subscription sprite. Selecting a subscription or diamond cell calls
 * IapManager.Purchase behind an indicator popup, and the video reward cell plays an ad through
 * AdsRxManager under AdsRxKey. Ad state changes and purchase results refresh the table, mostly
 * after a 0.5 second delay. All reactive subscriptions end with this popup through AddTo(this).
 */
using UnityEngine;
using UniRx;
using System;

public class JewelPopup : TunesPianoBasePopup, TableView.IDataDelegate
{
	public UIScrollView scrollView;
	public TableView tableView;

	public UISprite spriteNowSubscription;

	public UILabel labelTitleInfo;
	public DigitLabelAnimator labelAnimatorTitleInfo;
	
	public UILabel labelFirstPurchased;

	private bool finishedRewardVideo = false;
   /// <summary>
   /// Tag passed to ShowAds and matched in the success and failure streams, so only ads this popup
   /// started grant a jewel or refresh the table.
   /// </summary>
   const string AdsRxKey = "jewel_popup_take_jewel";

	public override void Start()
	{
		base.Start();
		
		// The delegate has to be set before ReloadData, because the table asks this popup for cell
		// counts, prefabs and heights.
		tableView.dataDelegate = this;
		tableView.ReloadData();
		
		//Init User Data
		labelAnimatorTitleInfo.ResetValue((Int64)Singleton<GameManager>.Instance.UserDataRP.rpJewel.Value);
		// ResetValue sets the shown count directly; every later rpJewel change goes through
		// SetValue.
		Singleton<GameManager>.Instance.UserDataRP.rpJewel.Subscribe(v => labelAnimatorTitleInfo.SetValue((Int64)v)).AddTo (this);

		UpdateSubscript();
		// A ReactiveProperty subscription fires once immediately with the current value. Both
		// updates therefore run again here, on top of the direct calls around it.
		Singleton<GameManager>.Instance.UserDataRP.rpSubscription.Subscribe(v => 
        {
			UpdateSubscript();
			UpdateFirstPurchase();
		}).AddTo (this);

		UpdateFirstPurchase();
		Singleton<GameManager>.Instance.UserDataRP.rpPurchaseJewelCount.Subscribe(v => UpdateFirstPurchase()).AddTo (this);
        InitAdsRx();
    }

	void OnDestroy(){
      
   }

	public void OnClose()
	{
		ClosePopup();
	}

    void InitAdsRx()
    {
        //대기상태 변경.
        Singleton<AdsRxManager>.Instance.rpChangeStateRewardVideo.Subscribe(v =>
           {
               // Invoke finds the method by its name string, so renaming LateTableViewUpdate
               // breaks these delayed refreshes without any compile error.
               base.Invoke("LateTableViewUpdate", 0.5f);
           }).AddTo(this);

        //광고성공시.
        Singleton<AdsRxManager>.Instance.rpSuccessedRewardVideo.Subscribe(v =>
           {
               if (v == AdsRxKey)
               {
                   // Grants one jewel for each successful video that was started under this
                   // popup's key.
                   Singleton<GameManager>.Instance.UserDataRP.rpJewel.Value += 1;
                   base.Invoke("LateTableViewUpdate", 0.5f);
               }
           }).AddTo(this);

        //광고실패시.
        Singleton<AdsRxManager>.Instance.rpFailedRewardVideo.Subscribe(v =>
        {
            
            // A failed video grants nothing but still refreshes the cells, so the reward cell
            // tracks whether an ad is ready.
            if (v == AdsRxKey)
            {
                base.Invoke("LateTableViewUpdate", 0.5f);
            }
        }).AddTo(this);
    }
    void UpdateSubscript()
	{
		bool isSubscription = Singleton<GameManager>.Instance.UserDataRP.rpSubscription.Value;
		if(isSubscription)
		{
			spriteNowSubscription.gameObject.SetActive(true);
			scrollView.gameObject.SetActive(false);
		}
		else
		{
			spriteNowSubscription.gameObject.SetActive(false);
			scrollView.gameObject.SetActive(true);
		}
	}

	void UpdateFirstPurchase()
	{
		bool isSubscription = Singleton<GameManager>.Instance.UserDataRP.rpSubscription.Value;
		// The label shows only when the user is not subscribed and the purchase count is 0 or
		// less. It reads UserData.purchaseJewelCount, not the value pushed by
		// rpPurchaseJewelCount.
		labelFirstPurchased.gameObject.SetActive(!isSubscription && 0 >= (int)Singleton<GameManager>.Instance.UserData.purchaseJewelCount);
		tableView.ReloadData ();
	}
	
	public void OnSelectedItem(IapManager.PurchaseItem item)
	{
		// Exception.
		if (IapManager.IAP_TYPE.SUBCRIPTION == item.type)
		{
			// Subscription items are handled before the key checks. An indicator popup is shown,
			// and its GameObject goes to Purchase with OnPurchaseResult as the callback.
			IndicatorPopup indicator = Singleton<PopupManager>.Instance.ShowIndicatorPopup(gameObject);
			Singleton<IapManager>.Instance.Purchase(item, indicator.gameObject, new IapManager.OnPurchaseResult(OnPurchaseResult));
            return;
		}

        if(item.iapKey == IapManager.IAP_VIDEO_REWARD)
        {
            // The video reward needs network access and a ready ad. Otherwise an alert is shown
            // and nothing else happens.
            if (!NetworkReachability.IsNetworkAvailable())
            {
                Singleton<PopupManager>.Instance.ShowAlertPopup(gameObject, Localization.Get("alert_msg_network_not_available"));
                return;
            }

            if (Singleton<AdsRxManager>.Instance.IsRewardVideoReady())
            {
                //광고시작
                Singleton<AdsRxManager>.Instance.ShowAds(AdsRxKey);
                // Refreshes the cells right after the ad starts; the ad stream callbacks refresh
                // them again later.
                this.tableView.UpdateList();
                return;
            }
            else
            {
                Singleton<PopupManager>.Instance.ShowAlertPopup(gameObject, Localization.Get("alert_msg_advertising_not_ready"));
            }
        }
        else if (IapManager.IAP_TYPE.DIAMOND == item.type)
        {
            IndicatorPopup indicator = Singleton<PopupManager>.Instance.ShowIndicatorPopup(gameObject);
            // Items that are not a subscription, the video reward or a diamond fall through with
            // no action.
            Singleton<IapManager>.Instance.Purchase(item, indicator.gameObject, new IapManager.OnPurchaseResult(OnPurchaseResult));
            return;
        }
	}

	private void OnPurchaseResult(string iapID, bool success)
	{
		// A remove-ads result reloads the whole table and scrolls back to the first cell.
		if (IapManager.IAP_REMOVE_ADS == iapID)
		{
			this.tableView.ReloadData ();
			this.tableView.ScrollCell (0, true);
			return;
		}

        if(IapManager.IAP_RESTORE == iapID)
        {
            Singleton<PopupManager>.Instance.ShowAlertPopup(gameObject, Localization.Get("alert_msg_purchase_restored"),
                            new PopupManager.ButtonData[]
                            {
                                    new PopupManager.ButtonData(Localization.Get("Ok"))
                            });
            return;
        }

		this.tableView.UpdateList ();
	}
	
	#region Ads
	private void LateTableViewUpdate ()
	{
		this.tableView.UpdateList();
	}
	#endregion

	#region TableView.IDataDelegate

	public int TableCellHeightForIndex(TableView tableView, int index)
	{
		var listCell = Singleton<IapManager>.Instance.ListDiamondItems;
		var item = listCell[index];

		// These heights must match the prefab chosen in GetTableCellPrefab: 146 for the
		// subscription cell, 80 for diamond cells. The index must lie within ListDiamondItems.
		return IapManager.IAP_TYPE.SUBCRIPTION == item.type ? 146 : 80;
	}

	public GameObject GetTableCellPrefab(TableView tableView, int index)
	{
		var listCell = Singleton<IapManager>.Instance.ListDiamondItems;
		var item = listCell[index];

		return IapManager.IAP_TYPE.SUBCRIPTION == item.type ? Resources.Load("Prefabs_Cell/CellShopSubscription") as GameObject :
															  Resources.Load("Prefabs_Cell/CellShopDiamond") as GameObject;
	}

	public void TableCellAtIndex(TableView tableView, GameObject cellObject, int index, bool selected)
	{
		var listCell = Singleton<IapManager>.Instance.ListDiamondItems;
		var item = listCell[index];
		
		var cell = cellObject.GetComponent<CellShopBase>();
		// Cells without CellShopBase are left unchanged.
		if (null == cell)
			return;

		cell.onSelectedItem = this.OnSelectedItem;
		cell.SetIapItem(index, item);
        if(item.iapKey == IapManager.IAP_VIDEO_REWARD)
        {
            // The video cell is enabled only while an ad is ready, which is why ad state changes
            // refresh the table.
            cell.EnableRewardVideo(Singleton<AdsRxManager>.Instance.IsRewardVideoReady() == true ? true : false);
        }
	}

	public int NumberOfCellsInTableView(TableView tableView)
	{
		// Returns 0 when the IAP manager or its list is missing, so the table shows no cells
		// instead of indexing a null list.
		if (null == Singleton<IapManager>.Instance)
		{
			return 0;
		}
		var listCell = Singleton<IapManager>.Instance.ListDiamondItems;
		return null != listCell ? listCell.Count : 0;
	}

	#endregion

	#region Advertising
	private void OnChangeStateRewardVideo(bool isReady)
	{
		Invoke("LateTableViewUpdate", 0.5f);
	}

	private void OnStartRewardVideo ()
	{
		Singleton<GameManager>.Instance.PauseBGM();
		// Freezes scaled time during the video and clears the finished flag. OnResultRewardVideo
		// sets the flag and OnCloseRewardVideo reads it, so the calls must come in start, result,
		// close order.
		Time.timeScale = 0f;
		
		finishedRewardVideo = false;
	}
	
	private void OnCloseRewardVideo (bool dismiss)
	{
		//dismiss == true 일경우 오류로 광고가 닫힌 경우.
		Singleton<GameManager>.Instance.ResumeBGM();
		Time.timeScale = 1f;
		if (true == finishedRewardVideo)
		{
			// Grants one jewel only if the result reported the video as finished. A dismissed or
			// unfinished video only brings back the music and normal time.
			Singleton<GameManager>.Instance.UserDataRP.rpJewel.Value += 1;
		}
		Invoke("LateTableViewUpdate", 0.5f);
	}
	
	private void OnResultRewardVideo(bool finished)
	{
		this.finishedRewardVideo = finished;
	}
	#endregion
}
