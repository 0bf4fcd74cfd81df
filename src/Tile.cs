/*
 * Base component for a scrolling note tile. Init places the tile on a rail at a scroll position,
 * sizes its sprites and hit box from the note's duration, and clears the per-use touch state, so
 * calling Init again resets the tile. Subclasses override IsCompleted and the Touch* hooks; the
 * base versions do nothing, accept every touch, or report not complete. PlayTouch sends the note's
 * key to the MIDI controller, and TakeScore forwards points to the TileRail singleton.
 * RunDisappearPressTile starts the fly-off animation of the pressed sprite, StopDisappearPressTile
 * undoes it, and ShowMissAlpha plays or cancels a miss fade.
 */
using UnityEngine;
using System;

public class Tile : MonoBehaviour
{
	public TileData tileData;
	public UISprite spriteTile;
	public UISprite spriteTilePress;
	public TweenAlpha tweenAlphaMiss;

	/// <summary>
	/// Init sets this to zero, and nothing in this file reads it.
	/// </summary>
	protected int  reserved;
	protected bool touchSticky;
	/// <summary>
	/// Subclasses set and clear this flag; TileLong's Update polls it every frame.
	/// </summary>
	protected bool touchPress;
	protected bool touchComplete;
	protected int  touchPressCount;

	public int Reserved { get { return this.reserved; } set { this.reserved = value; } }
	public bool TouchSticky { get { return this.touchSticky; } set { this.touchSticky = value; } }
	public bool IsTouchPress { get { return this.touchPress; } }
	public bool IsTouchComplete { get { return this.touchComplete; } }
	public int TouchPressCount { get{ return this.touchPressCount;} }

	#region UNITY_FUNC

	protected virtual void Start()
	{

	}
	#endregion

	#region FUNC

	public virtual void Init( TileData tileData, double scrollPos, double scrollPerSec, float[] railPosArray )
	{
		this.tileData = tileData;

		Reserved = 0;
		touchPress = false;
		touchComplete = false;
		touchPressCount = 0;

		if( null != spriteTilePress )
		{
			// Rewinds any press fly-off left from an earlier Init before the sprites are resized.
			StopDisappearPressTile();
		}

		// Repeat and spin tiles ignore railPos and sit at x = 0.
		if( TileType.REPEAT == tileData.tileType || 
			TileType.SPIN == tileData.tileType )
		{
			this.transform.localPosition = new Vector3( 0.0f, (float)scrollPos, 0.0f );
		}
		else
		{
			int railPos = tileData.railPos;
			// Clamps the rail index into the array, so out-of-range data snaps to the nearest
			// rail: with 4 rails, railPos 7 becomes 3 and -1 becomes 0.
			railPos = Mathf.Min( Mathf.Max( 0, railPos ), railPosArray.Length - 1 );
			
			this.transform.localPosition = new Vector3( railPosArray[ railPos ], (float)scrollPos, 0.0f );
		}

		if( null != spriteTile )
		{
			// A zero-length note hides its sprite, and below that its collider is disabled too.
			spriteTile.enabled = ( 0.0f < tileData.duration ) ? true : false;

			// The pixel height is duration times timeScale times scroll speed, truncated to int:
			// duration 0.5, timeScale 1 and scrollPerSec 800 give 400.
			spriteTile.height = (int)( tileData.duration * tileData.timeScale * scrollPerSec );

			if( null != spriteTilePress )
			{
				spriteTilePress.enabled = false;
				spriteTilePress.height = (int)( tileData.duration * tileData.timeScale * scrollPerSec );
			}

			BoxCollider2D collider = spriteTile.GetComponent<BoxCollider2D>();
			if( null != collider )
			{
				// The box is centred at half the sprite height (integer division), and made twice
				// as tall and 60 wider than the sprite; for height 400 the centre is at y 200 and
				// the box spans y -200 to 600.
				collider.offset = new Vector2( 0.0f, spriteTile.height / 2 );
				collider.size = new Vector2( spriteTile.width + 60, spriteTile.height * 2.0f );
				collider.enabled = ( 0.0f < tileData.duration ) ? true : false;
			}


		}
	}

	public virtual bool IsCompleted()
	{
		return false;
	}

	/// <summary>
	/// Returns whatever TileRail.AddScore returns; subclasses add this value to their own totals or
	/// show it in popups.
	/// </summary>
	public virtual long TakeScore( long score )
	{
		return TileRail.Instance.AddScore( score );
	}

