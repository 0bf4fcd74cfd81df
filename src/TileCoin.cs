/*
 * Coin tile that can be collected once. The first press swaps to the pressed sprite, plays its
 * animation, spawns one bonus coin at the coin sprite, starts the fly-off and plays the coin
 * sound. The tile reports completed only after that press. After the base Init widens the hit box,
 * this Init shrinks it back to the sprite's own size.
 */
using UnityEngine;

public class TileCoin : Tile
{
	public UISprite spriteCoin;

	private bool tapTile;

	#region UNITY_FUNC
	protected override void Start()
	{
		base.Start();
	}
	#endregion


	#region FUNC
	public override void Init( TileData tileData, double scrollPos, double scrollPerSec, float[] railPos )
	{
		base.Init( tileData, scrollPos, scrollPerSec, railPos );

		if( null != spriteTile )
		{
			BoxCollider2D collider = spriteTile.GetComponent<BoxCollider2D>();
			if( null != collider )
			{
				// Replaces the base's enlarged box with one the exact size of the sprite, keeping
				// the same centre, so only touches on the tile itself register.
				collider.offset = new Vector2( 0.0f, spriteTile.height / 2 );
				collider.size = new Vector2( spriteTile.width, spriteTile.height );
				collider.enabled = ( 0.0f < tileData.duration ) ? true : false;
			}
		}

		tapTile = false;
		spriteCoin.enabled = true;
	}

	public override bool IsCompleted()
	{
		return ( tapTile ) ? true : false;
	}

	
	#region TOUCH
	public override void TouchPress( TileTouchInfo touchInfo )
	{
		// Presses on a coin that has already been collected are ignored.
		if( tapTile )
		{
			return;
		}

		tapTile = true;
		spriteTile.enabled = false;
		spriteTilePress.enabled = true;
		spriteCoin.enabled = false;
		
		SpriteAnimate sprite = spriteTilePress.GetComponent<SpriteAnimate>();
		sprite.Play();
		
		// The bonus coin starts from the coin sprite's transform, with a count of 1.
		TileRail.Instance.gameTopLayer.MakeBonusCoin( spriteCoin.transform, 1 );
		
		RunDisappearPressTile();
		
		Singleton<AudioManager>.Instance.PlayEffectSound( AudioManager.RES_TYPE.COIN, 1.0f, 0.6f );

	}
	
	public override void TouchMove( TileTouchInfo touchInfo )
	{

	}
	
	public override void TouchRelease( TileTouchInfo touchInfo )
	{
		if( tapTile )
		{

		}
	}

	#endregion

	#endregion
}
