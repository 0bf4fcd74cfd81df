/*
 * Fills one row of a music list from a MusicData and turns the row's buttons and toggles into
 * actions. SetMusicData first caches whether the song counts as mania music, then hands off to the
 * base class. UpdateUI combines that flag with the song's source type, lock costs, subscription
 * state and play history. From these it picks the title layout, the one visible action button, the
 * lock status and the row's colors. Click and toggle handlers report back through onAction with
 * the cell index. The like and unlike toggles also send a vote to the server and redraw the row
 * when it succeeds.
 */
using UnityEngine;

public class CellMusic : CellBase
{
	public UISprite		spriteCrown;
	public UISprite		spriteUnlockCrown;
	public UISprite		spriteStarBG;
	public UISprite		spriteKeyHole;
	public UISprite		spriteEffectBG;
	public UISprite		spriteMusicBG;
	public UISprite		spriteStar;
	public UILabel		labelStarNum;
	public UILabel		labelStarNumBack;
	public UILabel		labelTitle;
	public UILabel		labelTitleCustom;
	public UILabel		labelSource;
	public UILabel		labelDuration;
    public UIToggle     toggleFavorite;
    public UIButton     buttonDelete;
    public UIToggle     toggleLike;
    public UIToggle     toggleUnlike;
    public UIButton     buttonReady;
	public UIButton		buttonCoin;
	public UIButton		buttonJewel;
	public UIButton		buttonAds;
	public UIButton		buttonLevel;
	public UIButton		buttonSubscritionReady;
	public UILabel		labelJewelAmount;
	public UILabel		labelCoinAmount;
	public UILabel		labelLockLevel;
	public UILabel		labelStrokeJewelAmount;
	public UILabel		labelStrokeCoinAmount;
	public UILabel		labelStrokeLockLevel;
	public UILabel		labelStrokeAds;

    /// <summary>
    /// Tint shared by the effect background, star count, crowns and most background sprites.
    /// UpdateUI overwrites it from the source type and keeps the previous value for any source type
    /// it does not list.
    /// </summary>
    public Color        colorEffect = Color.white;

	/// <summary>
	/// Lock means the song still has to be bought or earned. Unlock means it is playable but has no
	/// plays (or no plays and no stars). Open means it has been played or has stars.
	/// </summary>
	private enum StatusLock
	{
		Unknown = 0,
		Lock,
		Unlock,
		Open,
	}

	/// <summary>
	/// Recomputed on every UpdateUI. Each branch of the lock check assigns it before the sprite and
	/// crown steps read it.
	/// </summary>
	private StatusLock	statusLock = StatusLock.Unknown;
	private bool		isManiaMusic = false;

	override protected void Start()
	{
		base.Start();
	}

	override public void SetMusicData(int cellIndex, MusicData musicData, bool deleteAble, bool focusCell)
	{
		if( SourceType.Custom == musicData.sourceType )
		{
			// A song counts as mania when its single-note seconds value is at or below the config
			// threshold. Custom songs take that value from their custom data; others from the
			// MusicData itself.
			isManiaMusic = (GameConfig.CONST_MANIA_SINGLE_NOTE_SECOND >= musicData.customMusicData.nsec) ? true : false;
		}
		else
		{
			isManiaMusic = (GameConfig.CONST_MANIA_SINGLE_NOTE_SECOND >= musicData.singleNoteSecond) ? true : false;
		}

		base.SetMusicData(cellIndex, musicData, deleteAble, focusCell);
	}

