/*
 * Runs six song-list panes (basic, mania, custom, recent, favorite, search), each a scroll view
 * holding a TableView whose data delegate is this component. SetCurrentAlbum shows one pane, hides
 * the rest and records it as activeTableView, which the reload, update and selection helpers then
 * act on. The delegate methods map each table to its list in MusicDataManager to supply row
 * counts, heights, prefabs and cell bindings. The custom list is fetched from the server in pages
 * as the user scrolls to its end. Focus is kept per album, and cell actions go out through
 * onActionMusicData tagged with their album.
 */
using System;
using System.Collections.Generic;
using System.Net;
using UnityEngine;

using UnityEngine.SceneManagement;
using UniRx;

public class AlbumWidget : MonoBehaviour, TableView.IDataDelegate
{
    public UIScrollView scrollViewBasic;
    public TableView tableViewBasic;
    public UIScrollView scrollViewMania;
    public TableView tableViewMania;
    public UIScrollView scrollViewCustom;
    public TableView tableViewCustom;
    public UIScrollView scrollViewRecent;
    public TableView tableViewRecent;
    public UIScrollView scrollViewFavorite;
    public TableView tableViewFavorite;
    public UIScrollView scrollViewSearch;
    public TableView tableViewSearch;
    /// <summary>
    /// Each table's default empty-list label; Start pairs them with their tables in
    /// dicLabelEmptyList.
    /// </summary>
    public UILabel labelEmptyListBasic;
    public UILabel labelEmptyListMania;
    public UILabel labelEmptyListCustom;
    public UILabel labelEmptyListRecent;
    public UILabel labelEmptyListFavorite;
    public UILabel labelEmptyListSearch;
    /// <summary>
    /// Shown instead of the custom empty label while the custom tab is locked by level and
    /// subscription.
    /// </summary>
    public UILabel labelLockListCustom;
    /// <summary>
    /// Shown instead of the custom empty label when there is no network and no custom songs are
    /// held.
    /// </summary>
    public UILabel labelNeedNetworkConnect;
    /// <summary>
    /// Spinner shown only while the first custom page is being requested.
    /// </summary>
    public Indicator indicatorCustomList;
    /// <summary>
    /// Starts as Unknown, so the first SetCurrentAlbum call with a real album is not skipped by the
    /// same-album check.
    /// </summary>
    private AlbumType albumType = AlbumType.Unknown;
    /// <summary>
    /// One focused cell object per album, compared by reference against the recycled cells the
    /// tables hand back.
    /// </summary>
    private Dictionary<AlbumType, CellBase> dicFocusCellBase = new Dictionary<AlbumType, CellBase>();
    /// <summary>
    /// Table-to-label map; the custom entry is swapped among three labels by ShowEmptyLabel.
    /// </summary>
    Dictionary<TableView, UILabel> dicLabelEmptyList = new Dictionary<TableView, UILabel>();
    /// <summary>
    /// Stays null until SetCurrentAlbum picks a table; every public helper returns early while it
    /// is null.
    /// </summary>
    private TableView activeTableView = null;
    public delegate void OnActionMusicData(AlbumType albumType, int index, CellBase cellBase, CellBase.Action action, LobbyController.OnCallback onCallback = null);
    public OnActionMusicData onActionMusicData = null;
    /// <summary>
    /// Offset of the next custom page; it grows by requestPageCount after each successful page, so
    /// 0 means no page has loaded yet.
    /// </summary>
    int requestStartNo = 0;
    const int requestPageCount = 50;
    /// <summary>
    /// -1 means no custom request has started. It is set to 0 when a first-page request begins,
    /// then holds the size of the last page received. Paging continues only while it is above 0.
    /// </summary>
    int lastLoadCount = -1;
    /// <summary>
    /// Count of custom entries received so far; it sets the price tier of the next page's first
    /// entry.
    /// </summary>
    int totalLoadCount = 0;
    /// <summary>
    /// Set while a custom page request is in flight, so that repeated cell bindings near the list
    /// end do not send duplicate requests.
    /// </summary>
    bool doingRequestCustomMusicNext = false;

