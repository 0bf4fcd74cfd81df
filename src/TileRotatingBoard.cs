/*
 * Dial tile turned by dragging around its anchor. Rotate turns each touch point into an angle
 * about the anchor, adds the signed change to offsetAngle, and rotates the arrow to match. Every
 * 36 degrees of accumulated turn is one step: a step can play the note and score 10 with a popup,
 * and it fills the slider toward gaugeMax, which is taken from actionCount. Drag speed also feeds
 * acceleratorAngle, which Update spends on spinning the two wings in opposite directions. A full
 * gauge restores the note's time scale, while completion is set on release or by FakeRotate.
 */
using UnityEngine;
using System;

using Random = UnityEngine.Random;

public class TileRotatingBoard : Tile
{
	public GameObject anchorObject;
	public GameObject arrowObject;
	public UISprite spriteWing1;
	public UISprite spriteWing2;
	public UISprite spriteEffectCircle;
	
	public UISlider slider;

	/// <summary>
	/// The number of steps needed; Init replaces this default with tileData.actionCount.
	/// </summary>
	protected float gaugeMax = 20;
	protected float gaugeValue;
	
	private bool completed;

	private float prevAngle;
	private float currentAngle;
	private bool setupOffsetBase;
	private double offsetAngle;
	/// <summary>
	/// Wing spin speed in degrees per frame, capped at 10.
	/// </summary>
	private double acceleratorAngle;
	private double wingAngle;
	
	/// <summary>
	/// The step index passed to PlayTouch as the sub-note.
	/// </summary>
	private int angleStep;
	
	#region UNITY_FUNC
	protected override void Start()
	{
		base.Start();

		slider.value = 0;
	}
	
	public override void Init( TileData tileData, double scrollPos, double scrollPerSec, float[] railPos )
	{
		base.Init( tileData, scrollPos, scrollPerSec, railPos );
		
		completed = false;
		
		anchorObject.GetComponent<UIWidget>().alpha = 1.0f;
		
		slider.value = 0;
		
		prevAngle = 0;
		currentAngle = 0;
		setupOffsetBase = false;
		offsetAngle = 0;
		acceleratorAngle = 0.0;
		wingAngle = 0.0;
		
		angleStep = 0;

		gaugeMax = tileData.actionCount;
	}

	protected void Update()
	{
		if( 0.0 < acceleratorAngle )
		{
			// Speed drops by 3 per second of frame time and never goes below 0; each frame the
			// wings turn by the speed that remains.
			acceleratorAngle = Mathf.Max( 0.0f, (float)(acceleratorAngle -  Time.deltaTime * 3.0f) );
			
			wingAngle += acceleratorAngle;
			
			spriteWing1.transform.localRotation = Quaternion.Euler( new Vector3( 0.0f, 0.0f, (float)-wingAngle ) );
			spriteWing2.transform.localRotation = Quaternion.Euler( new Vector3( 0.0f, 0.0f, (float)wingAngle ) );
		}
	}

	
	private void Rotate( Vector3 vtOffset, bool pressed )
	{
		vtOffset = anchorObject.transform.InverseTransformPoint( vtOffset );

		// the touch point is in the anchor's own space, whose centre is its origin
		Vector3 pos = Vector3.zero;
		
		// Atan2 returns -180..180 degrees, and adding 180 maps that to 0..360.
		currentAngle = Mathf.Atan2( vtOffset.y - pos.y, vtOffset.x - pos.x) * Mathf.Rad2Deg + 180;

		// A press starts a new drag, so its own delta is 0.
		if( pressed )
		{
			prevAngle = currentAngle;
		}
		
		float angle = currentAngle - prevAngle;
		// Unwraps the delta across the 0/360 seam. From 350 to 10, the raw -340 becomes +20; from
		// 10 to 350, the raw +340 becomes -20.
		if( 180 < angle )
		{
			angle = ( currentAngle - ( prevAngle + 360.0f ) );
		}
		
		if( -180 > angle )
		{
			angle = (currentAngle - ( prevAngle - 360.0f ));
		}
		
		if( false == setupOffsetBase )
		{
			// Runs only on the first Rotate after Init, seeding the offset with the size of that
			// call's delta; for a press the delta is 0, so the offset starts at 0.
			offsetAngle = Mathf.Abs( angle );
			setupOffsetBase = true;
		}
		
		offsetAngle += angle;

		arrowObject.transform.localRotation = Quaternion.Euler( new Vector3( 0.0f, 0.0f, (float)offsetAngle ) );
		
		prevAngle = currentAngle;
		
		// The increment is drag speed in degrees per second divided by 10000, capped at 1 per
		// call. For example, 5 degrees in a 0.016 s frame adds about 0.031.
		float addAccelerator = Mathf.Min( 1.0f, Mathf.Abs( angle ) / Time.deltaTime / 10000 );
		acceleratorAngle = Math.Min( 10.0, acceleratorAngle + addAccelerator );
		
		// Steps count whole 36-degree turns in either direction: an offset of 100 or -100 gives
		// step 2.
		int currAngleStep = ( (int)(Math.Abs( offsetAngle )) / 36 );
		// Because angleStep is set to the current step rather than past it, this branch runs again
		// on every later move while the offset is non-zero; whether a note or score follows
		// depends on PlayTouch.
		if( 0.0 < Math.Abs( offsetAngle ) && angleStep <= currAngleStep )
		{
			if( tileData.enablePlayTouch && PlayTouch( angleStep ) )
			{

                TileRail.Instance.MakeRotatingEffect(anchorObject, Vector3.zero);
				
				long score = TakeScore( 10 );
				
				// The popup's x follows the slider fill across 80% of the fill width: with width
				// 500 and value 0.5 it is centred, and with value 1 it is 200 right of centre.
				float sliderWidth = slider.foregroundWidget.width * 0.8f;
				float width = sliderWidth * slider.value - (sliderWidth / 2.0f);
				Vector3 vtBasePos = slider.foregroundWidget.transform.TransformPoint( new Vector3( width, 50.0f, 0.0f ) );
				vtBasePos = TileRail.Instance.upperEffectAnchor.transform.InverseTransformPoint( vtBasePos );
				Vector3 vtFrom = vtBasePos;
				Vector3 vtTo = vtFrom;
				vtTo.y += 50.0f;
				
				GameObject scoreEffect = TileRail.Instance.MakeScoreEffect( TileRail.Instance.upperEffectAnchor, score, vtFrom, vtTo );
				scoreEffect.transform.parent = TileRail.Instance.upperEffectAnchor.transform;
			}
			
			angleStep = currAngleStep;
			
			// Step over gaugeMax, capped at 1: step 5 of 20 gives 0.25.
			slider.value = Mathf.Min( 1.0f, (angleStep)/gaugeMax );
			
			if( angleStep >= gaugeMax )
			{
				anchorObject.GetComponent<UIWidget>().alpha = 0.5f;

				// Keeps the fraction of time left while duration is rescaled: remaining 2 of 4
				// with timeScale 0.5 becomes duration 2 and remaining 1. Once the scales are 1,
				// later passes change nothing.
				float rate = tileData.remainingDuration / tileData.duration;
				
				tileData.duration *= tileData.timeScale;
				tileData.remainingDuration = tileData.duration * rate;

				tileData.timeScale = 1.0f;
				tileData.scrollScale = 1.0f;
			}
		}
		else
		{
			
		}
	}
	#endregion
	