	override public void UpdateUI()
	{
		base.UpdateUI();

		#region Set Color

        // 곡 버블(줄) 색 구분
        if (SourceType.Default == musicData.sourceType || SourceType.Server == musicData.sourceType)
        {
            // Default and server songs share one tint, while custom and search songs each get
            // their own.
            colorEffect = Util.ColorHex(0xFFAA03FFul);
        }
        else if (SourceType.Custom == musicData.sourceType)
        {
            colorEffect = Util.ColorHex(0x4590FFFFul);
        }
        else if (SourceType.Search == musicData.sourceType)
        {
            colorEffect = Util.ColorHex(0x967AFFFFul);
        }

		#endregion

		// Title
		if(SourceType.Default == musicData.sourceType || SourceType.Server == musicData.sourceType)
		{
			labelTitle.enabled = true;
			labelTitleCustom.enabled = false;
			labelSource.enabled = false;

			// 이름 색 나누기
			string title = musicData.GetTitle ();

			// A title such as "Artist-Song-Live" splits into three parts. The first part and the
			// rest, rejoined with dashes as "Song-Live", are wrapped in two NGUI color tags. A
			// title with no dash is shown unchanged.
			string [] names = title.Split( '-' );
			if (2 <= names.Length)
			{
				string DarkName = string.Join ("-", names, 1, names.Length - 1);
				labelTitle.text = string.Format("[c][005992]{0}[616161]-{1}[/c]", names[0], DarkName);
			}

			else
			{
				labelTitle.text = musicData.GetTitle ();
			}

		}
		else if(SourceType.Custom == musicData.sourceType)
		{
			labelTitle.enabled = false;
			labelTitleCustom.enabled = true;
			labelSource.enabled = true;
			labelTitleCustom.text = musicData.GetTitle();
			labelTitleCustom.overflowMethod = UILabel.Overflow.ClampContent;
			labelTitleCustom.overflowEllipsis = true;
			// The source line prefers the custom data's source name and falls back to the song's
			// first URL when the name is null or empty.
			string sourceName = musicData.GetCustomMusicData(true).sname;
			if( null == sourceName || 0 >= sourceName.Length )
			{
				if( 0 < musicData.urls.Count )
				{
					sourceName = musicData.urls[0];
				}
			}
			if( null != sourceName && 0 < sourceName.Length )
			{
				try
				{
					// The source is reduced to host plus path and query. A bare "/" path has
					// length 1 and is dropped, so only the host shows. A string the Uri
					// constructor rejects, such as one without a scheme, leaves the label empty.
					System.Uri		uri = new System.Uri(sourceName);
					sourceName = uri.Host;
					if( 1 < uri.PathAndQuery.Length )
					{
						sourceName += uri.PathAndQuery;
					}
				}
				catch(System.Exception)
				{
					sourceName = string.Empty;
				}
			}
			labelSource.text = sourceName;
		}
		else
		{
			labelTitle.enabled = true;
			labelTitleCustom.enabled = false;
			labelSource.enabled = false;
			labelTitle.text = musicData.GetTitle();
		}

		// Duration
		if(null == musicData.midiFileInfo)
		{
			// Songs with parsed MIDI info show its total length, truncated to whole seconds; other
			// songs use the stored duration.
			labelDuration.text = Util.SecondToTimeString(musicData.duration);
		}
		else
		{
			labelDuration.text = Util.SecondToTimeString((int)(musicData.midiFileInfo.fTotalSecs));
		}

        // Every action button is hidden first, so only the one the lock check below turns on stays
        // visible.
        buttonReady.gameObject.SetActive(false);
		buttonSubscritionReady.gameObject.SetActive(false);
		buttonCoin.gameObject.SetActive(false);
		buttonJewel.gameObject.SetActive(false);
		buttonAds.gameObject.SetActive(false);
		buttonLevel.gameObject.SetActive(false);

		if(null != buttonDelete)
		{
			buttonDelete.gameObject.SetActive(deleteAble);
		}

		if(null != toggleFavorite)
		{
			toggleFavorite.value = musicData.GetFavorite();
		}

		// Vote toggles and their counts appear only for custom songs. Each count label is the
		// first UILabel found under its toggle, inactive children included.
		if(SourceType.Custom == musicData.sourceType)
		{
			if(null != toggleLike)
			{
				toggleLike.gameObject.SetActive(true);
				toggleLike.value = musicData.GetLike();
				UILabel		labelLike = toggleLike.gameObject.GetComponentInChildren<UILabel>(true);
				if(null != labelLike)
				{
					labelLike.text = Util.To3DigitString(musicData.customMusicData.like_cnt);
				}
			}

			if(null != toggleUnlike)
			{
				toggleUnlike.gameObject.SetActive(true);
				toggleUnlike.value = musicData.GetUnlike();
				UILabel		labelUnlike = toggleUnlike.gameObject.GetComponentInChildren<UILabel>(true);
				if(null != labelUnlike)
				{
					labelUnlike.text = Util.To3DigitString(musicData.customMusicData.unlike_cnt);
				}
			}
		}
		else
		{
			if(null != toggleLike)
			{
				toggleLike.gameObject.SetActive(false);
			}

			if(null != toggleUnlike)
			{
				toggleUnlike.gameObject.SetActive(false);
			}
		}

		int					userLevel = (int)(Singleton<GameManager>.Instance.UserData.level);
		GameManager.UnlockType	searchUnlockState;
		// IsUnlockMusicData also fills searchUnlockState, which later picks the background sprite.
		// A song it reports as unlocked skips the lock branch even when IsLock is true.
		bool				bUnlockSearchSite = Singleton<GameManager>.Instance.IsUnlockMusicData(musicData, out searchUnlockState);

		if(false == bUnlockSearchSite
			&& true == musicData.IsLock())
		{
			bool	bIsSubscription = Singleton<GameManager>.Instance.UserDataRP.rpSubscription.Value;
			if( !bIsSubscription )
			{
				// A locked song without a subscription hides the star badge and shows one unlock
				// button in priority order: level requirement, then jewels, then coins, then ads.
				// A level 3 user on a song with lockLevel 5 and lockJewel 10 sees only the level
				// button.
				statusLock = StatusLock.Lock;
				spriteStar.gameObject.SetActive(false);
				labelStarNum.enabled = false;
				labelStarNumBack.enabled = false;

				if( userLevel < musicData.lockLevel )
				{
					buttonLevel.gameObject.SetActive(true);
					labelLockLevel.text = string.Format(Localization.Get("Requires level {0}"), musicData.lockLevel);
				}
				else if( 0 < musicData.lockJewel )
				{
					buttonJewel.gameObject.SetActive(true);
					labelJewelAmount.text = string.Format("x{0}", musicData.lockJewel);
				}
				else if( 0 < musicData.lockCoin )
				{
					buttonCoin.gameObject.SetActive(true);
					labelCoinAmount.text = string.Format("x{0}", musicData.lockCoin);
				}
				else if( musicData.lockAds )
				{
					buttonAds.gameObject.SetActive(true);
				}
			}
			else
			{
				// With a subscription the locked song becomes playable through the subscription
				// ready button. The cost that would otherwise apply still appears on a stroke
				// label, picked in the same priority order.
				if (musicData.playCount <= 0)
				{
					statusLock = StatusLock.Unlock;
					spriteStar.gameObject.SetActive(false);
					labelStarNum.enabled = false;
					labelStarNumBack.enabled = false;
				}
				else
				{
					statusLock = StatusLock.Open;
					spriteStar.gameObject.SetActive((0 < musicData.bestStarCount) ? true : false);
					labelStarNum.enabled = (0 < musicData.bestStarCount) ? true : false;
					labelStarNumBack.enabled = (0 < musicData.bestStarCount) ? true : false;
				}
				buttonSubscritionReady.gameObject.SetActive(true);

				labelStrokeJewelAmount.gameObject.SetActive(false);
				labelStrokeCoinAmount.gameObject.SetActive(false);
				labelStrokeLockLevel.gameObject.SetActive(false);
				labelStrokeAds.gameObject.SetActive(false);

				if( userLevel < musicData.lockLevel )
				{
					labelStrokeLockLevel.gameObject.SetActive(true);
					labelStrokeLockLevel.text = string.Format(Localization.Get("Requires level {0}"), musicData.lockLevel);
				}
				else if( 0 < musicData.lockJewel )
				{
					labelStrokeJewelAmount.gameObject.SetActive(true);
					labelStrokeJewelAmount.text = string.Format("x{0}", musicData.lockJewel);
				}
				else if( 0 < musicData.lockCoin )
				{
					labelStrokeCoinAmount.gameObject.SetActive(true);
					labelStrokeCoinAmount.text = string.Format("x{0}", musicData.lockCoin);
				}
				else if( musicData.lockAds )
				{
					labelStrokeAds.gameObject.SetActive(true);
				}
			}
		}
		else
		{
			// An unlocked song is Unlock only when it has neither stars nor plays, and Open
			// otherwise. The star badge shows only when bestStarCount is positive.
			if(musicData.bestStarCount <= 0 && musicData.playCount <= 0)
			{
				statusLock = StatusLock.Unlock;
				spriteStar.gameObject.SetActive(false);
				labelStarNum.enabled = false;
				labelStarNumBack.enabled = false;
			}
			else
			{
				statusLock = StatusLock.Open;
				spriteStar.gameObject.SetActive((0 < musicData.bestStarCount) ? true : false);
				labelStarNum.enabled = (0 < musicData.bestStarCount) ? true : false;
				labelStarNumBack.enabled = (0 < musicData.bestStarCount) ? true : false;
			}
            buttonReady.gameObject.SetActive(true);
		}

		#region Set sprite color & img name
		// Locked rows use the lock background in the row tint. Rows unlocked through the search
		// list use gradient sprites left white. All other rows use plain sprites in the row tint.
		if(StatusLock.Lock == statusLock)
		{
			spriteStarBG.spriteName = "img_list_lock_bg";
			spriteStarBG.MakePixelPerfect();
			spriteStarBG.color = colorEffect;
		}
		else
		{
			if(GameManager.UnlockType.ExistSearchList == searchUnlockState)
			{
				if(StatusLock.Unlock == statusLock)
				{
					spriteStarBG.spriteName = "img_list_unlock_gtad-bg";
				}
				else if(StatusLock.Open == statusLock)
				{
					spriteStarBG.spriteName = "img_list_open_grad-bg";
				}
				spriteStarBG.MakePixelPerfect();
				spriteStarBG.color = Color.white;
			}
			else
			{
				if(StatusLock.Unlock == statusLock)
				{
					spriteStarBG.spriteName = "img_list_unlock_bg";
				}
				else if(StatusLock.Open == statusLock)
				{
					spriteStarBG.spriteName = "img_list_open_bg-2";
				}
				spriteStarBG.MakePixelPerfect();
				spriteStarBG.color = colorEffect;
			}
		}
		#endregion

		// The effect background always takes the tint at half alpha, but the mania check below
		// decides whether it is shown.
		spriteEffectBG.MakePixelPerfect();
		spriteEffectBG.color = colorEffect;
		spriteEffectBG.alpha = 0.5f;
		labelStarNum.color = colorEffect;
		labelStarNumBack.effectColor = colorEffect;
		spriteKeyHole.enabled = (StatusLock.Lock == statusLock) ? true : false;

		// Non-mania songs hide the effect background and both crowns. Mania songs show the full
		// crown once Open, the unlock crown while Unlock, and neither while Lock.
		if(false == isManiaMusic)
		{
			spriteEffectBG.enabled = false;
			spriteCrown.enabled = false;
			spriteUnlockCrown.enabled = false;
		}
		else
		{
			spriteEffectBG.enabled = true;
			if(StatusLock.Open == statusLock)
			{
				spriteCrown.enabled = true;
				spriteCrown.color = colorEffect;
				spriteUnlockCrown.enabled = false;
			}
			else if(StatusLock.Unlock == statusLock)
			{
				spriteUnlockCrown.enabled = true;
				float	h, s, v;
				// The unlock crown keeps the row color's hue and value but halves its saturation;
				// a saturation of 0.8 becomes 0.4.
				Color.RGBToHSV(colorEffect, out h, out s, out v);
				spriteUnlockCrown.color = Color.HSVToRGB(h, s * 0.5f, v);
				spriteCrown.enabled = false;
			}
			else
			{
				spriteUnlockCrown.enabled = false;
				spriteCrown.enabled = false;
			}
		}

		if(spriteStar.gameObject.activeSelf)
		{
			labelStarNum.text = musicData.bestStarCount.ToString();
			labelStarNumBack.text = musicData.bestStarCount.ToString();

			// The badge grows with the star count up to 10, since stepValue is min(1, stars/10).
			// At 5 stars stepValue is 0.5, which gives star scale 0.75, label scale 0.9 and font
			// size 50. At 10 or more stars it reaches full scale and size 55.
			float	stepValue = Mathf.Min(1.0f, (float)musicData.bestStarCount / 10.0f);

			Color	labelColor = Color.Lerp(new Color(1.0f, 0.82f, 0.31f), new Color(1.0f, 1.0f, 0.67f), stepValue);
			float	starScaleValue = Mathf.Lerp(0.5f, 1.0f, stepValue);
			float	labelScaleValue = Mathf.Lerp(0.8f, 1.0f, stepValue);

			labelStarNumBack.color = labelColor;
			spriteStar.transform.localScale = new Vector3(starScaleValue, starScaleValue, 1.0f);
			labelStarNum.transform.localScale = new Vector3(labelScaleValue, labelScaleValue, 1.0f);
			int labelFontSize = (int)Mathf.Lerp(45, 55, stepValue);
			labelStarNum.fontSize = labelFontSize;
			labelStarNumBack.fontSize = labelFontSize;
		}
	}