    /// <summary>
    /// Registers this component as data source for all six tables and sets up the default label
    /// map. ShowEmptyLabel ignores any table not added here.
    /// </summary>
    void Start()
    {
        tableViewBasic.dataDelegate = this;
        tableViewMania.dataDelegate = this;
        tableViewCustom.dataDelegate = this;
        tableViewRecent.dataDelegate = this;
        tableViewFavorite.dataDelegate = this;
        tableViewSearch.dataDelegate = this;

        dicLabelEmptyList[tableViewBasic] = labelEmptyListBasic;
        dicLabelEmptyList[tableViewMania] = labelEmptyListMania;
        dicLabelEmptyList[tableViewCustom] = labelEmptyListCustom;
        dicLabelEmptyList[tableViewRecent] = labelEmptyListRecent;
        dicLabelEmptyList[tableViewFavorite] = labelEmptyListFavorite;
        dicLabelEmptyList[tableViewSearch] = labelEmptyListSearch;
    }

    void OnBroadcastInitGameManager()
    {
        // Subscribing here makes a later change of the subscription flag refresh the visible list.
        // The restores below read saved positions for five tables; the custom table is not
        // restored, and a missing key would make the dictionary indexer throw.
        InitReactiveProperty();
        //스크롤 영역 복원
        tableViewBasic.ScrollPosition(Singleton<GameManager>.Instance.UserData.dicSaveTableView["basic"].scrollPos);
        tableViewMania.ScrollPosition(Singleton<GameManager>.Instance.UserData.dicSaveTableView["mania"].scrollPos);
        tableViewRecent.ScrollPosition(Singleton<GameManager>.Instance.UserData.dicSaveTableView["recent"].scrollPos);
        tableViewFavorite.ScrollPosition(Singleton<GameManager>.Instance.UserData.dicSaveTableView["favorite"].scrollPos);
        tableViewSearch.ScrollPosition(Singleton<GameManager>.Instance.UserData.dicSaveTableView["search"].scrollPos);
    }

    void InitReactiveProperty()
    {
        // The search table is fully reloaded because its row count depends on the subscription
        // flag. Other tables use UpdateList. AddTo ends the subscription together with this
        // component.
        Singleton<GameManager>.Instance.UserDataRP.rpSubscription.Subscribe(v =>
        {
            if (null != activeTableView)
            {
                if (tableViewSearch != activeTableView)
                {
                    activeTableView.UpdateList();
                }
                else
                {
                    activeTableView.ReloadData();
                }
            }
        })
        .AddTo(this);
    }

    bool isCustomTapOpen()
    {
        // The tab opens on either condition. Example: a subscribed user below the unlock level
        // still gets the custom list.
        bool unlockedByLevel = (Singleton<GameManager>.Instance.UserData.level >= GameConfig.CONST_LEVEL_UNLOCK_CUSTOM_LIST);
        bool isSubscribe = Singleton<GameManager>.Instance.UserDataRP.rpSubscription.Value;
        return unlockedByLevel || isSubscribe;
    }

    void ShowEmptyLabel(TableView tableView, bool show)
    {
        // the label shown stays mapped until it is hidden
        if (tableView == tableViewCustom && show)
        {
            // For the custom table only, the label to show is chosen in this order: locked tab
            // first, then offline with nothing loaded, then the ordinary empty label.
            if (!isCustomTapOpen())
            {
                dicLabelEmptyList[tableView] = labelLockListCustom;
            }
            else
            {
                if (!NetworkReachability.IsNetworkAvailable() && Singleton<MusicDataManager>.Instance.ListMusicDataCustom.Count <= 0)
                {
                    dicLabelEmptyList[tableView] = labelNeedNetworkConnect;
                }
                else
                {
                    dicLabelEmptyList[tableView] = labelEmptyListCustom;
                }
            }
        }

        // Without this check, a table that was never registered would throw on the lookup below.
        if (!dicLabelEmptyList.ContainsKey(tableView))
        {
            return;
        }

        UILabel label_empty_list = dicLabelEmptyList[tableView];
        if (show)
        {
            // The active state is only changed when it differs, so repeated calls have no effect.
            if (!label_empty_list.gameObject.activeSelf)
            {
                label_empty_list.gameObject.SetActive(true);
            }
        }
        else
        {
            if (label_empty_list.gameObject.activeSelf)
            {
                label_empty_list.gameObject.SetActive(false);
            }
        }
    }

