/*
 * Disc shop popup that lists the offers from IapManager.ListDiscItems in a TableView, acting as
 * its data delegate, and keeps an animated counter in step with the user's disc total. Selecting a
 * cell routes by item: subscriptions go through an in-app purchase, the video-reward entry plays a
 * reward ad worth two discs, and disc items are bought with coins after a confirmation dialog.
 * Subscribed users see a subscription sprite in place of the list and title. Ad events refresh the
 * list half a second later so the video cell follows whether an ad is ready.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UniRx;
using UniRx.Triggers;

#pragma warning disable 0219
#pragma warning disable 0414
#pragma warning disable 0108

public class DiscPopup : TunesPianoBasePopup, TableView.IDataDelegate
{
	#region UI 정의
	public UIScrollView scrollView = null;
	public TableView tableView = null;
	public UISprite spriteNowSubscription = null;
	public UILabel labelTitleInfo = null;
	public DigitLabelAnimator labelAnimatorTitleInfo = null;
	#endregion

    bool finishedRewardVideo = false; 
    /// <summary>
    /// Passed to ShowAds and used to filter the success and failure events, so only videos started
    /// from this popup add discs.
    /// </summary>
    const string AdsRxKey = "disk_popup_take_disk";


	public override void Start()
	{
		base.Start();

		this.tableView.dataDelegate = this;
		// The delegate is assigned before ReloadData, since the table gets its rows from the
		// delegate methods of this class.
		this.tableView.ReloadData();

		// ResetValue sets the counter straight to the current total; later changes go through
		// SetValue in the subscription below.
		this.labelAnimatorTitleInfo.ResetValue( (long)GameManager.Instance.UserDataRP.rpDisc.Value );
		
		GameManager.Instance.UserDataRP.rpDisc
			                           .Subscribe( ( v ) => 
										{ 
											this.labelAnimatorTitleInfo.SetValue( (long)v );
										} )
		                               .AddTo( gameObject );

		// 구독 정보를 표시한다.
		this.UpdateSubscript();
		// Every change of subscription state reruns UpdateSubscript, so buying a subscription from
		// this popup hides the list without reopening it.
		GameManager.Instance.UserDataRP.rpSubscription
			                           .Subscribe( ( nowSubscription ) => 
										{ 
											this.UpdateSubscript();
										} )
		                               .AddTo( gameObject );

        InitAdsRx();
	}

    private void InitAdsRx()
    {
        // 보상형 비디오가 준비되면 표시에 대한 갱신이 필요하다.
        Singleton<AdsRxManager>.Instance.rpChangeStateRewardVideo
                                 .Subscribe( v => 
                                    {
                                        // Invoke finds the method by its name string, so renaming
                                        // LateTableViewUpdate means this call no longer reaches
                                        // it; the half-second delay defers the list refresh.
                                        Invoke( "LateTableViewUpdate", 0.5f );
                                    })
                                 .AddTo( gameObject );

        // 디스크 2개의 보상을 받는다.
        Singleton<AdsRxManager>.Instance.rpSuccessedRewardVideo
                                 .Subscribe( v => 
                                    {
                                        if ( AdsRxKey == v )
                                        {
                                            // Two discs for each completed video started with this
                                            // popup's key.
                                            GameManager.Instance.UserDataRP.rpDisc.Value += 2;
                                            Invoke( "LateTableViewUpdate", 0.5f );
                                        }
                                    })
                                 .AddTo( gameObject );

        Singleton<AdsRxManager>.Instance.rpFailedRewardVideo
                                 .Subscribe( v => 
                                    {
                                        if ( AdsRxKey == v )
                                        {
                                            Invoke( "LateTableViewUpdate", 0.5f );
                                        }
                                    })
                                 .AddTo( gameObject );
    }


	public void OnClose()
	{
		this.ClosePopup();
	}

	private void UpdateSubscript()
	{
		// 팝업에 구독으로 적용 상태를 업데이트 한다.
		bool nowSubscription = GameManager.Instance.UserDataRP.rpSubscription.Value;
		// When subscribed, the shop list and title are hidden and only the subscription sprite
		// shows; otherwise the reverse.
		if ( nowSubscription )
		{
			this.spriteNowSubscription.gameObject.SetActive( true );
			this.scrollView.gameObject.SetActive( false );
			this.labelTitleInfo.gameObject.SetActive( false );
		}
		else
		{
			this.spriteNowSubscription.gameObject.SetActive( false );
			this.scrollView.gameObject.SetActive( true );
			this.labelTitleInfo.gameObject.SetActive( true );
		}
	}

	public void OnSelectedItem( IapManager.PurchaseItem item )
	{
		// 구독 때문에 일단 구독 타입을 예외 처리한다.
		if ( IapManager.IAP_TYPE.SUBCRIPTION == item.type )
		{
			// 구매 예정 표시 팝업
			IndicatorPopup indicator = Singleton<PopupManager>.Instance.ShowIndicatorPopup( this.gameObject );
			
			// OnPurchaseResult ignores the id and the outcome and only refreshes the list.
			Singleton<IapManager>.Instance.Purchase( item, indicator.gameObject, this.OnPurchaseResult );
		}
        // 광고 보기는 iapKey로 예외 처리한다. 즉, 판매 형태가 아니다.
        else if ( IapManager.IAP_VIDEO_REWARD == item.iapKey )
        {
			// Without network or a ready video, an alert is shown and nothing else happens.
			if ( false == NetworkReachability.IsNetworkAvailable() )
			{
				Singleton<PopupManager>.Instance.ShowAlertPopup( this.gameObject, Localization.Get( "alert_msg_network_not_available" ), null );
				return;
			}

			if ( false == Singleton<AdsRxManager>.Instance.IsRewardVideoReady() )
			{
				Singleton<PopupManager>.Instance.ShowAlertPopup( this.gameObject, Localization.Get( "alert_msg_advertising_not_ready" ), null );
				return;
			}

            Singleton<AdsRxManager>.Instance.ShowAds( AdsRxKey );
            // Refreshes right away; the ad events refresh again half a second after the ad state
            // changes.
            this.tableView.UpdateList();
        }
        else if ( IapManager.IAP_TYPE.DISC == item.type )
		{
			// The result of TryPayCoin picks between the confirmation dialog and the
			// not-enough-coins dialog; discs are added only when the later PayCoin call reports
			// success.
			if ( true == Singleton<GameManager>.Instance.TryPayCoin( (ulong)item.price ) )
			{
				string message = string.Format( Localization.Get( "alert_msg_pay_coin_for_disc" ), item.price.ToString( "N0" ), item.amount.ToString( "N0" ) );
                Singleton<PopupManager>.Instance.ShowAlertPopup( null, message, 
																 new PopupManager.ButtonData[]
																 {
																	 new PopupManager.ButtonData( Localization.Get( "No" ),  (AlertPopup alertBox) => 
																	 {
																	 }),
																	 new PopupManager.ButtonData( Localization.Get( "Yes" ), (AlertPopup alertBox) => 
																	 {
																		 // item.amount discs are added inside the success
																		 // callback, so a failed payment adds nothing.
																		 Singleton<GameManager>.Instance.PayCoin( (ulong)item.price, (bool success) => { if ( success ) {
                                                                                         Singleton<GameManager>.Instance.UserDataRP.rpDisc.Value += item.amount; }; });
																	 }, "btn_notice-bg03")
																 } );

			}
			else
			{
                Singleton<PopupManager>.Instance.ShowAlertPopup( null, Localization.Get( "alert_msg_not_enough_coin" ), 
																 new PopupManager.ButtonData[]
																 {
																	 new PopupManager.ButtonData( Localization.Get( "No" ),  (AlertPopup alertBox) => 
																	 {
																	 }),
																	 new PopupManager.ButtonData( Localization.Get( "Yes" ), (AlertPopup alertBox) => 
																	 {
																		// Yes opens the coin shop popup; No does nothing.
																		Singleton<PopupManager>.Instance.ShowCoinPopup( null );	
																	 }, "btn_notice-bg03")
																 } );
			}
		}
    }

	private void OnPurchaseResult( string iapID, bool success )
	{
		// Success and failure both refresh the list, so the cells redraw after any purchase
		// attempt.
		this.tableView.UpdateList();
	}

    private void LateTableViewUpdate()
    {
        this.tableView.UpdateList();
    }

	// table view delegation
	public int TableCellHeightForIndex( TableView tableView, int index )
	{
        List<IapManager.PurchaseItem> items = Singleton<IapManager>.Instance.ListDiscItems;
        IapManager.PurchaseItem item = items[ index ];

		// 구독 때문에 예외 조건이 발생
		if ( IapManager.IAP_TYPE.SUBCRIPTION == item.type )
		{
			// Subscription cells are 146 high and every other item is 80.
			return 146;
		}

		return 80;
	}
    
	public GameObject GetTableCellPrefab( TableView tableView, int index )
	{
        List<IapManager.PurchaseItem> items = Singleton<IapManager>.Instance.ListDiscItems;
        IapManager.PurchaseItem item = items[ index ];

		// 구독 때문에 예외 조건이 발생
		if ( IapManager.IAP_TYPE.SUBCRIPTION == item.type )
		{
			string resPathSubscription = "Prefabs_Cell/CellShopSubscription";

			// Cell prefabs are loaded from Resources by path; if the path is not found the as cast
			// yields null.
			return Resources.Load( resPathSubscription ) as GameObject;
		}

		string resPath = "Prefabs_Cell/CellShopDisc";
	
		return Resources.Load( resPath ) as GameObject;
	}
	
	public void TableCellAtIndex( TableView tableView, GameObject cellObject, int index, bool selected )
	{
		List<IapManager.PurchaseItem> items = Singleton<IapManager>.Instance.ListDiscItems;
        IapManager.PurchaseItem item = items[ index ];

        CellShopBase cell = cellObject.GetComponent<CellShopBase>();
		if ( null == cell ) return;

		// Clicks on every cell are routed to OnSelectedItem.
		cell.onSelectedItem = this.OnSelectedItem;
   
		// base shop
       	cell.SetIapItem( index, Singleton<IapManager>.Instance.ListDiscItems[ index ] );

        // 비디오 광고의 경우는 예외 처리 한다.
        if ( IapManager.IAP_VIDEO_REWARD == item.iapKey )
        {
            // Only the video entry is enabled or disabled by ad readiness, which is what the
            // delayed refresh updates.
            cell.EnableRewardVideo( ( Singleton<AdsRxManager>.Instance.IsRewardVideoReady() ) ? true : false );
        }
	}
	
	public int NumberOfCellsInTableView( TableView tableView )
	{
		// Returns 0 when IapManager has no instance or no list, which gives an empty table.
		if ( null == Singleton<IapManager>.Instance ) return 0;

		List<IapManager.PurchaseItem> items = Singleton<IapManager>.Instance.ListDiscItems;
		return ( null == items ? 0 : items.Count );
	}
}
