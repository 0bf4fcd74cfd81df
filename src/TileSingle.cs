/*
 * Plain tap tile. The first press swaps to the pressed sprite and plays its animation, sounds the
 * note if the data allows, scores 10 and starts the fly-off. If the note carries a gift box, the
 * press also clears that flag and makes a gift box at the gift box sprite, or at the tile itself
 * when there is no such sprite. Later presses are ignored until Init runs again.
 */
using UnityEngine;

public class TileSingle : Tile
{
	
	public UISprite spriteGiftbox;
	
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
		
		tapTile = false;

		if( null != spriteGiftbox )
		{
			spriteGiftbox.enabled = tileData.haveGiftbox;
		}
	}
	

	public override bool IsCompleted()
	{
		return ( tapTile ) ? true : false;
	}

	
	#region TOUCH
	public override void TouchPress( TileTouchInfo touchInfo )
	{
		if( tapTile )
		{
			return;
		}

		tapTile = true;
		spriteTile.enabled = false;
		spriteTilePress.enabled = true;
		
        SpriteAnimate sprite = spriteTilePress.GetComponent<SpriteAnimate>();
        sprite.Play();

		if( tileData.enablePlayTouch )
		{
			PlayTouch( 0 );
		}

		TakeScore( 10 );
		
		RunDisappearPressTile();

		if( tileData.haveGiftbox )
		{
			// Clearing the flag in TileData means the gift box is made only once for this note.
			tileData.haveGiftbox = false;
			if( null != spriteGiftbox ) spriteGiftbox.enabled = false;
			TileRail.Instance.gameTopLayer.MakeGiftbox( (null != spriteGiftbox) ? spriteGiftbox.transform : transform );
		}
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