    void ShowScrollView(bool show, bool animation, UIScrollView scrollView, TableView tableView)
    {
        if (show)
        {
            // Only a pane that is currently hidden is opened. An empty list shows its label and
            // keeps the scroll view hidden, so RequestCustomMusicNext must turn the custom view on
            // once data arrives.
            if (!scrollView.gameObject.activeSelf)
            {
                if (NumberOfCellsInTableView(tableView) <= 0)
                {
                    ShowEmptyLabel(tableView, true);
                }
                else
                {
                    ShowEmptyLabel(tableView, false);
                    
                    scrollView.gameObject.SetActive(true);
                    // Reloading after activation makes the table build its rows against the view
                    // that is now visible.
                    tableView.ReloadData();

                    if (animation)
                    {
                        // The same TweenPosition component is reused for sliding in and out; one
                        // is added the first time it is needed.
                        TweenPosition tweenPosition = tableView.GetComponent<TweenPosition>();
                        if (null == tweenPosition)
                        {
                            tweenPosition = tableView.gameObject.AddComponent<TweenPosition>();
                        }
                        tweenPosition.ResetToBeginning();
                        // Slides in from x 820 to x 80 over 0.25 seconds.
                        tweenPosition.from = new Vector3(820, 0, 0);
                        tweenPosition.to = new Vector3(80, 0, 0);
                        tweenPosition.duration = 0.25f;
                        tweenPosition.PlayForward();
                        // NGUI's SetOnFinished replaces the earlier callback. This empty one
                        // clears the deactivate callback left by a previous slide-out, so a pane
                        // that has just slid in is not switched off when the tween ends.
                        tweenPosition.SetOnFinished(new EventDelegate(() =>
                        {

                        }));
                    }
                }
            }
        }
        else
        {
            // The label is hidden even when the scroll view was never shown, which covers an empty
            // list that had only its label visible.
            ShowEmptyLabel(tableView, false);

            if (scrollView.gameObject.activeSelf)
            {
                if (animation)
                {
                    TweenPosition tweenPosition = tableView.GetComponent<TweenPosition>();
                    if (null == tweenPosition)
                    {
                        tweenPosition = tableView.gameObject.AddComponent<TweenPosition>();
                    }
                    tweenPosition.ResetToBeginning();
                    // Slides out from x 100 to x 820. With animation, the view stays active until
                    // the tween ends and is then turned off in the finish callback.
                    tweenPosition.from = new Vector3(100, 0, 0);
                    tweenPosition.to = new Vector3(820, 0, 0);
                    tweenPosition.duration = 0.25f;
                    tweenPosition.PlayForward();
                    tweenPosition.SetOnFinished(new EventDelegate(() =>
                    {
                        scrollView.gameObject.SetActive(false);
                    }));
                }
                else
                {
                    scrollView.gameObject.SetActive(false);
                }
            }
        }
    }

    public AlbumType GetCurrentAlbum()
    {
        return albumType;
    }

