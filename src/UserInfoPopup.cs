/*
 * Shows the player's level, experience progress, currencies, download slots and subscription
 * status in a popup. Start fills the static values once through UpdateUI and then, if the
 * subscription label exists, subscribes to the subscription flag. Each value of that flag toggles
 * the expiry label and the album section and resizes the box to match. The leaderboard and
 * add-slot buttons call out to the game manager and the lobby controller; after a slot purchase
 * succeeds, the display is refreshed again by UpdateUI.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx;
using SA.Common.Models;
using SA.Common.Pattern;


public class UserInfoPopup : TunesPianoBasePopup
{
	public UIWidget widgetBox;	
	public UIWidget widgetLevelAndAsset;
	public GameObject objectMyAlbum;

	public UILabel labelSubscriptInfo;

	public UILabel labelLevel;
	public UILabel labelBonusScore;
	public UISlider sliderExp;
	public UILabel labelExp;
	public UILabel labelJewel;
	public UILabel labelCoin;
	public UILabel labelDisc;
	public UILabel labelDownloadSlot;
	public UILabel labelDownloadSlotJewelPrice;


	public override void Start()
	{
		base.Start();

		UpdateUI();

		if (null != labelSubscriptInfo)
			InitReactiveProperty();
	}

	public void OnClose()
	{
		ClosePopup();
	}

	private void InitReactiveProperty()
	{
		// AddTo(this) ties the subscription to this component's lifetime. A UniRx ReactiveProperty
		// also pushes its current value at once, so the layout is set on open.
		Singleton<GameManager>.Instance.UserDataRP.rpSubscription.Subscribe(v => OnSubscription(v)).AddTo(this); 
	}

	private void OnSubscription(bool isSubscription)
	{
		if (true == isSubscription)
		{
			labelSubscriptInfo.gameObject.SetActive(true);

			// The stored subscription time is converted to local time and shown as year, month and
			// day, for example "2. 3. 4" style numbers without zero padding.
			DateTime dt = TimeZone.CurrentTimeZone.ToLocalTime(Singleton<GameManager>.Instance.UserData.dateTimeSubscription); 

			string strDate = dt.Year + ". " + dt.Month + ". " + dt.Day; 
			string strText = string.Empty;
 			// A zero Ticks value means no expiry date is stored, so the plain subscription title
 			// is shown instead.
 			if(0 < strDate.Length && 0 < Singleton<GameManager>.Instance.UserData.dateTimeSubscription.Ticks)
 				strText = string.Format(Localization.Get("Premium Monthly Subscription Expire {0}"), "(" + strDate + ")");
 			else 
 				strText = Localization.Get("Premium Monthly Subscription");

			labelSubscriptInfo.text = strText;

			if (null != objectMyAlbum)
			{
				objectMyAlbum.SetActive(false);
				// Hiding the album section shrinks the box from 760 to 600; both sizes apply only
				// when objectMyAlbum is assigned.
				widgetBox.height = 600;
			}
		}
		else
		{
			labelSubscriptInfo.gameObject.SetActive(false);
			
			if (null != objectMyAlbum)
			{
				objectMyAlbum.SetActive(true);
				widgetBox.height = 760;
			}
		}

	}

	private void UpdateUI()
	{
		UserData userData = Singleton<GameManager>.Instance.UserData;		
		// The level is recalculated from experience first, so the label and progress bar below use
		// the current level.
		userData.UpdateLevel();		

		labelLevel.text = string.Format("Lv.{0}", userData.level.ToString());
		labelBonusScore.text = string.Format("({0} {1}%)", Localization.Get("Bonus Score"), userData.BonusScorePercent().ToString());

		// At or above the maximum level the bar is shown full, since no next threshold is used.
		if (GameConfig.MAX_LEVEL <= (int)userData.level)
		{
			sliderExp.value = 1.0f;
			labelExp.text = Localization.Get("MaxLevel");
		}
		else
		{
			ulong startExp = Singleton<GameManager>.Instance.UserData.GetExp((int)userData.level);
			ulong nextExp = Singleton<GameManager>.Instance.UserData.GetExp((int)userData.level + 1);
			// Progress is measured within the current level. With start 1000, next 1500 and total
			// experience 1200, the label shows 200 / 500 and the slider shows 0.4.
			ulong exp = (ulong)userData.exp - startExp;
			ulong nextNeedExp = nextExp - startExp;

			sliderExp.value = exp * 1.0f / nextNeedExp;
			labelExp.text = string.Format("{0} / {1}",exp.ToString("N0"), nextNeedExp.ToString("N0"));
		}

		if (null != labelJewel)
		{
			labelJewel.text = userData.jewel.ToString("N0");
		}

		if (null != labelCoin)
		{
			labelCoin.text = userData.coin.ToString("N0");
		}

		if (null != labelDisc)
		{
			labelDisc.text = userData.disc.ToString("N0");
		}

		List<MusicData> listMusicDownload = Singleton<MusicDataManager>.Instance.ListMusicDataSearch;
		// Only entries of type Music count toward used slots; the total comes from the reactive
		// slot count.
		List<MusicData> listMusic = listMusicDownload.FindAll(data => data.musicDataType == MusicDataType.Music);

		if (null != labelDownloadSlot)
		{
			labelDownloadSlot.text = string.Format("{0}  {1} / {2}", Localization.Get("Download Slot"), listMusic.Count.ToString("N0"), Singleton<GameManager>.Instance.UserDataRP.rpSlotDownload.Value.ToString("N0"));
			labelDownloadSlotJewelPrice.text = string.Format("x {0}",  GameConfig.CONST_PRICE_DOWNLOAD_SLOT.ToString("N0"));
		}
	}


	public void OnClickLeaderboard()
	{
		// The leaderboard UI opens after submission whether or not it succeeded.
		Singleton<GameManager>.Instance.SumitLeaderBoardScores(true, delegate(bool success) {
			SA.Common.Pattern.Singleton<UM_GameServiceManager>.Instance.ShowLeaderBoardsUI();
		});
	}


	public void OnClickAddDownloadSlot()
	{
		// Index -1 and a null cell mark a request that comes from no list cell; the display
		// refreshes only on success.
		LobbyController.Instance.OnActionMusicData(AlbumType.Search, -1, null, CellBase.Action.AddSlot, delegate(bool success) {
			if (success)
				UpdateUI();
		});
	}
}
