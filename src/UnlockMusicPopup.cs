/*
 * Shows a popup listing songs that have just become unlockable and registers them with the game
 * manager. SetUnlockMusic must be called first: it stores the list, records each song the player's
 * level now allows, then makes this class the table's data source and reloads it. The table
 * callbacks read that stored list to build one fixed-height cell per song. A cell action goes to
 * the lobby controller, and on success the popup records the action and closes.
 */
using UnityEngine;
using System.Collections.Generic;

public class UnlockMusicPopup : TunesPianoBasePopup, TableView.IDataDelegate
{
	public UIWidget widgetBox;
	public UILabel labelTitle;
	public UILocalize localizeTitle; 
	public UIScrollView scrollView;
	public TableView tableView;

	/// <summary>
	/// Stays Unknown unless a cell action succeeded, so callers can read CloseAction to learn why
	/// the popup closed.
	/// </summary>
	private CellBase.Action closeAction = CellBase.Action.Unknown;
	public CellBase.Action CloseAction	{ get { return closeAction; } }

	private List<MusicData> listUnlockMusic;
	/// <summary>
	/// Set through SetLocalizeTitleKey and applied only in Start, so it must be set before Start
	/// runs.
	/// </summary>
	private string localizeTitleKey;

	public override void Start()
	{
		base.Start();

		GameObject objectPanelPopup = GameObject.Find("PanelPopup");
		if (null != objectPanelPopup) {
			UIPanel panelPopup = objectPanelPopup.GetComponent<UIPanel>();
			if (null != panelPopup) {//! 스크롤뷰 전체 박스 크기 조절.
				// The box is made 100 units shorter than the popup panel so the scroll area fits
				// inside it; if no PanelPopup exists, the prefab's height is kept.
				widgetBox.height = (int)(panelPopup.height - 100);
			}
		}


		if (null != localizeTitle && null != localizeTitleKey) {
			localizeTitle.key = localizeTitleKey;
		}
	}

	public void OnClose()
	{
		ClosePopup();
	}

	public void SetLocalizeTitleKey(string key)
	{
		localizeTitleKey = key;
	}


	public void SetUnlockMusic(List<MusicData> listUnlockMusic)
	{
		this.listUnlockMusic = listUnlockMusic;

		int myCurLevel = (int)Singleton<GameManager>.Instance.UserData.level;
		for (int i = 0; i < listUnlockMusic.Count; ++i) {
			MusicData data = listUnlockMusic[i];
			// Songs above the player's level are skipped. For example, at level 10 a song with
			// lockLevel 12 is left out and one with lockLevel 10 is processed.
			if(myCurLevel < data.lockLevel)
				continue;

			// A song with no jewel, coin or ad cost is unlocked outright; a song with lockCoin 100
			// is only marked as available to unlock.
			if (0 >= data.lockJewel && 0 >= data.lockCoin && !data.lockAds)
				Singleton<GameManager>.Instance.AddUnlockMusicData(data);

			Singleton<GameManager>.Instance.AddUnlockAvailableMusicData(data);
		}

		//! 실제 리스트를 만들어준다.
		tableView.dataDelegate = this;
		// The delegate is set only here, so the table has no data before this call.
		tableView.ReloadData();
		Singleton<AudioManager>.Instance.PlayEffectSound(AudioManager.RES_TYPE.CHEER, 1f, 1f);
	}



	private void OnSelectedItem(int cellIndex, CellBase cellBase)
	{
	}

	private void OnCellAction(int cellIndex, CellBase cellBase, CellBase.Action action)
	{
		// Cell index and action are passed through unchanged; the popup closes only when the
		// callback reports success.
		LobbyController.Instance.OnActionMusicData(AlbumType.Music, cellIndex, cellBase, action, delegate(bool success) {
			if (success) {
				this.closeAction = action;
				OnClose();
			}
		});
	}


	//! 셀의 높이를 결정...
	public int TableCellHeightForIndex(TableView tableView, int index)
	{
		return 140;
	}

	//! 어떠한 셀에 보일것인지..
	public GameObject GetTableCellPrefab(TableView tableView, int index)
	{
		// The prefab is loaded again from Resources on each call; every row uses the same cell
		// prefab.
		GameObject prefab = Resources.Load("Prefabs_Cell/CellUnlockMusic") as GameObject;
		return prefab;
	}

	public void TableCellAtIndex(TableView tableView, GameObject recycleObject, int index, bool selected)
	{
		CellBase cellBase = recycleObject.GetComponent<CellBase>();
		if (null == cellBase)
			return;

		cellBase.onSelectedItem = OnSelectedItem;
		cellBase.onAction = OnCellAction;
		// The index maps directly into listUnlockMusic, so it must stay below the count from
		// NumberOfCellsInTableView.
		cellBase.SetMusicData(index, listUnlockMusic[index] , false, false);
	}

	public int NumberOfCellsInTableView(TableView tableView)
	{
		return listUnlockMusic.Count;
	}

}