    /// <summary>
    /// Every pane is shown or hidden on each switch, so exactly the chosen one stays visible.
    /// Animation is used only between Music and Mania: Music to Mania slides basic out and mania
    /// in, while Music to Custom swaps instantly.
    /// </summary>
    public void SetCurrentAlbum(AlbumType albumType)
    {
        // Choosing the current album again does nothing, so panes are not re-animated and no
        // request is resent.
        if (this.albumType == albumType)
        {
            return;
        }

        bool isAnimation = false;
        if (albumType == AlbumType.Music || albumType == AlbumType.Mania)
        {
            if (this.albumType == AlbumType.Music || this.albumType == AlbumType.Mania)
            {
                isAnimation = true;
            }
        }

        ShowScrollView(albumType == AlbumType.Music ? true : false, isAnimation, scrollViewBasic, tableViewBasic);
        ShowScrollView(albumType == AlbumType.Mania ? true : false, isAnimation, scrollViewMania, tableViewMania);
        ShowScrollView(albumType == AlbumType.Custom ? true : false, false, scrollViewCustom, tableViewCustom);
        ShowScrollView(albumType == AlbumType.Search ? true : false, false, scrollViewSearch, tableViewSearch);
        ShowScrollView(albumType == AlbumType.Favorite ? true : false, false, scrollViewFavorite, tableViewFavorite);
        ShowScrollView(albumType == AlbumType.Recent ? true : false, false, scrollViewRecent, tableViewRecent);

        // The switch has no default case. An album type not listed leaves activeTableView pointing
        // at the previous table while every pane is hidden.
        this.albumType = albumType;
        switch (albumType)
        {
            case AlbumType.Music:
                activeTableView = tableViewBasic;
                break;
            case AlbumType.Mania:
                activeTableView = tableViewMania;
                break;
            case AlbumType.Custom:
                activeTableView = tableViewCustom;
                // The first custom page is requested only if the tab is open and no request has
                // ever started. An offline attempt returns before lastLoadCount is set, so it
                // stays -1 and the next visit tries again. A first request that reached the server
                // leaves it at 0, so revisiting does not request again.
                if (isCustomTapOpen() && 0 >= requestStartNo && -1 == lastLoadCount)
                {
                    // Hides the empty label that ShowScrollView may just have shown for the
                    // still-empty list, while the indicator takes its place.
                    ShowEmptyLabel(activeTableView, false);
                    RequestCustomMusicNext();
                }
                break;
            case AlbumType.Search:
                activeTableView = tableViewSearch;
                break;
            case AlbumType.Favorite:
                activeTableView = tableViewFavorite;
                break;
            case AlbumType.Recent:
                activeTableView = tableViewRecent;
                break;
        }
    }

    //포커스가 잡혀있는 셀의 곡정보:팝업용
    public MusicData GetSelectedMusicData()
    {
        // Returns the data currently bound to the focused cell object of the current album.
        // Because cells are recycled, this follows whatever row that object was last bound to.
        if (null == activeTableView)
        {
            return null;
        }
        if (!dicFocusCellBase.ContainsKey(albumType))
        {
            return null;
        }
        CellBase cellBase = dicFocusCellBase[albumType];
        if (null == cellBase)
        {
            return null;
        }
        return cellBase.GetMusicData();
    }

    //리스트 리로드
    public void ReloadActiveTableView()
    {
        if (null == activeTableView)
        {
            return;
        }
        // Reloads even while the scroll view is hidden. Only the label is toggled afterwards; a
        // hidden scroll view is not shown here.
        activeTableView.ReloadData();

        if (NumberOfCellsInTableView(activeTableView) <= 0)
        {
            ShowEmptyLabel(activeTableView, true);
        }
        else
        {
            ShowEmptyLabel(activeTableView, false);
        }
    }

    //리스트 갱신
    public void UpdateActiveTableView()
    {
        if (null == activeTableView)
        {
            return;
        }
        // Refreshes the list in place rather than rebuilding it.
        activeTableView.UpdateList();
    }

    #region OnSelectedItem & onAction

    /// <summary>
    /// Selecting the already focused cell returns early. Otherwise the old focus is cleared before
    /// the new cell is stored and focused, leaving one focused cell per album.
    /// </summary>
    void OnSelectedItem(AlbumType albumType, int cellIndex, CellBase cellBase)
    {
        if (dicFocusCellBase.ContainsKey(albumType))
        {
            if (cellBase != dicFocusCellBase[albumType])
            {
                dicFocusCellBase[albumType].SetFocus(false);
            }
            else
            {
                return;
            }
        }

        dicFocusCellBase[albumType] = cellBase;
        dicFocusCellBase[albumType].SetFocus(true);
    }

    /// <summary>
    /// The per-album wrappers exist because cell callbacks carry only an index and a cell; each one
    /// adds the album type.
    /// </summary>
    void OnRecommandSelectedItem(int cellIndex, CellBase cellBase)
    {
        OnSelectedItem(AlbumType.Music, cellIndex, cellBase);
    }

    void OnManiaSelectedItem(int cellIndex, CellBase cellBase)
    {
        OnSelectedItem(AlbumType.Mania, cellIndex, cellBase);
    }

    void OnCustomSelectedItem(int cellIndex, CellBase cellBase)
    {
        OnSelectedItem(AlbumType.Custom, cellIndex, cellBase);
    }

