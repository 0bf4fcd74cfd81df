/*
 * Popup that wraps a loading indicator. SetIndicatorVisiable shows or hides both the background
 * sprite and the Indicator, skipping whichever one is unassigned.
 */
using UnityEngine;
using UniRx;

public class IndicatorPopup : TunesPianoBasePopup
{
	public UISprite spriteIndicatorBG;
	public Indicator indicator;
	
	public override void Start()
	{
		base.Start();
	}
	
	protected override void Update()
	{
		
	}
	
	public void Close()
	{
		ClosePopup();
	}
	
	public void SetIndicatorVisiable(bool visiable)
	{
		if (null != spriteIndicatorBG)
		{
			spriteIndicatorBG.enabled = visiable;
		}
		
		if (null != indicator)
		{
			indicator.SetIndicatorVisiable(visiable);
		}
	}
}
