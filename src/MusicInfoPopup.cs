/*
 * Bare popup whose only action closes it through ClosePopup.
 */
using UnityEngine;
using UniRx;

public class MusicInfoPopup : TunesPianoBasePopup
{
	
	public override void Start()
	{
		base.Start();
	}
	
	
	public void OnClose()
	{
		ClosePopup();
	}
}
