/*
 * Download popup. SetArgment stores the MusicData and the callback, and it must run before Start,
 * which begins the download at once. If the download fails for custom music and the network is up,
 * the link is reported invalid, the custom entry is removed and the lobby list is refreshed.
 * Either way, the callback then runs and the popup closes.
 */
using UnityEngine;

public class MidiDownloadPopup : TunesPianoBasePopup
{
	private MusicData musicData;
	private PopupManager.OnCallback onCallback;

	public override void Start()
	{
		base.Start();
		
		Singleton<MusicDataManager>.Instance.DoDownload(this.musicData, (MusicData musicData, bool success) => 
        {
			if(false == success)
			{
	            if(null != musicData.customMusicData && NetworkReachability.IsNetworkAvailable())
	            {
	                Singleton<ServerApiManager>.Instance.SendLinkInvalidate(gameObject, musicData.customMusicData.dikey);
	                Singleton<MusicDataManager>.Instance.RemoveCustom(musicData);
	                LobbyController.Instance.UpdateCustomList();
	            }
			}

			if(null != onCallback) { onCallback.Invoke(); }
			ClosePopup();
		});
	}


	public void OnClose()
	{
		ClosePopup();
	}

	public void OnResultClose(bool success)
	{
		// Closes before invoking the callback, the reverse of the order in the download handler.
		ClosePopup();
		if(null != onCallback) { onCallback.Invoke(); }
	}
	
	public override void SetArgment(object objArg0, object objArg1, string strArg, PopupManager.OnCallback onCallback)
	{
		this.musicData = objArg0 as MusicData;
		this.onCallback = onCallback;
	}
}