    void OnRecentSelectedItem(int cellIndex, CellBase cellBase)
    {
        OnSelectedItem(AlbumType.Recent, cellIndex, cellBase);
    }

    void OnFavoriteSelectedItem(int cellIndex, CellBase cellBase)
    {
        OnSelectedItem(AlbumType.Favorite, cellIndex, cellBase);
    }

    void OnSearchSelectedItem(int cellIndex, CellBase cellBase)
    {
        OnSelectedItem(AlbumType.Search, cellIndex, cellBase);
    }

    /// <summary>
    /// Forwards a cell action tagged with its album and no completion callback; nothing happens
    /// when no handler is set.
    /// </summary>
    void OnRecommandCellAction(int cellIndex, CellBase cellBase, CellBase.Action action)
    {
        if (null != onActionMusicData)
        {
            onActionMusicData(AlbumType.Music, cellIndex, cellBase, action);
        }
    }

    void OnManiaCellAction(int cellIndex, CellBase cellBase, CellBase.Action action)
    {
        if (null != onActionMusicData)
        {
            onActionMusicData(AlbumType.Mania, cellIndex, cellBase, action);
        }
    }

    void OnCustomCellAction(int cellIndex, CellBase cellBase, CellBase.Action action)
    {
        if (null != onActionMusicData)
        {
            onActionMusicData(AlbumType.Custom, cellIndex, cellBase, action);
        }
    }

    void OnRecentCellAction(int cellIndex, CellBase cellBase, CellBase.Action action)
    {
        if (null != onActionMusicData)
        {
            onActionMusicData(AlbumType.Recent, cellIndex, cellBase, action);
        }
    }

    void OnFavoriteCellAction(int cellIndex, CellBase cellBase, CellBase.Action action)
    {
        if (null != onActionMusicData)
        {
            onActionMusicData(AlbumType.Favorite, cellIndex, cellBase, action);
        }
    }

    void OnSearchCellAction(int cellIndex, CellBase cellBase, CellBase.Action action)
    {
        if (null != onActionMusicData)
        {
            onActionMusicData(AlbumType.Search, cellIndex, cellBase, action);
        }
    }

    #endregion

    //커스텀
    public void UpdateCustomList()
    {
        // Reloads whether or not the pane is visible and leaves the empty label unchanged.
        tableViewCustom.ReloadData();
    }

    //검색
    public void UpdateSearchList()
    {
        tableViewSearch.ReloadData();
    }

