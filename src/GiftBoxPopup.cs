/*
 * Gift box reward popup. SetResultData rolls one reward for each box received. The first click, or
 * Escape, plays the Spine "open" animation and slides the earned jewel, disc and coin icons into a
 * centred row. A second click adds the totals to the user data, multiplied by
 * GameManager.ScaleReward, and closes the popup. The openBox flag carries the popup from the first
 * stage to the second.
 */
using UnityEngine;
using UniRx;
using System;
using System.Security.Cryptography;
using GooglePlayGames;

public class GiftBoxPopup : TunesPianoBasePopup
{
	public Spine.Unity.SkeletonAnimation skeletonAnimation;
	public UIButton buttonGiftbox;
	public UILabel labelGiftboxAmount;
	
	public GameObject objectJewel;
	public GameObject objectCoin;
	public GameObject objectDisc;
	public UILabel labelRewardJewel;
	public UILabel labelRewardCoin;
	public UILabel labelRewardDisc;
	
	/// <summary>
	/// Stays false until the first click has revealed the rewards. After that, the next click
	/// credits them and closes the popup.
	/// </summary>
	bool openBox = false;
	/// <summary>
	/// Counts how many of the three reward kinds are non-zero, from 0 to 3. It is used to centre
	/// the icon row.
	/// </summary>
	int takeKindCount = 0;
	private int takeJewel;
	private int takeDisc;
	private int takeCoin;

	private int takeGiftboxCount;

	public override void Start()
	{
		base.Start();
		
		// Hooks the Spine state callbacks. OnEndSpine uses the End callback to re-enable the box
		// button once "open" finishes.
		skeletonAnimation.state.Start += OnStartSpine;
		skeletonAnimation.state.End += OnEndSpine;
		skeletonAnimation.state.Event += OnEventSpine;
		skeletonAnimation.state.Complete += OnCompleteSpine;
	}

	public void OnClose()
	{
		ClosePopup();
	}
	
	protected override void Update()
	{
		// Escape key
		if (Input.GetKeyDown(KeyCode.Escape))
		{
            // Escape goes through the same two stages as a click: the first press opens the box,
            // and the next one credits the rewards and closes.
            OnClickGiftBox();
		}
	}

	public void SetResultData(ResultData resultData)
	{
		bool subscription = Singleton<GameManager>.Instance.UserDataRP.rpSubscription.Value;

		this.takeGiftboxCount = resultData.TakeGiftbox;
		labelGiftboxAmount.text = "x "+ takeGiftboxCount.ToString("N0");

		// Each box is rolled separately and added to the running totals. The totals are not reset
		// here, so a second call adds to the first.
		for(int i = 0 ; i < takeGiftboxCount; i++)
		{
			int randomReward = 0;
			if(!subscription)
			{
				randomReward = UnityEngine.Random.Range(0, 100);
			}
			else
			{
				// Subscribers roll 0 to 91, so the disc branch (97 and up) is never reached. Their
				// odds become 2 in 92 for a jewel and 90 in 92 for coins.
				randomReward = UnityEngine.Random.Range(0, 92); 
			}

	        if (2 > randomReward) // 2%
	        {
				this.takeJewel ++;
	    	}
	        else if (97 > randomReward) // 95%
	        {
				this.takeCoin += 50;
	        }
	        else // 3%
	        {
				this.takeDisc ++;
	        }  
    	}

		// Example: 1 jewel, 0 discs and 150 coins give a count of 2.
		takeKindCount = (0 < takeJewel ? 1 : 0) + (0 < takeDisc ? 1 : 0) + (0 < takeCoin ? 1 : 0);
	}

	public void OnClickGiftBox()
	{
		if(openBox == false)
		{
			skeletonAnimation.state.ClearTrack (0);
			var entry = skeletonAnimation.state.SetAnimation (0, "open", false);
			entry.TimeScale = 1f;

			// Icons are placed 200 apart and centred on 0, in jewel, disc, coin order. With 3
			// kinds they land at -200, 0 and 200; with 2 at -100 and 100; with 1 at 0.
			float startPosX = (takeKindCount-1) * -100f;

			if (0 < takeJewel) 
			{
				objectJewel.SetActive(true);
				TweenPosition twP = objectJewel.GetComponent<TweenPosition>();

				// Restarts the tween from its beginning and changes only the target x. The y comes
				// from the tween's existing target.
				twP.ResetToBeginning();
				twP.to = new Vector3(startPosX, twP.to.y, 0);
				twP.PlayForward();

				startPosX += 200;

				labelRewardJewel.text = "x "+takeJewel.ToString("N0");
			}

			if (0 < takeDisc) 
			{
				objectDisc.SetActive(true);
				TweenPosition twP = objectDisc.GetComponent<TweenPosition>();
				
				twP.ResetToBeginning();
				twP.to = new Vector3(startPosX, twP.to.y, 0);
				twP.PlayForward();
				
				startPosX += 200;
				
				labelRewardDisc.text = "x "+takeDisc.ToString("N0");
			}

			if (0 < takeCoin) 
			{
				objectCoin.SetActive(true);
				TweenPosition twP = objectCoin.GetComponent<TweenPosition>();
				
				twP.ResetToBeginning();
				twP.to = new Vector3(startPosX, twP.to.y, 0);
				twP.PlayForward();
				
				startPosX += 200;
				
				labelRewardCoin.text = "x "+takeCoin.ToString("N0");
			}

			this.openBox = true;
			Singleton<AudioManager>.Instance.PlayEffectSound(AudioManager.RES_TYPE.OPEN_GIFTBOX);
		}
		else
		{
			buttonGiftbox.enabled = false;

			if (0 < takeJewel) 
			{
				// Each total is multiplied by ScaleReward, cast to ulong and added to the reactive
				// value, which notifies its subscribers.
				Singleton<GameManager>.Instance.UserDataRP.rpJewel.Value += (ulong)(takeJewel * Singleton<GameManager>.Instance.ScaleReward);
			}
			if (0 < takeDisc) 
			{
				Singleton<GameManager>.Instance.UserDataRP.rpDisc.Value += (ulong)(takeDisc * Singleton<GameManager>.Instance.ScaleReward);
			}
			if (0 < takeCoin) 
			{
				Singleton<GameManager>.Instance.UserDataRP.rpCoin.Value += (ulong)(takeCoin * Singleton<GameManager>.Instance.ScaleReward);
			}

			OnClose();
		}
	}

	#region Spine Event

	void OnStartSpine(Spine.AnimationState state, int trackIndex)
	{
		var entry = state.GetCurrent(trackIndex);
				
		if( entry.Animation.Name == "rockingly" )
		{
		}
		else if( entry.Animation.Name == "open" )
		{
		}
	}
		
	void OnEndSpine(Spine.AnimationState state, int trackIndex)
	{
		var entry = state.GetCurrent(trackIndex);
				
		if( entry.Animation.Name == "rockingly" )
		{
						
		}
		else if( entry.Animation.Name == "open" )
		{
			// Re-enables the gift box button when the entry for the "open" animation ends.
			buttonGiftbox.enabled = true;
		}
	}
	
	void OnCompleteSpine(Spine.AnimationState state, int trackIndex, int loopCount)
	{
		var entry = state.GetCurrent(trackIndex);
				
		if( entry.Animation.Name == "rockingly" )
		{
		}
		else if( entry.Animation.Name == "open" )
		{
		}
	}

	void OnEventSpine(Spine.AnimationState state, int trackIndex, Spine.Event e)
	{
				
	}
				
	#endregion
}