	override public void OnClickCell()
	{
		base.OnClickCell();
	}

	/// <summary>
	/// Only a real change is stored and reported, so a toggle value equal to the saved favorite
	/// sends nothing. With no onAction listener the model is not updated at all.
	/// </summary>
	public void OnToggleFavorite(UIToggle toggle)
	{
		if(null != onAction)
		{
			if(musicData.GetFavorite() != toggle.value)
			{
				musicData.SetFavorite(toggle.value);
				onAction.Invoke(cellIndex, this, (toggle.value == true) ? Action.FavoriteOn : Action.FavoriteOff);
			}
		}
	}

	public void OnClickDownload()
	{
		if(null != onAction)
		{
			onAction.Invoke(cellIndex, this, Action.Download);
		}
	}

	public void OnClickDelete()
	{
		if(null != onAction)
		{
			onAction.Invoke(cellIndex, this, Action.Delete);
		}
	}

	/// <summary>
	/// Changes the like state of a custom song and sends the vote. Without network, the toggle
	/// reverts and an alert is shown before the model changes. Otherwise the model takes the new
	/// value, but the toggle is set back at once and only shows the new value after the server call
	/// succeeds. On failure both model flags are restored.
	/// </summary>
	public void OnToggleLike(UIToggle toggle)
	{
		if(null != onAction)
		{
			// 이전 상태를 보관해 둔다
			bool	prevIsLike = musicData.GetLike();
			bool	prevIsUnlike = musicData.GetUnlike();

			// 상태가 바꼈는지 체크
			if(prevIsLike != toggle.value)
			{
				if( !NetworkReachability.IsNetworkAvailable() )
				{
					toggleLike.value = prevIsLike;
					Singleton<PopupManager>.Instance.ShowAlertPopup(null, Localization.Get("alert_msg_network_not_available"));
					return;
				}

				// 여기서 바뀌니 바뀌기전 체크를 해야 함
				// 적용시키고 실패하면 롤백 Copy, Paste, Revert
				musicData.SetLike(toggle.value);
				toggleLike.value = prevIsLike;
			}

			// 서버
			int			likeChange = 0;
			int			unlikeChange = 0;
			if(prevIsLike != musicData.GetLike())
			{
				if(musicData.GetLike())
				{
					likeChange = 1;
				}
				else
				{
					likeChange = -1;
				}
			}
			if(prevIsUnlike != musicData.GetUnlike())
			{
				if(musicData.GetUnlike())
				{
					unlikeChange = 1;
				}
				else
				{
					unlikeChange = -1;
				}
			}
			onAction.Invoke(cellIndex, this, Action.Like);
			Singleton<ServerApiManager>.Instance.SendCustomMidiVote(gameObject, musicData.customMusicData.skey, likeChange, unlikeChange, Singleton<GameManager>.Instance.UserData.flagCode,
				delegate(bool bSuccessed, System.Net.HttpStatusCode httpStatusCode)
				{
					if(bSuccessed)
					{
						// On success, the local counts are shifted by the same deltas that were
						// sent, and the row is redrawn.
						musicData.customMusicData.like_cnt = musicData.customMusicData.like_cnt + likeChange;
						toggleLike.value = musicData.GetLike();
						musicData.customMusicData.unlike_cnt = musicData.customMusicData.unlike_cnt + unlikeChange;
						toggleUnlike.value = musicData.GetUnlike();
						UpdateUI();
					}
					else
					{
						musicData.SetLike(prevIsLike);
						musicData.SetUnlike(prevIsUnlike);
					}
				}
			);
		}
	}