    void RequestCustomMusicNext()
    {
        // Offline, the empty label is shown only if the custom list is on screen and empty.
        // ShowEmptyLabel then picks the lock or network label. The busy flag is not set, so a
        // later call can try again.
        if (!NetworkReachability.IsNetworkAvailable())
        {
            if (tableViewCustom == activeTableView && Singleton<MusicDataManager>.Instance.ListMusicDataCustom.Count <= 0)
            {
                ShowEmptyLabel(activeTableView, true);
            }
            return;
        }

        if (doingRequestCustomMusicNext)
        {
            return;
        }
        doingRequestCustomMusicNext = true;

        // Only the first page resets the counters and shows the indicator; later pages load
        // without it.
        if (0 >= requestStartNo)
        {
            lastLoadCount = 0;
            totalLoadCount = 0;

            if (!indicatorCustomList.gameObject.activeSelf)
            {
                indicatorCustomList.gameObject.SetActive(true);
            }
        }

        // Requests requestPageCount (50) entries starting at requestStartNo; the result arrives in
        // the callback below.
        Singleton<ServerApiManager>.Instance.SendCustomMidiList(this.gameObject, requestStartNo, requestPageCount, Singleton<GameManager>.Instance.UserData.flagCode,
            (bool bSuccessed, HttpStatusCode httpStatusCode, List<CustomMusicData> listCustomMusicData) =>
            {
                if (indicatorCustomList.gameObject.activeSelf)
                {
                    indicatorCustomList.gameObject.SetActive(false);
                }

                if (bSuccessed)
                {
                    // Prices depend on each entry's position across all pages, starting from
                    // totalLoadCount rather than from the request offset.
                    int index = totalLoadCount;
                    // The offset advances by the full page size however many entries came back. A
                    // page of 0 entries sets lastLoadCount to 0, which stops further paging from
                    // TableCellAtIndex.
                    requestStartNo += requestPageCount;
                    lastLoadCount = null != listCustomMusicData ? listCustomMusicData.Count : 0;
                    totalLoadCount += lastLoadCount;

                    foreach (CustomMusicData customMusicData in listCustomMusicData)
                    {
                        MusicData musicData = new MusicData(customMusicData);

                        // Price tiers by overall position: 0 to 1 cost jewels; 2 to 4 cost 1000
                        // coins; 5 to 9 cost 750; 10 to 19 cost 600; 20 to 39 cost 400; 40 to 79
                        // cost 300; 80 to 159 cost 200; all later entries cost 100. Example: the
                        // second page begins at index 50, so its first entry costs 300 coins.
                        if (index < 2)
                        {
                            musicData.lockJewel = GameConfig.CONST_PRICE_DIAMOND_CUSTOM_UNLOCK;
                        }
                        else if (index < 5)
                        {
                            musicData.lockCoin = 1000;
                        }
                        else if (index < 10)
                        {
                            musicData.lockCoin = 750;
                        }
                        else if (index < 20)
                        {
                            musicData.lockCoin = 600;
                        }
                        else if (index < 40)
                        {
                            musicData.lockCoin = 400;
                        }
                        else if (index < 80)
                        {
                            musicData.lockCoin = 300;
                        }
                        else if (index < 160)
                        {
                            musicData.lockCoin = 200;
                        }
                        else
                        {
                            musicData.lockCoin = 100;
                        }

                        Singleton<MusicDataManager>.Instance.AddCustomMusic(musicData);
                        index++;
                    }

                    // The scroll view is turned on here because ShowScrollView leaves it hidden
                    // while the list is empty. When the pane is not active, only the data is
                    // reloaded.
                    if (tableViewCustom == activeTableView && 0 < Singleton<MusicDataManager>.Instance.ListMusicDataCustom.Count)
                    {
                        ShowEmptyLabel(tableViewCustom, false);
                        scrollViewCustom.gameObject.SetActive(true);
                        tableViewCustom.ReloadData();
                    }
                    else
                    {
                        tableViewCustom.ReloadData();
                    }
                }
                else
                {
                    // On failure the counters are not advanced, so the next call requests the same
                    // offset again.
                    if (tableViewCustom == activeTableView && 0 >= Singleton<MusicDataManager>.Instance.ListMusicDataCustom.Count)
                    {
                        ShowEmptyLabel(tableViewCustom, true);
                    }
                }

                // Cleared on both success and failure so that further pages can be requested.
                doingRequestCustomMusicNext = false;
            });
    }

    public int TableCellHeightForIndex(TableView tableView, int index)
    {
        // Row 0 of the custom table is the taller notice cell; all other rows in every table are
        // 140 high.
        if (tableView == tableViewCustom && index == 0)
        {
            return 300;
        }
        return 140;
    }

    public GameObject GetTableCellPrefab(TableView tableView, int index)
    {
        GameObject prefab = null;

        MusicData musicData = null;
        if (tableView == tableViewBasic)
        {
            musicData = Singleton<MusicDataManager>.Instance.ListMusicDataBasic[index];
        }
        else if (tableView == tableViewMania)
        {
            musicData = Singleton<MusicDataManager>.Instance.ListMusicDataMania[index];
        }
        else if (tableView == tableViewCustom)
        {
            // Row 0 of the custom table is the notice prefab, so custom rows map to list index
            // minus one. Example: row 3 shows ListMusicDataCustom[2].
            if (index == 0)
            {
                return Resources.Load("Prefabs_Cell/CellNoticeCustomMusic") as GameObject;
            }
            musicData = Singleton<MusicDataManager>.Instance.ListMusicDataCustom[index - 1];
        }
        else if (tableView == tableViewRecent)
        {
            musicData = Singleton<MusicDataManager>.Instance.ListMusicDataRecent[index];
        }
        else if (tableView == tableViewFavorite)
        {
            musicData = Singleton<MusicDataManager>.Instance.ListMusicDataFavorite[index];
        }
        else if (tableView == tableViewSearch)
        {
            musicData = Singleton<MusicDataManager>.Instance.ListMusicDataSearch[index];
        }

        // The prefab follows the entry's type. Normal songs use the narrow cell in basic and mania
        // and the wide cell elsewhere. Any other type returns null.
        if (MusicDataType.Normal == musicData.musicDataType)
        {
            if (tableView == tableViewBasic || tableView == tableViewMania)
            {
                prefab = Resources.Load("Prefabs_Cell/CellMusic") as GameObject;
            }
            else
            {
                prefab = Resources.Load("Prefabs_Cell/CellMusicWide") as GameObject;
            }
        }
        else if (MusicDataType.EmptySlot == musicData.musicDataType)
        {
            prefab = Resources.Load("Prefabs_Cell/CellEmptySlot") as GameObject;
        }
        else if (MusicDataType.AddSlot == musicData.musicDataType)
        {
            prefab = Resources.Load("Prefabs_Cell/CellAddSlot") as GameObject;
        }
        else if (MusicDataType.WebSearch == musicData.musicDataType)
        {
            prefab = Resources.Load("Prefabs_Cell/CellWebSearch") as GameObject;
        }
        return prefab;
    }

