/*
 * Shows a table with one achievement cell per entry of achieveTypes and shows or hides
 * spriteNewAchievement to follow AchieveManager.rpExistCompleteAchieveItem. Start makes this popup
 * the table's data delegate and reloads, so the table gets its count, heights, prefab and cell
 * contents from the delegate methods below.
 */
using System;
using UnityEngine;
using UniRx;

public class AchievementPopup : TunesPianoBasePopup, TableView.IDataDelegate {
    public UIScrollView scrollView;
    public TableView    tableView;

    public UISprite spriteNewAchievement;

    /// <summary>
    /// Fixed row order: row i shows the achievement for achieveTypes[i], and the array length is
    /// the row count.
    /// </summary>
    ACHIEVE_TYPE[] achieveTypes = new ACHIEVE_TYPE[]
    {
        ACHIEVE_TYPE.PERFECT_STAR,
        ACHIEVE_TYPE.PLAY_GAME_COUNT,
        ACHIEVE_TYPE.DOWNLOAD_MIDI,
        ACHIEVE_TYPE.TAKE_GIFTBOX,
        ACHIEVE_TYPE.CUMULATIVE_SCORE
    };

    public override void Start()
    {
        base.Start();

        tableView.dataDelegate = this;
        // Reload comes after the delegate is assigned so the table can query this popup.
        tableView.ReloadData();

        // AddTo(this) disposes the subscription when this object is destroyed, so the handler
        // never touches a destroyed sprite.
        Singleton<AchieveManager>.Instance.rpExistCompleteAchieveItem.Subscribe( (bool isExist) =>
                {
                    spriteNewAchievement.gameObject.SetActive(isExist);
                }
            ).AddTo(this);
    }

    public void OnClose()
    {
        ClosePopup();
    }

    void OnSelectedItem(Achieve achieve)
    {

    }

    #region TableView.IDataDelegate
    public int TableCellHeightForIndex(TableView tableView, int index)
    {
		return 120;
    }

    public GameObject GetTableCellPrefab(TableView tableView, int index)
    {
        // Loaded from Resources on every call; the cast gives null if the asset is missing or is
        // not a GameObject.
        return Resources.Load("Prefabs_Cell/CellAchievement") as GameObject;
	}

	public void TableCellAtIndex (TableView tableView, GameObject cellObject, int index, bool selected)
	{
        CellAchievement cellAchievement = cellObject.GetComponent<CellAchievement> ();
		// A cell object without a CellAchievement component is left unfilled.
		if (null == cellAchievement) {
			return;
		}

		cellAchievement.onSelectedItem = OnSelectedItem;
        // index stays within achieveTypes because NumberOfCellsInTableView returns its length.
        cellAchievement.SetAchieve( Singleton<AchieveManager>.Instance.GetAchieveItem(achieveTypes[index]));
    }

    public int NumberOfCellsInTableView (TableView tableView)
	{
        return achieveTypes.Length;
    }
    #endregion // TableView.IDataDelegate
}
