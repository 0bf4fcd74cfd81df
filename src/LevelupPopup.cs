/*
 * Level-up popup. SetResultData works out the coin, disc and jewel rewards for every level gained,
 * shows only the non-zero amounts and any unlock notices, and stacks the visible rows vertically.
 * Taking the reward, by button, close or Escape, closes the popup and then adds the amounts to the
 * user data, multiplied by ScaleReward. SetResultData must run before the reward is taken, or all
 * three amounts stay 0.
 */
using UnityEngine;
using UniRx;
using System.Collections.Generic;
using System;

public class LevelupPopup : TunesPianoBasePopup
{
	public UILabel lebelLevel;
	public UILabel labelLevelupReward;
	public GameObject objectAmountReward;

	public UILabel lebelRewardJewel;
	public UILabel lebelRewardCoin;
	public UILabel lebelRewardDisc;
	public UILabel labelRewardUnlockCustomTap;
	public UILabel labelRewardUnlockSong;
	
	public UILabel labelButton;

	public ParticleSystem[] particleSystems;
	private ResultData resultData;
	
	private int takeJewel		= 0;
	private int takeCoin		= 0;
	private int takeDisc		= 0;
	private int unlockMusic		= 0;
	
	public override void Start()
	{
		base.Start();
		// Particles start as soon as the popup starts, whatever the result data holds.
		EmitParticle();
	}

