/*
 * A start tile that completes on the first touch release: it plays its pressed animation,
 * disappears and calls TileRail.PlayGame, while press and move events are ignored.
 */
using UnityEngine;

public class TileStart : Tile
{
	public UILabel labelStart;
    bool tapTile = false;

	protected override void Start ()
	{
		base.Start ();
	}

	public override void Init (TileData tileData, double scrollPos, double scrollPerSec, float[] railPos)
	{
		base.Init (tileData, scrollPos, scrollPerSec, railPos);

		// Clearing tapTile on each Init lets the tile start the game once more.
		tapTile = false;
		labelStart.enabled = true;
	}

	public override bool IsCompleted ()
	{
		return tapTile ? true : false;
	}

	public override void TouchPress (TileTouchInfo touchInfo)
	{
	}

	public override void TouchMove (TileTouchInfo touchInfo)
	{
	}

	public override void TouchRelease (TileTouchInfo touchInfo)
	{
		// The flag makes sure PlayGame runs at most once per Init.
		if (!tapTile) {
			tapTile = true;
			spriteTile.enabled = false;
			labelStart.enabled = false;
			spriteTilePress.enabled = true;

			SpriteAnimate spriteAnimate = spriteTilePress.GetComponent<SpriteAnimate> ();
			spriteAnimate.Play ();

			RunDisappearPressTile ();
			TileRail.Instance.PlayGame ();
		}
	}
}
