/*
 * Shows the continue-play offer after a stopped game and reports the player's choice through
 * onContinue when the popup closes. Start picks the jewel-paid or the subscription continue
 * button, locks the lobby with ActiveContinueUI(true) and subscribes to reward-video events.
 * ClosePopup releases that lock and passes continueValue, which stays false unless a paid or
 * subscription continue succeeds. The indicator's timeout closes the popup as a decline unless a
 * button press has already set forceStop, and a finished reward video for this popup's key grants
 * one jewel.
 */
using UnityEngine;
using System;
using UniRx;
using UniRx.Triggers;

#pragma warning disable 0219
#pragma warning disable 0414
#pragma warning disable 0108

public class ContinueGamePopup : TunesPianoBasePopup
{
	/// <summary>
	/// Receives true only after a paid or subscription continue; a timeout or the close button
	/// passes false.
	/// </summary>
	public delegate void OnContinue( bool continuePlay );

	public Indicator indicator = null;

	public GameObject objectStars = null;
	public UISprite[] spritesStarOn;
	public GameObject objectStarsNum = null;
	public UILabel labelStarNum = null;
	public UILabel labelJewelAmount = null;
	public UILabel labelNoticeMessage = null;
	public UIButton buttonContinue = null;
	public UIButton buttonSubscriptionContinue = null;
	public UIButton buttonFreeDiamondUsingAds = null;
    public OnContinue onContinue = null;

	/// <summary>
	/// Value handed to onContinue on close; set to true only by a successful jewel payment or the
	/// subscription button.
	/// </summary>
	bool continueValue = false;
	/// <summary>
	/// Set once a button stops the indicator, so a later timeout callback does not close the popup.
	/// </summary>
	bool forceStop = false;
    bool finishedRewardVideo = false; 
    /// <summary>
    /// Passed to ShowAds and compared against the key reported by the ad events, so rewards for
    /// videos started elsewhere are ignored.
    /// </summary>
    const string AdsRxKey = "continue_game_take_jewel";

	//
	public override void Start()
	{
		base.Start();

		// 다이아몬드 지불 수량 표시
		this.labelJewelAmount.text = "x " + GameConfig.CONST_PRICE_DIAMOND_CONTINUE_PLAY.ToString( "N0" );

        UpdateAdsButton();

		// 기본 액션
		bool nowSubscription = GameManager.Instance.UserDataRP.rpSubscription.Value;
		// Subscribers get a continue button that needs no payment; everyone else gets the
		// jewel-priced one.
		if ( !nowSubscription )
		{
			this.buttonContinue.gameObject.SetActive( true );
			this.buttonSubscriptionContinue.gameObject.SetActive( false );
		}
		else
		{
			this.buttonContinue.gameObject.SetActive( false );
			this.buttonSubscriptionContinue.gameObject.SetActive( true );
		}

		// 로비에게 이걸 만들동안 조작을 못하도록 막는다.
		LobbyController.Instance.ActiveContinueUI( true );

        // Subscriptions are tied to this popup's GameObject through AddTo, so they are disposed
        // when it is destroyed.
        InitAdsRx();
	}

    private void InitAdsRx()
    {
        // 보상형 비디오가 준비되면 표시에 대한 갱신이 필요하다.
        Singleton<AdsRxManager>.Instance.rpChangeStateRewardVideo
                                 .Subscribe( v => 
                                    {
                                        UpdateAdsButton();
                                    })
                                 .AddTo( gameObject );

        // 한다이아몬드 보상을 받는다.
        Singleton<AdsRxManager>.Instance.rpSuccessedRewardVideo
                                 .Subscribe( v => 
                                    {
                                        if ( AdsRxKey == v )
                                        {
                                            // Grants one jewel only for videos started with this
                                            // popup's key; the button is refreshed because the ad
                                            // may no longer be ready.
                                            GameManager.Instance.UserDataRP.rpJewel.Value += 1;
                                            UpdateAdsButton();
                                        }
                                    })
                                 .AddTo( gameObject );

        Singleton<AdsRxManager>.Instance.rpFailedRewardVideo
                                 .Subscribe( v => 
                                    {
                                        if ( AdsRxKey == v )
                                        {
                                            UpdateAdsButton();
                                        }
                                    })
                                 .AddTo( gameObject );
    }

	public void OnClose()
	{
		this.ClosePopup();
	}