	// Update is called once per frame
	protected override void Update() 
	{
		// Escape key
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			OnClickTakeReward();
		}
	}
	
	public void OnClose()
	{
		OnClickTakeReward ();
	}
	
	public void OnClickTakeReward()
	{
		// Closes first, then credits the stored amounts.
		ClosePopup();
		
		if (0 < takeJewel) 
		{
			Singleton<GameManager>.Instance.UserDataRP.rpJewel.Value += (ulong)(takeJewel * Singleton<GameManager>.Instance.ScaleReward);
		}
		if (0 < takeCoin) 
		{
			Singleton<GameManager>.Instance.UserDataRP.rpCoin.Value += (ulong)(takeCoin * Singleton<GameManager>.Instance.ScaleReward);
		}
		if (0 < takeDisc) 
		{
			Singleton<GameManager>.Instance.UserDataRP.rpDisc.Value += (ulong)(takeDisc * Singleton<GameManager>.Instance.ScaleReward);
		}
	}
	
	void GetJewelRewaed(out int jewel, out int coin, out int disc)
	{
		jewel = 0;
		coin = 0;
		disc = 0;
		
		// The upper end is the stored user level, not resultData.NextLevel. prevLevel is clamped
		// to at least 1.
		int nowLevel 	= (int)Singleton<GameManager>.Instance.UserData.level;
		int prevLevel 	= System.Math.Max(1, nowLevel-resultData.IncLevel);
		
		// Each newly reached level adds (level - 1) * 80 coins, plus discs and jewels by tier.
		// Levels up to 5 add none; up to 10, 1 disc; up to 20, 1 jewel and 1 disc; up to 30, 2 of
		// each; up to 50, 3 jewels and 5 discs; above that, 5 jewels and 10 discs. Example: going
		// from 9 to 11 gives 720 + 800 = 1520 coins, 2 discs and 1 jewel.
		for(int level = prevLevel+1; level <= nowLevel; level++)
		{
			if(level > 0) coin 		+= (level-1) * 80;
			
			if(5 >= level)			continue;
			else if(10 >= level)	disc	+= 1;
			else if(20 >= level)	{ jewel	+= 1;					disc	+= 1; }
			else if(30 >= level)	{ jewel	+= 2;					disc	+= 2; }
			else if(50 >= level)	{ jewel	+= 3;					disc 	+= 5; }
			else					{ jewel	+= 5;					disc 	+= 10; }
		}
		
	}
	
	public void SetResultData(ResultData resultData)
	{
		this.resultData = resultData;

		lebelLevel.text = this.resultData.NextLevel.ToString();
		
		//Get Rewards
		int visibleAmountCount = 0;
		GetJewelRewaed(out takeJewel, out takeCoin, out takeDisc);
		
		if (null != lebelRewardJewel)
		{
			if (0 < takeJewel)
			{
				lebelRewardJewel.gameObject.SetActive(true);
				// Visible amounts line up left to right, 150 apart, in jewel, coin, disc order.
				lebelRewardJewel.transform.localPosition = new Vector3(visibleAmountCount * 150f, 0f, 0f);
				
				lebelRewardJewel.text = "x "+takeJewel.ToString("N0");
				visibleAmountCount++;
			}
			else
			{
				lebelRewardJewel.gameObject.SetActive(false);
			}
		}
		
		if (null != lebelRewardCoin)
		{
			if (0 < takeCoin)
			{
				lebelRewardCoin.gameObject.SetActive(true);
				lebelRewardCoin.transform.localPosition = new Vector3(visibleAmountCount * 150f, 0f, 0f);
				
				lebelRewardCoin.text = "x "+takeCoin.ToString("N0");
				visibleAmountCount++;
			}
			else
			{
				lebelRewardCoin.gameObject.SetActive(false);
			}
		}
		
		if (null != lebelRewardDisc)
		{
			if (0 < takeDisc)
			{
				lebelRewardDisc.gameObject.SetActive(true);
				lebelRewardDisc.transform.localPosition = new Vector3(visibleAmountCount * 150f, 0f, 0f);
				
				lebelRewardDisc.text = "x "+takeDisc.ToString("N0");
				visibleAmountCount++;
			}
			else
			{
				lebelRewardDisc.gameObject.SetActive(false);
			}
		}

		// Shifts the container so the row is centred. Three amounts at 0, 150 and 300, with the
		// container at -150, end up at -150, 0 and 150.
		objectAmountReward.transform.localPosition = new Vector3((visibleAmountCount-1) * -75f, 52f, 0f);

		List<Transform> visibleList = new List<Transform>();
		if(0 < takeJewel || 0 < takeDisc || 0 < takeCoin)
		{
			visibleList.Add(objectAmountReward.transform);
		}

		if (null != labelRewardUnlockCustomTap)
		{
			int nowLevel 	= (int)Singleton<GameManager>.Instance.UserData.level;
			int prevLevel 	= System.Math.Max(1, nowLevel - this.resultData.IncLevel);

			// Shown only when this level-up crosses the unlock level, meaning prevLevel is below
			// it and nowLevel is at or above it.
			if(GameConfig.CONST_LEVEL_UNLOCK_CUSTOM_LIST <= nowLevel && GameConfig.CONST_LEVEL_UNLOCK_CUSTOM_LIST > prevLevel)
			{
				labelRewardUnlockCustomTap.gameObject.SetActive(true);
				visibleList.Add(labelRewardUnlockCustomTap.transform);
			}
			else
			{
				labelRewardUnlockCustomTap.gameObject.SetActive(false);
			}
		}
		

		if (null != labelRewardUnlockSong)
        {
			unlockMusic = this.resultData.ListUnlockMusic.Count;
			if(0 < unlockMusic)
			{
				labelRewardUnlockSong.gameObject.SetActive(true);
				visibleList.Add(labelRewardUnlockSong.transform);
			}
			else
			{
				labelRewardUnlockSong.gameObject.SetActive(false);
			}
		}

		// With nothing to list, the reward heading is hidden and the button's localization key
		// changes to "Ok".
		if(0 >= visibleList.Count)
		{
			labelLevelupReward.gameObject.SetActive(false);
			labelButton.GetComponent<UILocalize>().key = "Ok";
		}

		// Rows are placed 60 apart and centred on 24. With three rows they get 84, 24 and -36; a
		// single row gets 24.
		float posY = 24 + (visibleList.Count-1) * 30;
		foreach(Transform child in visibleList)
		{
			Vector3 prevPos = child.localPosition;
			child.localPosition = new Vector3(prevPos.x, posY, prevPos.z);
			
			posY -= 60;
		}

		Singleton<AudioManager>.Instance.PlayEffectSound(AudioManager.RES_TYPE.CHEER);
	}
	
	
	public void EmitParticle()
	{
		foreach(ParticleSystem ps in particleSystems)
		{
			ps.Play();
		}   
	}
}
