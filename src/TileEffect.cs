/*
 * Tags a pooled effect with its pool type. ForceRelease clears any TweenAlpha finish callbacks,
 * then returns the object to TileRail's pool.
 */
using UnityEngine;

public class TileEffect : MonoBehaviour
{
	public TileType tileType = TileType.UNKNOWN;

	#region FUNC
	void Start()
	{
	}

	public void ForceRelease()
	{
		TweenAlpha tween = this.GetComponent<TweenAlpha>();
		if( null != tween )
		{
			tween.onFinished.Clear();
		}
	
		TileRail.Instance.RemoveInMemoryPool( tileType, gameObject );
	}
	#endregion

}