    /// <summary>
    /// Called for every row the table binds, often on recycled objects. Each branch checks the cell
    /// and the bounds, marks the cell selected only when it is the album's focused object, rebinds
    /// the callbacks for its album, and then fills in the data.
    /// </summary>
    public void TableCellAtIndex(TableView tableView, GameObject recycleObject, int index, bool selected)
    {
        bool isSelected = false;

        if (tableView == tableViewBasic)
        {
            CellBase cellBase = recycleObject.GetComponent<CellBase>();
            if (null == cellBase)
            {
                return;
            }
            if (index < 0 || index >= Singleton<MusicDataManager>.Instance.ListMusicDataBasic.Count)
            {
                return;
            }
            if (dicFocusCellBase.ContainsKey(AlbumType.Music))
            {
                isSelected = (cellBase == dicFocusCellBase[AlbumType.Music]) ? true : false;
            }

            cellBase.onSelectedItem = OnRecommandSelectedItem;
            cellBase.onAction = OnRecommandCellAction;
            cellBase.SetMusicData(index, Singleton<MusicDataManager>.Instance.ListMusicDataBasic[index], false, isSelected);
        }
        else if (tableView == tableViewMania)
        {
            CellBase cellBase = recycleObject.GetComponent<CellBase>();
            if (null == cellBase)
            {
                return;
            }
            if (index < 0 || index >= Singleton<MusicDataManager>.Instance.ListMusicDataMania.Count)
            {
                return;
            }
            if (dicFocusCellBase.ContainsKey(AlbumType.Mania))
            {
                isSelected = (cellBase == dicFocusCellBase[AlbumType.Mania]) ? true : false;
            }

            cellBase.onSelectedItem = OnManiaSelectedItem;
            cellBase.onAction = OnManiaCellAction;
            cellBase.SetMusicData(index, Singleton<MusicDataManager>.Instance.ListMusicDataMania[index], false, isSelected);
        }
        else if (tableView == tableViewCustom)
        {
            // The notice row at 0 has no music data and is left as the prefab built it; the
            // remaining rows shift down by one to index the list.
            if (0 >= index)
            {
                return;
            }
            index -= 1;

            CellBase cellBase = recycleObject.GetComponent<CellBase>();
            if (null == cellBase)
            {
                return;
            }

            List<MusicData> listMusicData = Singleton<MusicDataManager>.Instance.ListMusicDataCustom;
            if (index < 0 || index >= listMusicData.Count)
            {
                return;
            }
            if (dicFocusCellBase.ContainsKey(AlbumType.Custom))
            {
                isSelected = (cellBase == dicFocusCellBase[AlbumType.Custom]) ? true : false;
            }

            cellBase.onSelectedItem = OnCustomSelectedItem;
            cellBase.onAction = OnCustomCellAction;
            cellBase.SetMusicData(index, listMusicData[index], false, isSelected);

            // Binding the last custom entry fetches the next page while the last page was not
            // empty. Example: 50 entries give 51 rows, and binding row 50 gives index 49, which is
            // at least 49, so the next page is requested.
            if (index >= listMusicData.Count - 1 && lastLoadCount > 0)
            {
                RequestCustomMusicNext();
            }
        }
        else if (tableView == tableViewRecent)
        {
            CellBase cellBase = recycleObject.GetComponent<CellBase>();
            if (null == cellBase)
            {
                return;
            }
            if (index < 0 || index >= Singleton<MusicDataManager>.Instance.ListMusicDataRecent.Count)
            {
                return;
            }
            if (dicFocusCellBase.ContainsKey(AlbumType.Recent))
            {
                isSelected = (cellBase == dicFocusCellBase[AlbumType.Recent]) ? true : false;
            }

            cellBase.onSelectedItem = OnRecentSelectedItem;
            cellBase.onAction = OnRecentCellAction;
            // Recent and search pass true as the third SetMusicData argument; the other lists pass
            // false.
            cellBase.SetMusicData(index, Singleton<MusicDataManager>.Instance.ListMusicDataRecent[index], true, isSelected);
        }
        else if (tableView == tableViewFavorite)
        {
            CellBase cellBase = recycleObject.GetComponent<CellBase>();
            if (null == cellBase)
            {
                return;
            }
            if (index < 0 || index >= Singleton<MusicDataManager>.Instance.ListMusicDataFavorite.Count)
            {
                return;
            }
            if (dicFocusCellBase.ContainsKey(AlbumType.Favorite))
            {
                isSelected = (cellBase == dicFocusCellBase[AlbumType.Favorite]) ? true : false;
            }

            cellBase.onSelectedItem = OnFavoriteSelectedItem;
            cellBase.onAction = OnFavoriteCellAction;
            cellBase.SetMusicData(index, Singleton<MusicDataManager>.Instance.ListMusicDataFavorite[index], false, isSelected);
        }
        else if (tableView == tableViewSearch)
        {
            CellBase cellBase = recycleObject.GetComponent<CellBase>();
            if (null == cellBase)
            {
                return;
            }
            if (index < 0 || index >= Singleton<MusicDataManager>.Instance.ListMusicDataSearch.Count)
            {
                return;
            }
            if (dicFocusCellBase.ContainsKey(AlbumType.Search))
            {
                isSelected = (cellBase == dicFocusCellBase[AlbumType.Search]) ? true : false;
            }

            cellBase.onSelectedItem = OnSearchSelectedItem;
            cellBase.onAction = OnSearchCellAction;
            cellBase.SetMusicData(index, Singleton<MusicDataManager>.Instance.ListMusicDataSearch[index], true, isSelected);
        }
    }

