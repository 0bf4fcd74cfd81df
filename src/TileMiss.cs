/*
 * Tile that reports itself completed from the start and ignores every touch. Its placement and
 * sizing come unchanged from the base Init.
 */
using UnityEngine;

public class TileMiss : Tile
{
	#region UNITY_FUNC
	protected override void Start()
	{
		base.Start();
	}
	#endregion
	
	#region FUNC
	public override void Init( TileData tileData, double scrollPos, double scrollPerSec, float[] railPosArray )
	{
		base.Init(tileData, scrollPos, scrollPerSec, railPosArray);
	}

	public override bool IsCompleted()
	{
		return true;
	}


	#region TOUCH
	public override void TouchPress( TileTouchInfo touchInfo )
	{

	}
	
	public override void TouchMove( TileTouchInfo touchInfo )
	{

	}
	
	public override void TouchRelease( TileTouchInfo touchInfo )
	{

	}
	#endregion

	#endregion
}
