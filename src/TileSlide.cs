/*
 * A slide tile that the player holds while the track scrolls. Slide tiles are chained through
 * prevSlideTileData and nextSlideTileData, and each one is skewed sideways by actionCount rail
 * spacings. Init shapes the sprites and lays dot effects along the slide, carrying on from the
 * spacing left over by the previous tile. After TouchPress records a base scroll position, Update
 * keeps calling TouchMove, so the press sprite fills with the scroll and each dot it passes plays
 * out and adds score. When the fill reaches the tile height, a held touch moves on to the next
 * tile with the score so far, and at the chain's end a score effect shows the total.
 */
using UnityEngine;
using System.Collections.Generic;
using System;


public class TileSlide : Tile
{
	public SkewSprite skewSpriteLine;
	public SkewSprite skewSpriteTileSlidePress;
	public bool flipVertical = false;
	SkewSprite skewSpriteTile 		= null;
	SkewSprite skewSpriteTilePress = null;

	/// <summary>
	/// How far above this tile's top the next dot would fall. The next chained tile starts its dots
	/// here, so spacing stays even across tiles. Example: height 500 and unit 120 give dots at 120,
	/// 240, 360 and 480, and a remainder of 100.
	/// </summary>
	float remainingDotHeight = 0f;
	List<GameObject> listDotEffect = new List<GameObject>();
	public float RemainingDotHeight {
		get {
			return remainingDotHeight;
		}
	}

	bool tapTile = false;
	/// <summary>
	/// Scroll position where the fill is zero; pressPos = scrollPosCurrent - pressBasePos is the
	/// filled height.
	/// </summary>
	private double pressBasePos = 0d;
	double pressPos = 0d;
	bool completed = false;
	/// <summary>
	/// Score from this tile and any earlier tiles in the chain; it is added to the next tile on
	/// hand-off.
	/// </summary>
	long addScore = 0;
	public long AddScore {
		get {
			return addScore;
		}
		set {
			addScore = value;
		}
	}

    TileTouchInfo lastTouchInfo = null;

	Vector3 vtPressHitPoint;

	protected override void Start ()
	{
		base.Start ();
	}

    void Update()
    {
        // While a press is counted, TouchMove runs every frame with the last touch, so the fill
        // keeps following the scroll without new touch events.
        if (0 < touchPressCount)
        {
            TouchMove(lastTouchInfo);
        }
    }

	public override void Init (TileData tileData, double scrollPos, double scrollPerSec, float[] railPos)
	{
		base.Init (tileData, scrollPos, scrollPerSec, railPos);

		skewSpriteTile = spriteTile as SkewSprite;

		tapTile = false;
		touchPress = false;
        touchPressCount = 0;
		pressBasePos = 0;
		pressPos = 0;
		completed = false;
		addScore = 0;

		touchComplete = false;
        // The last tile of a chain sets touchSticky.
        if (null == tileData.nextSlideTileData) {
			touchSticky = true;
		}

		skewSpriteTile.flip		= (!tileData.flipV) ? UIBasicSprite.Flip.Nothing : UIBasicSprite.Flip.Vertically;
		skewSpriteLine.enabled	= true;

		skewSpriteTileSlidePress.spriteName = "tile_slide_press";
		skewSpriteTileSlidePress.height = 0;
		skewSpriteTileSlidePress.enabled = false;

		// Horizontal shift across the tile's full height. Example: rails at 0 and 180 with
		// actionCount 2 give 360.
		float endX = (railPos[1] - railPos[0]) * tileData.actionCount;
		skewSpriteTile.skewX = endX;
		skewSpriteTile.skewBaseHeight = skewSpriteTile.height;

		skewSpriteTilePress = spriteTilePress as SkewSprite;
		skewSpriteTilePress.skewX = endX;
		skewSpriteTilePress.skewBaseHeight  = skewSpriteTile.height;
		skewSpriteTileSlidePress.skewX = endX;
		skewSpriteTileSlidePress.skewBaseHeight  = skewSpriteTile.height;

		float slideRatio = endX / skewSpriteTile.height;

		skewSpriteLine.skewX = endX;
		skewSpriteLine.skewBaseHeight  = skewSpriteTile.height;

		// The first tile of a chain trims 50 from the bottom of the line and the last tile trims
		// 50 from its top, so a lone tile loses 100.
		float paddingBottom = (null == tileData.prevSlideTileData) ? 50F : 0F;
		skewSpriteLine.transform.localPosition = new Vector3(paddingBottom * slideRatio, paddingBottom, 0F);
		paddingBottom += (null == tileData.nextSlideTileData) ? 50F : 0F;

		skewSpriteLine.height = skewSpriteTile.height - (int)paddingBottom;

        // A lone slide gets a collider offset of 150 on both axes; chained slides get 300
        // horizontally only.
        if ((null == tileData.prevSlideTileData) && (null == tileData.nextSlideTileData))
        {
            skewSpriteTile.colliderSizeOffset = new Vector2(150F, 150F);
        }
        else
        {
            skewSpriteTile.colliderSizeOffset = new Vector2(300F, 0F);
        }


		InitDotEffect();
	}
    private void InitDotEffect()
    {
		// Dots still held from an earlier Init go back to the TileRail pool before new ones are
		// made.
		for(int i = 0; i < listDotEffect.Count; i++)
		{
			TileEffect tileEffect = listDotEffect[i].GetComponent<TileEffect>();
			if(null != tileEffect)
			{
				TileRail.Instance.RemoveInMemoryPool (tileEffect.tileType, tileEffect.gameObject);
			}
		}
		listDotEffect.Clear ();

		float noteUnitLength = TileRail.Instance.SingleNoteHeight;
        // The first dot sits one note unit up, unless the previous chained tile left a remainder
        // to continue from.
        float start = noteUnitLength;
        if ((null != tileData.prevSlideTileData) && (null != tileData.prevSlideTileData.tile))
        {
            var prevSlide = tileData.prevSlideTileData.tile as TileSlide;
            if (null != prevSlide)
            {
                start = prevSlide.RemainingDotHeight;
            }
        }

        float finish = skewSpriteTile.skewBaseHeight;
        while (start < finish)
        {
            // On the last tile, a dot within half a unit of the top is pulled down to 50 below the
            // top. Example: height 500, unit 120, start 480: the gap of 20 is below 60, so the dot
            // goes to 450.
            if( ( null == tileData.nextSlideTileData) && ( noteUnitLength / 2f > Mathf.Abs(start - finish) ) )
                start = finish - 50f;

            // x grows in proportion to height, which keeps the dot on the diagonal.
            float endPosX = start / skewSpriteTile.skewBaseHeight * skewSpriteTile.skewX;

            GameObject go = TileRail.Instance.MakeDotLightEffect(skewSpriteTile.gameObject, new Vector3(endPosX, start));
            if(null != go)
            {
                listDotEffect.Add(go);

                TweenScale tweenScale = go.GetComponent<TweenScale>();
                TweenAlpha tweenAlpha = go.GetComponent<TweenAlpha>();
                if( null != tweenScale)
                {
                    tweenScale.enabled = false;
                    tweenScale.ResetToBeginning();
                }
                if( null != tweenAlpha)
                {
                    tweenAlpha.enabled = false;
                    tweenAlpha.ResetToBeginning();
                }

                // Dots start fully visible at half scale with their tweens stopped;
                // UpdatePressSprite plays them once the fill reaches them.
                UISprite sprite = go.GetComponent<UISprite>();
                sprite.alpha = 1f;
                sprite.transform.localScale = new Vector3(0.5f, 0.5f, 1f);
            }

            start += noteUnitLength;
        }

        remainingDotHeight = start - skewSpriteLine.skewBaseHeight;
    }