	public virtual bool PlayTouch( int subCount = 0 )
	{
		// On the first sub-note (subCount 0) of a FIRST-subtype tile, MIDI playback is stopped and
		// the rail's loop counter is incremented before the key sounds.
		if( TileSubType.FIRST == tileData.tileSubType &&  0 == subCount )
		{
			Singleton<MidiController>.Instance.stop();
			
			TileRail.Instance.nPlayLoopCnt ++ ;
		}

		// Callers give a score or an effect only when this returns true.
		return Singleton<MidiController>.Instance.playTouch( tileData.key, subCount );
	}


	protected virtual void RunDisappearPressTile()
	{
		if( null == spriteTilePress )
		{
			return;
		}
		
		// Each tween is reused if it is already on the sprite and added only once otherwise, so
		// repeated calls do not stack components.
		TweenAlpha alpha = spriteTilePress.GetComponent<TweenAlpha>();
		if( null == alpha )
		{
			alpha = spriteTilePress.gameObject.AddComponent<TweenAlpha>();
		}
		alpha.ResetToBeginning();
		alpha.from = 1.0f;
		alpha.to = 0.0f;
		alpha.duration = 0.3f;
		alpha.PlayForward();
		
		TweenPosition move = spriteTilePress.GetComponent<TweenPosition>();
		if( null == move )
		{
			move = spriteTilePress.gameObject.AddComponent<TweenPosition>();
		}
		move.ResetToBeginning();
		move.from = Vector3.zero;
		// The sprite drifts a random -50..50 sideways and rises by 0.35 of the rail's per-second
		// scroll, over the same 0.3 s as the fade and the spin.
		move.to = new Vector3( UnityEngine.Random.Range( -50.0f, 50.0f ), TileRail.Instance.scrollPerSec * 0.35f, 0.0f );
		move.duration = 0.3f;
		move.PlayForward();
		
		TweenRotation rot = spriteTilePress.GetComponent<TweenRotation>();
		if( null == rot )
		{
			rot = spriteTilePress.gameObject.AddComponent<TweenRotation>();
		}
		rot.ResetToBeginning();
		rot.from = Vector3.zero;
		rot.to = new Vector3( 0.0f, 0.0f, UnityEngine.Random.Range( -15.0f, 15.0f ) );
		rot.duration = 0.3f;
		rot.PlayForward();
	}

	protected void StopDisappearPressTile()
	{
		if( null == spriteTilePress )
		{
			return;
		}

		// Puts the press sprite back in its rest pose at full alpha, and rewinds the tweens so
		// that a later PlayForward starts from the beginning.
		spriteTilePress.transform.localPosition = Vector3.zero;
		spriteTilePress.transform.localScale = Vector3.one;
		spriteTilePress.transform.localRotation = Quaternion.identity;
		spriteTilePress.alpha = 1.0f;
		
		TweenAlpha alpha = spriteTilePress.GetComponent<TweenAlpha>();
		if( null != alpha )
		{
			alpha.ResetToBeginning();
		}
		
		TweenPosition move = spriteTilePress.GetComponent<TweenPosition>();
		if( null != move )
		{
			move.ResetToBeginning();
		}
		
		TweenRotation rot = spriteTilePress.GetComponent<TweenRotation>();
		if( null != rot )
		{
			rot.ResetToBeginning();
		}		
	}

	public virtual bool IsEnableTouchPress( TouchEx touchEx )
	{
		return true;
	}

	public virtual void TouchPress( TileTouchInfo touchInfo )
	{

	}
	public virtual void TouchMove( TileTouchInfo touchInfo )
	{

	}

	public virtual void TouchRelease( TileTouchInfo touchInfo )
	{

	}

	public virtual void TouchIdle( TileTouchInfo touchInfo )
	{

	}
	#endregion


	/// <summary>
	/// When show is true, the miss fade restarts from the beginning. When it is false, the fade is
	/// rewound and disabled, and both tile sprites are set back to full alpha.
	/// </summary>
	public void ShowMissAlpha( bool show )
	{
		if( null == tweenAlphaMiss )
		{
			return;
		}

		if( show )
		{
			tweenAlphaMiss.ResetToBeginning();
			tweenAlphaMiss.PlayForward();
		}
		else
		{
			tweenAlphaMiss.ResetToBeginning();
			tweenAlphaMiss.enabled = false;
			if( null != spriteTile )
			{
				spriteTile.alpha = 1.0f;
			}

			if( null != spriteTilePress )
			{
				spriteTilePress.alpha = 1.0f;
			}
		}
	}
}
