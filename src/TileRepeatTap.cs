/*
 * Tile that must be tapped tileData.actionCount times, with a label showing how many taps remain.
 * Each tap makes a tap effect at the hit point and pulses the tile's scale. When PlayTouch
 * succeeds for that tap's index, the tap also scores 10 with a popup. The last tap shows the
 * pressed sprite, marks the tile complete, resets the note's time and scroll scales to 1, and
 * starts the fly-off.
 */
using UnityEngine;

public class TileRepeatTap : Tile
{
	protected int tapCount;
	protected int tapMaxCount = 20;
	public UILabel labelTapCount;
	
	private bool completed;
	
	protected override void Start()
	{
		base.Start();
		
	}
	#region FUNC
	public override void Init( TileData tileData, double scrollPos, double scrollPerSec, float[] railPos )
	{
		base.Init( tileData, scrollPos, scrollPerSec, railPos );
		
		tapCount = 0;
		tapMaxCount = tileData.actionCount;
		
		completed = false;
		
		labelTapCount.enabled = true;
		labelTapCount.text = (tapMaxCount - tapCount).ToString();
	}
	
	public override bool IsCompleted()
	{
		return ( completed ) ? true : false;
	}
	
	#region TOUCH
	public override void TouchPress( TileTouchInfo touchInfo )
	{
		base.TouchPress( touchInfo );

		// Once the count is used up, further taps do nothing.
		if( tapCount >= tapMaxCount )
		{
			return;
		}

		Vector3 vtHitPoint = touchInfo.vtPressHitPoint;
		vtHitPoint = spriteTile.transform.InverseTransformPoint( vtHitPoint );

		
		TileRail.Instance.MakeTapEffect( spriteTile.gameObject, vtHitPoint );

		if( PlayTouch( tapCount ) )
		{
			long score = TakeScore( 10 );

			Vector3 from = vtHitPoint;
			Vector3 to = from;
			to.y += 50.0f;
			// Even taps put the popup at a random x from -300 to -180, and odd taps at 180 to 300,
			// so popups alternate sides; each popup rises 50.
			if( 0 == tapCount%2 )
			{
				from.x = UnityEngine.Random.Range( -300.0f, -180.0f );
				to.x = from.x;
			}
			else 
			{
				from.x = UnityEngine.Random.Range( 300.0f, 180.0f );
				to.x = from.x;
			}
			TileRail.Instance.MakeScoreEffect( spriteTile.gameObject, score, from, to );
		}

		TweenScale tweenScale = spriteTile.GetComponent<TweenScale>();
		if( null != tweenScale )
		{
			tweenScale.ResetToBeginning();
			tweenScale.PlayForward();
		}

		tapCount++;
		labelTapCount.text = (tapMaxCount - tapCount).ToString();

		// Completion fires on reaching the count exactly; the guard above keeps tapCount from
		// going past it.
		if( tapCount == tapMaxCount )
		{
			spriteTile.enabled = false;
			labelTapCount.enabled = false;
			spriteTilePress.enabled = true;

			SpriteAnimate sprite = spriteTilePress.GetComponent<SpriteAnimate>();
			sprite.Play();
			
			completed = true;

			tileData.timeScale = 1.0f;
			tileData.scrollScale = 1.0f;
			
			RunDisappearPressTile();
		}
	}
	#endregion
	#endregion
}