	#region FUNC
	public override bool IsCompleted()
	{
		return ( completed ) ? true : false;
	}


	#region TOUCH
	public override void TouchPress( TileTouchInfo touchInfo )
	{
		Rotate( touchInfo.vtPressHitPoint, true );
	}
	
	public override void TouchMove( TileTouchInfo touchInfo )
	{
		Rotate( touchInfo.vtMoveHitPoint, false );
	}
	
	public override void TouchRelease( TileTouchInfo touchInfo )
	{
		// Once the gauge is full, completion waits for the release.
		if( angleStep >= gaugeMax )
		{
			completed = true;
			anchorObject.GetComponent<UIWidget>().alpha = 0.5f;
		}
	}

	/// <summary>
	/// Sets the offset to -angle outright instead of adding to it, plays at most one note per call,
	/// then walks angleStep past the current step: for angle 100 (step 2) starting from angleStep
	/// 0, the loop handles 0, 1 and 2 and leaves angleStep at 3.
	/// </summary>
	public void FakeRotate( double angle )
	{
		offsetAngle = -angle;
		arrowObject.transform.localRotation = Quaternion.Euler( new Vector3( 0.0f, 0.0f, (float)offsetAngle ) );
		prevAngle = currentAngle;
		double addAccelerator = Math.Min( 1.0, Math.Abs(angle) / Time.deltaTime / 10000 );
		acceleratorAngle = Math.Min( 10.0, acceleratorAngle + addAccelerator );

		if( tileData.enablePlayTouch && angleStep < tileData.actionCount && PlayTouch( angleStep ) )
        {

            TileRail.Instance.MakeRotatingEffect(anchorObject, Vector3.zero);
		}
		int currAngleStep = ( (int)(Math.Abs( offsetAngle )) / 36 );
		while( angleStep <= currAngleStep )
		{
			slider.value = Mathf.Min( 1.0f, angleStep/gaugeMax );
			if( angleStep >= gaugeMax )
			{
				completed = true;
				anchorObject.GetComponent<UIWidget>().alpha = 0.5f;
				
				float rate = tileData.remainingDuration / tileData.duration;

				tileData.duration *= tileData.timeScale;
				tileData.remainingDuration = tileData.duration * rate;

				tileData.timeScale = 1.0f;
				tileData.scrollScale = 1.0f;
			}
			angleStep++;
		}
	}
	#endregion
	#endregion
}