	/// <summary>
	/// Handles the unlike flag the same way OnToggleLike handles the like flag: the same network
	/// check, revert-until-success, delta computation and server call.
	/// </summary>
	public void OnToggleUnlike(UIToggle toggle)
	{
		if(null != onAction)
		{
			// 이전 상태를 보관해 둔다
			bool	prevIsLike = musicData.GetLike();
			bool	prevIsUnlike = musicData.GetUnlike();

			// 상태가 바꼈는지 체크
			if(prevIsUnlike != toggle.value)
			{
				if( !NetworkReachability.IsNetworkAvailable() )
				{
					toggleUnlike.value = prevIsUnlike;
					Singleton<PopupManager>.Instance.ShowAlertPopup(null, Localization.Get("alert_msg_network_not_available"));
					return;
				}

				// 여기서 바뀌니 바뀌기전 체크를 해야 함
				// 적용시키고 실패하면 롤백 Copy, Paste, Revert
				musicData.SetUnlike(toggle.value);
				toggleUnlike.value = prevIsUnlike;
			}

			// 서버
			int			likeChange = 0;
			int			unlikeChange = 0;
			if(prevIsLike != musicData.GetLike())
			{
				if(musicData.GetLike())
				{
					likeChange = 1;
				}
				else
				{
					likeChange = -1;
				}
			}
			if(prevIsUnlike != musicData.GetUnlike())
			{
				if(musicData.GetUnlike())
				{
					unlikeChange = 1;
				}
				else
				{
					unlikeChange = -1;
				}
			}
			onAction.Invoke(cellIndex, this, Action.Like);
			Singleton<ServerApiManager>.Instance.SendCustomMidiVote(gameObject, musicData.customMusicData.skey, likeChange, unlikeChange, Singleton<GameManager>.Instance.UserData.flagCode,
				delegate(bool bSuccessed, System.Net.HttpStatusCode httpStatusCode)
				{
					if(bSuccessed)
					{
						musicData.customMusicData.like_cnt = musicData.customMusicData.like_cnt + likeChange;
						toggleLike.value = musicData.GetLike();
						musicData.customMusicData.unlike_cnt = musicData.customMusicData.unlike_cnt + unlikeChange;
						toggleUnlike.value = musicData.GetUnlike();
						UpdateUI();
					}
					else
					{
						musicData.SetLike(prevIsLike);
						musicData.SetUnlike(prevIsUnlike);
					}
				}
			);
		}
	}

