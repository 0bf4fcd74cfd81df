/*
 * Hold note. A press records a scroll offset, so that as the rail scrolls, the pressed fill grows
 * from the touch point up to the tile's height. While touchPress is set, Update calls TouchMove
 * every frame; TouchMove and TouchIdle recompute pressPos and call UpdatePressSprite, which fires
 * and scores the dot effects the fill passes. Reaching full height ends the hold with the fly-off.
 * A release shows the fly-off or the long-press animation, then a popup with the score gathered
 * during the hold. Dots come from TileRail's pool and go back to it on Init, on the fly-off, or
 * when their fade ends.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

public class TileLong : Tile
{
    public UISprite spriteUnder;
    public UISprite spriteTileLongPress;
    public UISprite spriteGiftbox;

    /// <summary>
    /// Set on the first press and cleared only by Init, so each use of the tile can start one hold.
    /// </summary>
    private bool tapTile;
    /// <summary>
    /// The scroll position at which the fill height is zero; pressPos is the current scroll minus
    /// this value.
    /// </summary>
    private double pressBasePos;
    private double pressPos;
    /// <summary>
    /// Set on the first press, so IsCompleted turns true as soon as the hold starts, not when it
    /// reaches the end.
    /// </summary>
    private bool completed;
    /// <summary>
    /// Sum of the TakeScore results for one hold, shown by TouchRelease.
    /// </summary>
    private long addTotalScore;

    /// <summary>
    /// Dots not yet fired, in creation order, which runs upward along the tile.
    /// </summary>
    private List<GameObject> listDotEffect = new List<GameObject>();

	#region UNITY_FUNC
	protected override void Start()
	{
		base.Start();
	}
	
	private void Update()
	{
		// While the tile is held, progress is driven every frame even when no move event arrives.
		if( this.touchPress )
		{
			TouchMove( null );
		}
	}
	#endregion

	#region FUNC
	public override void Init( TileData tileData, double scrollPos, double scrollPerSec, float[] railPos )
	{
		base.Init( tileData, scrollPos, scrollPerSec, railPos );

		tapTile = false;
		touchPress = false;
		pressBasePos = 0.0;
		pressPos = 0.0;


        spriteTileLongPress.spriteName = "tile_long_press";
        spriteTileLongPress.height = 0;

        spriteUnder.enabled = true;

		completed = false;
		addTotalScore = 0;
		touchComplete = false;

		if( null != spriteGiftbox )
		{
			spriteGiftbox.enabled = tileData.haveGiftbox;
		}

		InitDotEffect();
	}

	private void InitDotEffect()
	{
		// Returns the dots from the previous use to the pool before new ones are made.
		for( int loop = 0 ; loop < listDotEffect.Count ; loop ++ )
		{
			TileEffect effect = listDotEffect[loop].GetComponent<TileEffect>();
			if( null != effect )
			{
				TileRail.Instance.RemoveInMemoryPool( effect.tileType, effect.gameObject  );
			}
		}

		listDotEffect.Clear();

		float noteHeight = TileRail.Instance.SingleNoteHeight;
		// Dots start at 1.5 note heights and repeat every note height. With noteHeight 100 and a
		// tile height of 420, dots sit at 150, 250 and 350; 450 ends the loop.
		float halfSingleNote = noteHeight + ( noteHeight / 2.0f );

		float tileHeight = spriteTile.height;

		for( float pos = halfSingleNote; pos < tileHeight; pos += noteHeight )
		{
			// A dot within half a note height of the top is pulled down to 50 below the top, and
			// the loop continues from there: with a tile height of 380, the third dot moves from
			// 350 to 330.
			if( noteHeight / 2.0f > Mathf.Abs( pos - tileHeight ) )
			{
				pos = tileHeight - 50.0f;
			}

			GameObject dotEffectObject = TileRail.Instance.MakeDotLightEffect( gameObject, new Vector3( 0.0f, pos, 0.0f ) );
			if( null != dotEffectObject )
			{
				listDotEffect.Add( dotEffectObject );

				TweenScale tweenScale = dotEffectObject.GetComponent<TweenScale>();
				TweenAlpha tweenAlpha = dotEffectObject.GetComponent<TweenAlpha>();
				// Each dot waits with its tweens off and rewound, at full alpha and half scale,
				// until the fill reaches it.
				if( null != tweenScale )
				{
					tweenScale.enabled = false;
					tweenScale.ResetToBeginning();
				}
				if( null != tweenAlpha )
				{
					tweenAlpha.enabled = false;
					tweenAlpha.ResetToBeginning();
				}

				UISprite sprite = dotEffectObject.GetComponent<UISprite>();
				sprite.alpha =  1.0f;
                sprite.transform.localScale = new Vector3(0.5f, 0.5f, 1.0f);
			}
		}
	} 

	private void UpdatePressSprite()
	{
        // The fill height is pressPos capped at the tile height, then truncated to int.
        double height = Math.Min(spriteTile.height, pressPos);
        spriteTileLongPress.height = (int)height;

		float noteHeight = TileRail.Instance.SingleNoteHeight;

		for( int loop = 0 ; loop < listDotEffect.Count ; loop ++ )
		{
			// A dot fires when the fill top is at or above it but less than one note height past
			// it. Because of the break, at most one dot fires per call. A dot the fill passes by a
			// note height or more in a single step stays in the list without firing.
			if( height >= listDotEffect[loop].transform.localPosition.y )
			{
				if( height - noteHeight < listDotEffect[loop].transform.localPosition.y )
				{
					GameObject dotEffectObject = listDotEffect[loop];
					TweenScale tweenScale = dotEffectObject.GetComponent<TweenScale>();
					TweenAlpha tweenAlpha = dotEffectObject.GetComponent<TweenAlpha>();
					// A tween starts only if it is currently off, so a dot that is already
					// animating is not restarted.
					if( null != tweenScale && false == tweenScale.enabled )
					{
						tweenScale.enabled =  true;
						tweenScale.ResetToBeginning();
						tweenScale.PlayForward();
					}

					if( null != tweenAlpha && false == tweenAlpha.enabled )
					{
						tweenAlpha.enabled =  true;
						tweenAlpha.ResetToBeginning();
						tweenAlpha.PlayForward();

						// When the fade finishes, the dot returns itself to the pool.
						tweenAlpha.SetOnFinished( new EventDelegate(()=>{
							TileEffect effect = dotEffectObject.GetComponent<TileEffect>();
							if( null != effect )
							{
								TileRail.Instance.RemoveInMemoryPool( effect.tileType, effect.gameObject  );
							}
						}) );
					}

					listDotEffect.RemoveAt( loop );
					// The dot leaves the list and moves under the upper effect anchor, so
					// RunDisappearPressTile no longer pools it; its own fade callback does that
					// instead.
					dotEffectObject.transform.parent = TileRail.Instance.upperEffectAnchor.transform;

					addTotalScore += TakeScore( 10 );

					break;
				}
			}
		}
	}
	
	public override bool IsCompleted()
	{
		return ( completed ) ? true : false;
	}
	
	#region TOUCH
	public override void TouchPress( TileTouchInfo touchInfo )
	{
		// Presses are ignored once the hold has reached the end.
		if( touchComplete )
		{
			return;
		}
		
		if( false == tapTile )
		{
			tapTile = true;
			touchPress = true;
			completed = true;

			spriteTileLongPress.enabled = true;

			Vector3 vtHitPoint = touchInfo.vtPressHitPoint;
			// Converts the hit point into the fill sprite's local space, so y is how far up the
			// tile the finger landed.
			vtHitPoint = spriteTileLongPress.transform.InverseTransformPoint( vtHitPoint );

			float add = 100.0f;
			// Puts the zero point the hit offset plus 100 behind the current scroll. With a hit at
			// y 40, after a further 200 of scroll the next TouchMove gives pressPos 340.
			pressBasePos = TileRail.Instance.scrollPosCurrent - vtHitPoint.y - add;
			pressPos = 0.0f;

			UpdatePressSprite();

			if( tileData.enablePlayTouch )
			{
				PlayTouch( 0 );
			}

            // The press itself scores 10, on top of the dots.
            addTotalScore += TakeScore( 10 );

			// Clearing the flag in TileData means the gift box is made only once for this note.
			if( tileData.haveGiftbox )
			{
				tileData.haveGiftbox = false;
				if( null != spriteGiftbox ) spriteGiftbox.enabled = false;
				TileRail.Instance.gameTopLayer.MakeGiftbox( (null != spriteGiftbox) ? spriteGiftbox.transform : transform );
			}

		}
	}
	
	public override void TouchMove( TileTouchInfo touchInfo )
	{
		if( touchComplete )
		{
			return;
		}
		
		pressPos = TileRail.Instance.scrollPosCurrent - pressBasePos;

				
		// Below full height the fill keeps growing. At or past it, the hold ends and the fly-off
		// starts, which also pools the remaining dots.
		if( spriteTile.height > pressPos )
		{
			UpdatePressSprite();
		}
		else
		{
			touchComplete = true;
				
			spriteTile.enabled = false;
			spriteUnder.enabled = false;
			spriteTileLongPress.enabled = false;
			spriteTilePress.enabled = true;
				
			RunDisappearPressTile();
		}
	}

	
	public override void TouchRelease( TileTouchInfo touchInfo )
	{
		// Clearing touchPress first stops Update from driving TouchMove.
		touchPress = false;
	
		if( false == touchComplete )
		{
			UpdatePressSprite();
		}

		if( false == touchComplete )
		{
			spriteTile.enabled = false;
			spriteUnder.enabled = false;
			spriteTileLongPress.height = spriteTile.height;

			// pressPos is the last value set by TouchMove or TouchIdle; release does not recompute
			// it. A short hold gets the fly-off unless the pressed sprite is already showing, and
			// a full one plays the long-press animation.
			if( spriteTile.height > pressPos )
			{
				if( false == spriteTilePress.enabled )
				{
					spriteTileLongPress.enabled = false;
					spriteTilePress.enabled = true;
					
					RunDisappearPressTile();
				}
			}
			else
			{
				SpriteAnimate sprite = spriteTileLongPress.GetComponent<SpriteAnimate>();
				sprite.Play();
			}
			
		}
        // The popup sits 100 above the top of the tile sprite, converted into the upper anchor's
        // space, and rises 50. It is shown on every release, including after the hold has
        // completed.
        Vector3 vtScorePosition = spriteTile.transform.TransformPoint(new Vector3(0f, spriteTile.height + 100f, 0f));
        vtScorePosition = TileRail.Instance.upperEffectAnchor.transform.InverseTransformPoint(vtScorePosition);


        Vector3 vtScoreFrom = vtScorePosition;
		Vector3 vtScoreTo = vtScoreFrom;
		vtScoreTo.y += 50.0f;
		
		GameObject scoreEffect = TileRail.Instance.MakeScoreEffect( TileRail.Instance.upperEffectAnchor, addTotalScore, vtScoreFrom, vtScoreTo );
		scoreEffect.transform.parent = TileRail.Instance.upperEffectAnchor.transform;
	}

	public override void TouchIdle( TileTouchInfo touchInfo )
	{
		// Updates progress like TouchMove, but without the touchComplete guard or the end-of-hold
		// check.
		pressPos = TileRail.Instance.scrollPosCurrent - pressBasePos;
		UpdatePressSprite();
	}

	protected override void RunDisappearPressTile()
	{
		// Returns every unfired dot to the pool before the base fly-off runs.
		for( int loop = 0 ; loop < listDotEffect.Count ; loop ++ )
		{
			TileEffect effect = listDotEffect[loop].GetComponent<TileEffect>();
			if( null != effect )
			{
				TileRail.Instance.RemoveInMemoryPool( effect.tileType, effect.gameObject );
			}
		}

		listDotEffect.Clear();

		base.RunDisappearPressTile();
	}
	#endregion
	#endregion
}
