/*
 * Coin shop popup that lists IapManager.ListCoinItems in a table whose cells report selections to
 * OnSelectedItem. A subscription item starts a store purchase, the video reward item plays a
 * rewarded ad, and a coin item trades jewels for coins after a confirmation alert. The title label
 * follows the live rpCoin value, and while rpSubscription is true the list is hidden behind a
 * subscription sprite. Ad state changes, and successes or failures tagged with this popup's
 * AdsRxKey, refresh the table half a second later. Every subscription is tied to this object
 * through AddTo.
 */
using System.Collections.Generic;
using UnityEngine;
using UniRx;

public class CoinPopup : TunesPianoBasePopup, TableView.IDataDelegate {
    public UIScrollView scrollView;
    public TableView    tableView;

    public UISprite     spriteNowSubscription;

    public UILabel labelTitleInfo;
    public DigitLabelAnimator labelAnimatorTitleInfo;

    bool        finishedRewardVideo = false;

	#region 광고
    /// <summary>
    /// Passed to ShowAds and compared in the ad callbacks, so results tagged with any other key are
    /// ignored here.
    /// </summary>
    const string AdsRxKey = "coin_popup_take_coin";
    #endregion // 광고

	public override void Start()
    {
        base.Start ();

        tableView.dataDelegate = this;
        tableView.ReloadData ();

        // Seeds the label with the current coin count. The rpCoin subscription then feeds every
        // change to SetValue, including the current value, which a UniRx reactive property emits
        // right away on Subscribe.
        labelAnimatorTitleInfo.ResetValue((long)Singleton<GameManager>.Instance.UserDataRP.rpCoin.Value);
        Singleton<GameManager>.Instance.UserDataRP.rpCoin.Subscribe(         (ulong v) => {
                labelAnimatorTitleInfo.SetValue( (long)v );
            }
        ).AddTo(this);

		// Called directly here as well as from the rpSubscription subscription, which also fires
		// right away with the current value.
		UpdateSubscript();
        Singleton<GameManager>.Instance.UserDataRP.rpSubscription.Subscribe((bool v) => {
			UpdateSubscript();
		}).AddTo(this);

        InitAdsRx();
    }

    public void OnClose()
    {
        ClosePopup ();
    }

	#region 광고
    void InitAdsRx()
    {
		Singleton<AdsRxManager>.Instance.rpChangeStateRewardVideo.Subscribe((bool v) =>
		{
            // Invoke finds LateTableViewUpdate by its name string, so renaming that method breaks
            // these delayed refreshes.
            Invoke("LateTableViewUpdate", 0.5f);
        }).AddTo(this);

		Singleton<AdsRxManager>.Instance.rpSuccessedRewardVideo.Subscribe((string v) =>
		{
            if (v == AdsRxKey)
            {
                // A finished video started from this popup adds 700 coins through the reactive
                // property, so the title label updates too.
                Singleton<GameManager>.Instance.UserDataRP.rpCoin.Value += 700;

                Invoke("LateTableViewUpdate", 0.5f);
            }
		}).AddTo(this);

		Singleton<AdsRxManager>.Instance.rpFailedRewardVideo.Subscribe((string v) =>
		{
            if (v == AdsRxKey)
            {
                Invoke("LateTableViewUpdate", 0.5f);
            }
		}).AddTo(this);
    }
    #endregion // 광고

	private void UpdateSubscript()
	{
		bool subscribed = Singleton<GameManager>.Instance.UserDataRP.rpSubscription.Value;
		// Subscribers see only the subscription sprite; everyone else sees the scrollable item
		// list.
		if (subscribed) {
			spriteNowSubscription.gameObject.SetActive(true);
			scrollView.gameObject.SetActive(false);
		} else {
			spriteNowSubscription.gameObject.SetActive(false);
			scrollView.gameObject.SetActive(true);
		}
	}