    private void UpdatePressSprite()
	{
        // The fill is capped at the tile height.
        double height = Math.Min(spriteTile.height, pressPos);
        skewSpriteTileSlidePress.height = (int)height;

        // The break lets at most one dot be used up per call, so dots passed in the same frame are
        // handled on later calls.
        for(int i = 0; i < listDotEffect.Count; i++)
        {
            if ( height >= listDotEffect[i].transform.localPosition.y )
            {
                var go = listDotEffect[i];
                TweenScale tweenScale = go.GetComponent<TweenScale>();
                TweenAlpha tweenAlpha = go.GetComponent<TweenAlpha>();
                if ( null != tweenScale && !tweenScale.enabled)
                {
                    tweenScale.enabled = true;
                    tweenScale.ResetToBeginning();
                    tweenScale.PlayForward();
                }
                if ( null != tweenAlpha && !tweenAlpha.enabled)
                {
                    tweenAlpha.enabled = true;
                    tweenAlpha.ResetToBeginning();
                    tweenAlpha.PlayForward();
                    // Once the fade ends, the dot returns to the pool.
                    tweenAlpha.SetOnFinished( new EventDelegate(()=>
                        {
                            TileEffect tileEffect = go.GetComponent<TileEffect>();
                            if(null != tileEffect)
                            {
                                TileRail.Instance.RemoveInMemoryPool (tileEffect.tileType, tileEffect.gameObject);
                            }
                        }
                    ));
                }

                // Removing the dot stops it being scored again or pooled again by InitDotEffect.
                // Reparenting it to upperEffectAnchor lets its tween finish away from this tile.
                listDotEffect.RemoveAt(i);

                go.transform.parent = TileRail.Instance.upperEffectAnchor.transform;

				addScore += TakeScore(10L);

                break;
            }
        }
    }

	public override bool IsCompleted ()
	{
		if (touchComplete) {
			return true;
		} else if ((spriteTile.height/2) < pressPos) {
			return true;
		}
		return false;
	}

	public void FillPressSprite()
	{
		// Called by the next chained tile when it is pressed, to show this tile fully filled and
		// animated; does nothing if the tile is already full.
		if (skewSpriteTileSlidePress.height == spriteTile.height)
			return;


		skewSpriteTileSlidePress.spriteName = "tile_slide_press2";
		skewSpriteTileSlidePress.height = spriteTile.height;
		spriteTile.enabled = false;
		skewSpriteLine.enabled = false;


		SpriteAnimate spriteAnimate = skewSpriteTileSlidePress.GetComponent<SpriteAnimate>();
		spriteAnimate.Play ();
	}