	public override   void ClosePopup()
	{
        // Releases the lobby lock taken in Start before notifying the caller, so every close path,
        // timeout included, restores lobby input.
        LobbyController.Instance.ActiveContinueUI( false );

		if ( null != this.onContinue )
		{
			this.onContinue( this.continueValue );
		}

		base.ClosePopup();
	}

	// 이어서 하기를 할때 다음 별이 몇초 후에 발생하는지 알려준다.
	public void SetContinueInfo( int starStep, double playTimeMidi, double nextStarStepTime, double fCurSpeedRate )
	{
		// 초 단위로 나타내야 하므로 초단위로 바꾼다.
		double remainTime = nextStarStepTime - playTimeMidi;
		// Dividing by the speed rate turns MIDI time into real seconds, and adding 0.95 before
		// truncating rounds up any fraction above 0.05: 3.2 seconds at rate 1 gives 4.15, shown as
		// 4; at rate 2 it gives 2.55, shown as 2.
		int remainTimeSec = (int)(remainTime / fCurSpeedRate + 0.95); // 소수점 존재시 반올림

        if ( null != this.labelNoticeMessage )
        {
            this.labelNoticeMessage.text = string.Format( Localization.Get( "message_continue_for_next_star" ), remainTimeSec.ToString() );
        }

        // 현재 몇개의 스타인지
        if ( 5 >= starStep || null == this.objectStarsNum )
        {
            if ( null != this.objectStars )      this.objectStars.SetActive( true );
		    if ( null != this.objectStarsNum )   this.objectStarsNum.SetActive( false );

		    // Up to five stars are drawn as sprites, so starStep 3 turns on sprites 0 to 2 and
		    // hides the rest; higher counts also land here when objectStarsNum is not set.
		    for ( int i = 0; i < this.spritesStarOn.Length; i++ )
		    {
			    this.spritesStarOn[i].gameObject.SetActive( starStep > i ? true : false );
		    }
        }
        else
        {
            if ( null != this.objectStars )      this.objectStars.SetActive( false );
		    if ( null != this.objectStarsNum )   this.objectStarsNum.SetActive( true );

            // Above five stars a single label shows the count, so starStep 7 reads x7.
            this.labelStarNum.text = "x" + starStep.ToString();
        }
	}

	public void OnTimeoutIndicator()
	{
		// A timeout counts as declining, since continueValue is still false at that point.
		if ( false == this.forceStop )
		{
			this.OnClose();
		}
	}

    private void UpdateAdsButton()
    {
        // Runs at start and on every ad state change, so the free-jewel button is clickable only
        // while a reward video is ready.
        this.buttonFreeDiamondUsingAds.isEnabled = Singleton<AdsRxManager>.Instance.IsRewardVideoReady() ? true : false;
    }

	public void OnClickContinue()
	{
		// The countdown is stopped first so the confirmation dialog can stay open without the
		// timeout closing the popup.
		this.forceStop = true;
		this.indicator.Stop();

        Singleton<PopupManager>.Instance.ShowAlertPopup( this.gameObject, 
                                                         string.Format( Localization.Get( "alert_msg_pay_jewel_for_continue_play" ), GameConfig.CONST_PRICE_DIAMOND_CONTINUE_PLAY.ToString( "N0" ) ), 
														 new PopupManager.ButtonData[]
														 {
															 new PopupManager.ButtonData( Localization.Get( "No" ),   (AlertPopup alertBox) => 
															 {
																 this.continueValue = false;
															 }),
															 new PopupManager.ButtonData( Localization.Get( "Yes" ),  (AlertPopup alertBox) => 
															 {
																 Singleton<GameManager>.Instance.PayJewel( GameConfig.CONST_PRICE_DIAMOND_CONTINUE_PLAY, (bool success) => 
																 {
																	// If payment fails the popup stays open with
																	// continueValue unchanged; the No button only keeps
																	// continueValue false.
																	if ( success )
																	{
																		 this.continueValue = success;
																		 this.ClosePopup();
																	}
																 });
															 }, "btn_notice-bg03")
														 } );
	}

	public void OnClickSubscriptionContinue()
	{
		this.continueValue = true;
		this.ClosePopup();
	}

	public void OnClickFreeDiamond()
	{
		this.forceStop = true;
		this.indicator.Stop();

		// Network and ad readiness are checked before ShowAds; either failure shows an alert and
		// leaves the popup open with the countdown already stopped.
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
    }
}