    public int NumberOfCellsInTableView(TableView tableView)
    {
        if (tableView == tableViewBasic)
        {
            return Singleton<MusicDataManager>.Instance.ListMusicDataBasic.Count;
        }
        else if (tableView == tableViewMania)
        {
            return Singleton<MusicDataManager>.Instance.ListMusicDataMania.Count;
        }
        else if (tableView == tableViewCustom)
        {
            // Custom rows are zero while the tab is locked or the list is empty; otherwise one row
            // is added for the notice. Example: 50 loaded entries give 51 rows.
            int cnt = 0;
            if (isCustomTapOpen())
            {
                cnt = Singleton<MusicDataManager>.Instance.ListMusicDataCustom.Count;
            }
            return (0 < cnt ? Singleton<MusicDataManager>.Instance.ListMusicDataCustom.Count + 1 : 0);
        }
        else if (tableView == tableViewRecent)
        {
            return Singleton<MusicDataManager>.Instance.ListMusicDataRecent.Count;
        }
        else if (tableView == tableViewFavorite)
        {
            return Singleton<MusicDataManager>.Instance.ListMusicDataFavorite.Count;
        }
        else if (tableView == tableViewSearch)
        {
            bool isSubscribe = false;
            isSubscribe = Singleton<GameManager>.Instance.UserDataRP.rpSubscription.Value;

            // A subscribed user gets one row fewer than the search list holds, so the list's last
            // element is never bound.
            return Singleton<MusicDataManager>.Instance.ListMusicDataSearch.Count - (isSubscribe ? 1 : 0);
        }
        // A table not handled above reports no rows.
        return 0;
    }
}
