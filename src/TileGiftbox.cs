/*
 * Gift box tile collected by one press. The press hides the tile and gift box sprites, plays the
 * pressed sprite's animation, and has the top layer make a gift box at the gift box sprite. It
 * keeps the base hit box and starts no fly-off, sound or score.
 */
using UnityEngine;

public class TileGiftbox : Tile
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
		spriteGiftbox.enabled = true;
	}
	

	public override bool IsCompleted()
	{
		return ( tapTile ) ? true : false;
	}

	
	#region TOUCH
	public override void TouchPress( TileTouchInfo touchInfo )
	{
		// Only the first press after Init counts.
		if( tapTile )
		{
			return;
		}

		tapTile = true;
		spriteTile.enabled = false;
		spriteTilePress.enabled = true;
		spriteGiftbox.enabled = false;
		
        SpriteAnimate sprite = spriteTilePress.GetComponent<SpriteAnimate>();
        sprite.Play();

		TileRail.Instance.gameTopLayer.MakeGiftbox( spriteGiftbox.transform  );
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