	public override bool IsEnableTouchPress(TouchEx touchEx)
	{
		// Accepts a touch within one rail width of the centre of rail tileData.railPos, with four
		// rails across the screen. Example: a width of 1080 gives 270 per rail, and rail 1 is
		// centred at 405, so x from 135 to 675 passes.
		float railWidth = Screen.width/4;
		float halfRailWidth = railWidth/2;
		float railPosX = (1+tileData.railPos*2) * halfRailWidth;
        float gap = Mathf.Abs(railPosX - touchEx.position.x);
        if (railWidth >= gap)
            return true;

        return false;
	}

	public override void TouchPress (TileTouchInfo touchInfo)
	{
		// Only the first press counts; a tapped or completed tile ignores any later press.
		if (touchComplete || tapTile) {
			return;
		}

		lastTouchInfo = touchInfo;

		if (null != tileData.prevSlideTileData) {
			TileSlide tileSlide = tileData.prevSlideTileData.tile as TileSlide;
			if (null != tileSlide)
            {
                tileSlide.FillPressSprite ();
			}
		}

		tapTile = true;
        touchPress = true;
        ++touchPressCount;
        completed = true;

		skewSpriteTileSlidePress.enabled = true;

		this.vtPressHitPoint = touchInfo.vtPressHitPoint;
        Vector3 localPosition = skewSpriteTileSlidePress.transform.InverseTransformPoint(this.vtPressHitPoint);

		float paddingBottom = (null == tileData.prevSlideTileData) ? 100F : 0F;
        
        // Puts the fill origin at the hit point's local height, plus another 100 on the first tile
        // of a chain. Example: scroll 1000 with a hit at local y 40 on a first tile gives a base
        // of 860, so pressPos is 140 at an unchanged scroll.
        pressBasePos = TileRail.Instance.scrollPosCurrent - localPosition.y - paddingBottom;
		pressPos     = 0F;

		UpdatePressSprite ();

		if (tileData.enablePlayTouch) {
			PlayTouch (0);
		}

		// Pressing adds TakeScore(10) to addScore, as each dot does.
		addScore += TakeScore(10L);
	}

	public override void TouchMove (TileTouchInfo touchInfo)
	{
        lastTouchInfo = touchInfo;

        if (touchComplete) {
			return;
		}

		// The fill grows as scrollPosCurrent moves past the base.
		pressPos = TileRail.Instance.scrollPosCurrent - pressBasePos;

		if (spriteTile.height > pressPos)
        {
			UpdatePressSprite ();
		}
        else
        {
			// A full fill completes the tile: the normal sprites are hidden, and the pressed
			// sprite is shown and then disappears.
			touchComplete = true;

			spriteTile.enabled = false;
			skewSpriteLine.enabled = false;
			skewSpriteTileSlidePress.enabled = false;

			spriteTilePress.enabled = true;

			RunDisappearPressTile ();


			// Hand-off happens only if the finger is still held and within one rail of the next
			// chained tile. The same touch info is pointed at that tile with the original hit
			// point and pressed there; that tile's TouchPress calls FillPressSprite on this tile,
			// and then this tile's score is added to it.
			if (touchPress && (null != tileData.nextSlideTileData) && (null != tileData.nextSlideTileData.tile) && (null != touchInfo) ) {
				if (1 >= Math.Abs (touchInfo.touchRail - tileData.nextSlideTileData.railPos)) {
					TouchRelease (touchInfo);

					touchInfo.vtPressHitPoint = vtPressHitPoint;
					touchInfo.selectTile = tileData.nextSlideTileData.tile;
					touchInfo.enable = true;
					touchInfo.selectTile.TouchPress (touchInfo);
					TileSlide tileSlide = touchInfo.selectTile as TileSlide;
					if (null != tileSlide) {
						tileSlide.AddScore += addScore;
					}
				}
			}

			// At the end of a chain, the total score rises 50 units from 100 above the top edge,
			// with the position converted into upperEffectAnchor space.
			if (null == tileData.nextSlideTileData) {
				Vector3 pos = new Vector3 (skewSpriteTile.skewX, skewSpriteTile.height + 100, 0f);
                Vector3 worldPos = skewSpriteTile.transform.TransformPoint (pos);
				worldPos = TileRail.Instance.upperEffectAnchor.transform.InverseTransformPoint (worldPos);

				Vector3 start = worldPos;
				Vector3 end = worldPos;
				end.y += 50.0f;

				GameObject goScoreEffect = TileRail.Instance.MakeScoreEffect (TileRail.Instance.upperEffectAnchor, addScore, start, end);
				goScoreEffect.transform.parent = TileRail.Instance.upperEffectAnchor.transform;
			}
		}
	}

	public override void TouchRelease (TileTouchInfo touchInfo)
	{
	}

	public override void TouchIdle (TileTouchInfo touchInfo)
	{
		// Idle events only refresh the touch that Update replays.
		lastTouchInfo = touchInfo;
	}
}