	#region 이벤트 처리
	public void OnSelectedItem(IapManager.PurchaseItem item)
    {
        if(item.type == IapManager.IAP_TYPE.SUBCRIPTION)
        {
			IndicatorPopup popup = Singleton<PopupManager>.Instance.ShowIndicatorPopup(this.gameObject);

            Singleton<IapManager>.Instance.Purchase(item, popup.gameObject
				, OnPurchaseResult
			);
        }
		else if (item.iapKey == IapManager.IAP_VIDEO_REWARD) {

			// Network is checked before ad readiness, so an offline user gets the network message
			// rather than the not-ready message.
			if (false == NetworkReachability.IsNetworkAvailable()) {
				Singleton<PopupManager>.Instance.ShowAlertPopup(this.gameObject, Localization.Get("alert_msg_network_not_available"), null, true);
				return;
			}

			if (Singleton<AdsRxManager>.Instance.IsRewardVideoReady()) {
				Singleton<AdsRxManager>.Instance.ShowAds(AdsRxKey);
                tableView.UpdateList();
			} else {
				Singleton<PopupManager>.Instance.ShowAlertPopup(this.gameObject, Localization.Get("alert_msg_advertising_not_ready"), null, true);
			}
		}
		else if(IapManager.IAP_TYPE.COIN == item.type )
		{
            // TryPayJewel decides which alert appears. Jewels are paid through PayJewel only when
            // Yes is pressed, and coins are added only if its callback reports success. Example:
            // price 1000 and amount 50000 fill the message with 1,000 and 50,000, because N0 adds
            // group separators.
            if(Singleton<GameManager>.Instance.TryPayJewel((ulong)item.price))
            {
                string sMsg = string.Format(Localization.Get("alert_msg_pay_jewel_for_coin"), item.price.ToString("N0"), item.amount.ToString("N0"));
                Singleton<PopupManager>.Instance.ShowAlertPopup(null,  sMsg, new PopupManager.ButtonData[]{
                    new PopupManager.ButtonData(Localization.Get("No"), delegate (AlertPopup alertBox) {
					}),
                    new PopupManager.ButtonData(Localization.Get("Yes"), delegate(AlertPopup alertBox) {
                        Singleton<GameManager>.Instance.PayJewel((ulong)item.price, (bool success) => {
                            if(success) {
                                Singleton<GameManager>.Instance.UserDataRP.rpCoin.Value += item.amount;
                            }
                        });
                    }, "btn_notice-bg03") }, true);
            }
            else
            {
                // If TryPayJewel returns false, Yes opens the jewel popup instead and No only
                // closes the alert.
                Singleton<PopupManager>.Instance.ShowAlertPopup(null,  Localization.Get("alert_msg_not_enough_jewel"), new PopupManager.ButtonData[]{
                    new PopupManager.ButtonData(Localization.Get("No"), delegate (AlertPopup alertBox) {
                        }),
                    new PopupManager.ButtonData(Localization.Get("Yes"), delegate(AlertPopup alertBox) {
                        Singleton<PopupManager>.Instance.ShowJewelPopup(null);
                    }, "btn_notice-bg03") }, true);
            }
        }
    }

	private void OnPurchaseResult(string iapID, bool success ) 
	{
        // The table is refreshed whatever the purchase outcome.
        tableView.UpdateList();
	}

    void LateTableViewUpdate()
    {
        tableView.UpdateList();
    }
    #endregion // 이벤트 처리

    #region TableView.IDataDelegate
    public int TableCellHeightForIndex(TableView tableView, int index)
    {
        // Subscription items get 146-high cells and the subscription prefab, while all other items
        // get 80 and the coin prefab. The height and prefab choices must stay in step for each
        // index.
        List<IapManager.PurchaseItem> listItems = Singleton<IapManager>.Instance.ListCoinItems;
        IapManager.PurchaseItem item = listItems[index];
        if(IapManager.IAP_TYPE.SUBCRIPTION == item.type)
        {
            return 146;
        }

        return 80;
    }

    public GameObject GetTableCellPrefab(TableView tableView, int index)
    {
        List<IapManager.PurchaseItem> listItems = Singleton<IapManager>.Instance.ListCoinItems;
        IapManager.PurchaseItem item = listItems[index];
        if(IapManager.IAP_TYPE.SUBCRIPTION == item.type)
        {
            return Resources.Load("Prefabs_Cell/CellShopSubscription") as GameObject;
        }

        return Resources.Load("Prefabs_Cell/CellShopCoin") as GameObject;
    }

    public void TableCellAtIndex(TableView tableView, GameObject cellObject, int index, bool selected)
    {
        List<IapManager.PurchaseItem> listItems = Singleton<IapManager>.Instance.ListCoinItems;
        IapManager.PurchaseItem item = listItems[index];

        CellShopBase cellItem = cellObject.GetComponent<CellShopBase>();
        if (null == cellItem)
        {
            return;
        }

        cellItem.onSelectedItem = OnSelectedItem;
        // Passes the same item that was looked up above.
        cellItem.SetIapItem(index, Singleton<IapManager>.Instance.ListCoinItems[index]);

		if (item.iapKey == IapManager.IAP_VIDEO_REWARD) {
			// Only the video reward cell is enabled or disabled, according to the current ad
			// readiness.
			cellItem.EnableRewardVideo(Singleton<AdsRxManager>.Instance.IsRewardVideoReady () ? true : false);
		}
    }

    public int NumberOfCellsInTableView(TableView tableView)
    {
		// Returns 0 while the IapManager instance or its list is null, so the table stays empty
		// instead of throwing.
		if (null == Singleton<IapManager>.Instance)
			return 0;

		List<IapManager.PurchaseItem> listItems = Singleton<IapManager>.Instance.ListCoinItems;
        return null == listItems ? 0 : listItems.Count;
    }
    #endregion // TableView.IDataDelegate
}