	public void OnActionGameReady()
	{
		if(null != onAction)
		{
			onAction.Invoke(cellIndex, this, Action.GameReady);
		}
	}

	/// <summary>
	/// Both ready buttons report the same GameReady action.
	/// </summary>
	public void OnActionSubscriptionGameReady()
	{
		if(null != onAction)
		{
			onAction.Invoke(cellIndex, this, Action.GameReady);
		}
	}

	public void OnActionUnlockCoin()
	{
		if(null != onAction)
		{
			onAction.Invoke(cellIndex, this, Action.UnlockCoin);
		}
	}

	public void OnActionUnlockJewel()
	{
		if(null != onAction)
		{
			onAction.Invoke(cellIndex, this, Action.UnlockJewel);
		}
	}

	public void OnActionUnlockAds()
	{
		if(null != onAction)
		{
			onAction.Invoke(cellIndex, this, Action.UnlockAds);
		}
	}

	public void OnActionUnableLockLevel()
	{
		if(null != onAction)
		{
			onAction.Invoke(cellIndex, this, Action.UnableLockLevel);
		}
	}

	/// <summary>
	/// Returns the collider on the music background sprite, or null when that sprite is not
	/// assigned.
	/// </summary>
	override public BoxCollider GetBoxCollider()
	{
		if (null == spriteMusicBG)
		{
			return null;
		}
		return spriteMusicBG.GetComponent<BoxCollider>();
	}

	/// <summary>
	/// Called by NGUI on a language change, so localized text such as the level requirement is
	/// rebuilt.
	/// </summary>
	void OnLocalize()
	{
		UpdateUI();
	}
}
