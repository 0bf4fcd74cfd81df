/*
 * Keeps a vertical list inside an NGUI scroll view that builds objects only for the rows currently
 * on screen. DoReloadData asks dataDelegate for the row count and each height, lays the rows end
 * to end in arrayCellInfoData, and sizes the widget to the total height. UpdateList compares each
 * row's span with the visible band taken from scrollPosition. Rows entering the band take an
 * object from a per-prefab MemoryPool, and rows leaving it give the object back. The public
 * request methods only set flags, and Update acts on them on a later frame. scrollPosition is
 * always the panel's offset from startingScrollPosition.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TableView : UIWidgetContainer
{
    // 表示デフォルトセルの高さ
    public int ListCellDefaultHeight = 0;

    /// <summary>
    /// データ生成側とのやりとり行うためのクラスを登録します。
    /// </summary>
    public IDataDelegate dataDelegate = null;

    /// <summary>
    /// セルの高さ調整用の値
    /// </summary>
    public float cellYRate = 0;

    // パネル
    private UIPanel panel = null;

    // スクロールビュー
    private UIScrollView scrollView = null;

    // ドラッグビュー
    private UIDragScrollView dragScrollView = null;

    // 上のガイド用ウィジェット
    private UIWidget widgetTop = null;

    // 下のガイド用ウィジェット
    private UIWidget widgetBottom = null;

    /// <summary>
    /// Request flags are set by the public methods and consumed by Update, so the work runs on a
    /// later frame than the call.
    /// </summary>
    private bool requestReloadData      = false;
    private bool requestScroll          = false;
    private bool requestScrollCell      = false;
    private bool requestScrollAlwaysTop = false;
    /// <summary>
    /// Set by onScrollDragStarted and cleared by onScrollStoppedMoving. While it is true, Update
    /// refreshes the rows every frame and holds back scroll requests.
    /// </summary>
    private bool dragging               = false;
    /// <summary>
    /// Becomes true only in OnDimensionsChanged. From then on, UpdateList and Update recompute
    /// scrollPosition from the panel instead of trusting the stored value.
    /// </summary>
    private bool setupScrollPosition    = false;

    private float requestScrollPosY = 0f;
    /// <summary>
    /// -1 means no cell request; DoScrollCell ignores any negative index.
    /// </summary>
    private int requestScrollIndex = -1;

    // 開始時スクロールポジション
    private Vector3 startingScrollPosition = Vector3.zero;

    // スクロールポジション
    private Vector3 scrollPosition = Vector3.zero;

    /// <summary>
    /// セルのデータ
    /// </summary>
    private class CellInfoData
    {
        /// <summary>
        /// top and bottom are pixel offsets from the list's start, growing downward. gameObject is
        /// null while the row is off screen, and prefab records which pool the object must go back
        /// to.
        /// </summary>
        public int index;
        public int top;
        public int bottom;
        public int height;
        public GameObject prefab;
        public GameObject gameObject;
        public CellInfoData(int index, int top, int height, GameObject prefab, GameObject gameObject)
        {
            this.index = index;
            this.top = top;
            this.height = height;
            // Worked example: top 300 and height 80 give bottom 380, and the next row starts
            // there.
            this.bottom = this.top + this.height;
            this.prefab = prefab;
            this.gameObject = gameObject;
        }
    }

    // セルの位置と高さの計算用に持っておく
    private CellInfoData[] arrayCellInfoData = null;

    // メモリプール
    private Dictionary<GameObject, MemoryPool> dicMemoryPoolCell = new Dictionary<GameObject, MemoryPool>();

    /// <summary>
    /// テーブルビューデリゲート
    /// </summary>
    public interface IDataDelegate
    {
        /// <summary>
        /// セルの高さを返す
        /// </summary>
        /// <returns>The cell height for index.</returns>
        /// <param name="tableView">Table view.</param>
        /// <param name="index">Index.</param>
        int TableCellHeightForIndex(TableView tableView, int index);

        /// <summary>
        /// リストセルプレファブを取得
        /// </summary>
        /// <returns>The table cell prefab.</returns>
        /// <param name="tableView">Table view.</param>
        /// <param name="index">Index.</param>
        GameObject GetTableCellPrefab(TableView tableView, int index);

        /// <summary>
        /// リストセル情報を提供する機構
        /// </summary>
        /// <returns>The table cell.</returns>
        /// <param name="tableView">Table view.</param>
        /// <param name="recycleObject">Recycle object.</param>
        /// <param name="index">Index.</param>
        /// <param name="selected">If set to <c>true</c> selected.</param>
        void TableCellAtIndex(TableView tableView, GameObject recycleObject, int index, bool selected);

        /// <summary>
        /// リスト表示内のセル総数を返す
        /// </summary>
        /// <returns>The of cells in table view.</returns>
        /// <param name="tableView">Table view.</param>
        int NumberOfCellsInTableView(TableView tableView);
    }

    private void Awake()
    {}

    void Start ()
    {
        // Both the panel and the scroll view are searched from this object upward, so the table
        // must sit under them. Later methods use panel without a null check.
        panel = NGUITools.FindInParents<UIPanel>(gameObject);
        scrollView = NGUITools.FindInParents<UIScrollView>(gameObject);
        if (null != scrollView)
        {
            // A top pivot aligns the content to the panel's top edge, which matches rows laid out
            // downward from y 0.
            scrollView.contentPivot = UIWidget.Pivot.Top;
            scrollView.onDragStarted += this.onScrollDragStarted;
            scrollView.onDragFinished += this.onScrollDragFinished;
            scrollView.onStoppedMoving += this.onScrollStoppedMoving;

            // An existing UIDragScrollView is kept; a new one is added and linked only when none
            // is present.
            dragScrollView = gameObject.GetComponent<UIDragScrollView>();
            if (null == dragScrollView)
            {
                dragScrollView = gameObject.AddComponent<UIDragScrollView>();
                dragScrollView.scrollView = scrollView;
            }
        }

        // The trigger collider and the UIButton are each added only when the object has none.
        if (null == gameObject.GetComponent<BoxCollider>())
        {
            BoxCollider boxCollider = gameObject.AddComponent<BoxCollider>();
            boxCollider.isTrigger = true;
        }

        if (null == gameObject.GetComponent<UIButton>())
        {
            UIButton uiButton = gameObject.AddComponent<UIButton>();
            uiButton.tweenTarget = gameObject;
        }

        // スクロールの上
        GameObject guideTop = null;
        // Two 1x1 guide widgets mark the content's top and bottom. DoReloadData moves the bottom
        // one to the full list height, so the content bounds span every row even though only
        // visible rows have objects.
        guideTop = new GameObject("GuideTop");

        
        guideTop.transform.parent = transform;
        guideTop.transform.localPosition = Vector3.zero;
        guideTop.transform.localRotation = Quaternion.identity;
        guideTop.transform.localScale = Vector3.one;
        guideTop.layer = gameObject.layer;
        widgetTop = guideTop.AddComponent<UIWidget>();

        // スクロールの下
        var guideBottom = new GameObject("GuideBottom");
        guideBottom.transform.parent = transform;
        guideBottom.transform.localPosition = Vector3.zero;
        guideBottom.transform.localRotation = Quaternion.identity;
        guideBottom.transform.localScale = Vector3.one;
        guideBottom.layer = gameObject.layer;
        widgetBottom = guideBottom.AddComponent<UIWidget>();

        // The first reload runs on the first Update rather than here.
        requestReloadData = true;

        var widget = GetComponent<UIWidget>();
        if (null != widget)
        {
            // Assigning with = replaces any handler already on onChange.
            widget.onChange = OnDimensionsChanged;
        }
    }

    /// <summary>
    /// When the widget's size changes, the scroll view is reset and that reset spot becomes the new
    /// origin. The view then moves back by the stored scrollPosition, so the user's offset is kept.
    /// setupScrollPosition stays on from here.
    /// </summary>
    private void OnDimensionsChanged()
    {
        scrollView.ResetPosition();
        setupScrollPosition = true;
        startingScrollPosition = scrollView.panel.cachedTransform.localPosition;
        scrollView.MoveRelative(scrollPosition);
        scrollView.UpdatePosition();
        UpdateList();
    }
    /// <summary>
    /// Adds a DragTableView to every object in the cell that has a UIDragScrollView, then destroys
    /// all of those UIDragScrollViews. The second loop runs after the first, so every object
    /// already has its replacement when the original goes; Unity carries out Destroy at the end of
    /// the frame.
    /// </summary>
    private void ChangeDragScrollViewToDragTableView(GameObject gameObject)
    {
            UIDragScrollView[] uiDragScrollViews = gameObject.GetComponentsInChildren<UIDragScrollView>();
            foreach (UIDragScrollView item in uiDragScrollViews)
            {
                DragTableView dragTableView = item.gameObject.GetComponent<DragTableView>();
                if (null == dragTableView)
                {
                    dragTableView = item.gameObject.AddComponent<DragTableView>();
                }
            }

            foreach (var item in uiDragScrollViews)
            {
                Destroy(item);
            }
        }

    /// <summary>
    /// Factory given to MemoryPool.Create. It instantiates the pool's prefab under this table with
    /// a Top pivot and swaps in the drag components. The object is returned inactive, or null when
    /// the pool has no prefab.
    /// </summary>
    private GameObject OnCreateCellGameObject(MemoryPool memoryPool)
    {
        GameObject cellObject;

        if (null != memoryPool.PrefabObject)
        {
            cellObject = GameObject.Instantiate(memoryPool.PrefabObject) as GameObject;
        }
        else
        {
            return null;
        }
        // The object is active during setup because GetComponentsInChildren skips inactive objects
        // by default; it is deactivated again before going to the pool.
        cellObject.SetActive(true);

        Transform cellTransform = cellObject.transform;
        cellTransform.parent        = this.transform;
        cellTransform.localPosition = Vector3.zero;
        cellTransform.localRotation = Quaternion.identity;
        cellTransform.localScale    = Vector3.one;
        cellObject.layer        = this.gameObject.layer;
        UIWidget uiWidget = cellObject.GetComponent<UIWidget>();
        if (null != uiWidget)
        {
            uiWidget.pivot = UIWidget.Pivot.Top;
        }

        ChangeDragScrollViewToDragTableView(cellObject);

        cellObject.SetActive(false);

        return cellObject;
    }

    /// <summary>
    /// Called by the pool on removal; it clears scrollView and mScroll on every DragTableView
    /// inside the object.
    /// </summary>
    private void OnRemovePoolGameObject(MemoryPool memoryPool, GameObject gameObject)
    {
        DragTableView[] dragTableViews = gameObject.GetComponentsInChildren<DragTableView>();
        foreach(DragTableView item in dragTableViews)
        {
            item.scrollView = null;
            item.mScroll    = null;
        }
    }

    void Update ()
    {
        
        // A reload uses the whole frame, and pending scroll requests wait for the next Update.
        if (requestReloadData)
        {
            // リロードリクエスト
            requestReloadData = false;
            DoReloadData();

            return;
        }

        if (null != scrollView)
        {
            
            // While dragging, rows are refreshed every frame. Scroll requests stay pending until
            // the drag ends, because the else branch runs only when not dragging.
            if (dragging)
            {
                if (true == setupScrollPosition)
                {
                    scrollPosition = scrollView.panel.cachedTransform.localPosition - startingScrollPosition;
                }
                UpdateList();
            }
            else
            {
                // The position request runs before the cell request. Both move relative to the
                // current position, so if both are set together their moves add up.
                if (requestScroll)
                {
                    requestScroll = false;
                    DoScrollPosition();
                }

                if (requestScrollCell)
                {
                    requestScrollCell = false;
                    DoScrollCell();
                }
            }
        }
    }

    /// <summary>
    /// ドラッグ開始時
    /// </summary>
    private void onScrollDragStarted()
    {
        dragging = true;
    }

    /// <summary>
    /// ドラッグ終了時
    /// </summary>
    private void onScrollDragFinished()
    {}

    /// <summary>
    /// スクロール停止時
    /// </summary>
    private void onScrollStoppedMoving()
    {
        // The final refresh happens only when this stop ends a drag. Requested scrolls refresh the
        // list themselves.
        if (null != scrollView && true == dragging)
        {
            scrollPosition = scrollView.panel.cachedTransform.localPosition - startingScrollPosition;
            UpdateList();
        }
        dragging = false;
    }

    /// <summary>
    /// セルを全てプールに返す
    /// </summary>
    private void ReleaseData()
    {
        if (arrayCellInfoData == null)
        {
            return;
        }

        foreach (CellInfoData item in arrayCellInfoData)
        {
            // Each live row object is set active and handed back to its prefab's pool. If no pool
            // is found, the object is only dropped from the record.
            if (null != item.gameObject)
            {
                item.gameObject.SetActive(true);
                MemoryPool memoryPool;
                if (true == dicMemoryPoolCell.TryGetValue(item.prefab, out memoryPool))
                {
                    memoryPool.RemoveItem(item.gameObject);
                }
                item.gameObject = null;
            }
        }

        arrayCellInfoData = null;
    }

    /// <summary>
    /// リロードデータ処理
    /// </summary>
    private void DoReloadData()
    {
        if (null == scrollView)
        {
            return;
        }
        if (null == dataDelegate)
        {
            return;
        }

        // Existing row objects return to their pools before the row array is replaced.
        ReleaseData();

        int numOfCells = dataDelegate.NumberOfCellsInTableView(this);
        arrayCellInfoData = new CellInfoData[numOfCells];

        // Worked example: delegate heights 100, 0 and 80, with a default of 60, give tops 0, 100
        // and 160 and a total height of 240.
        int top = 0;
        int height = 0;
        for (int i = 0; i < numOfCells; i++)
        {
            height = dataDelegate.TableCellHeightForIndex(this, i);
            if (0 >= height)
            {
                height = ListCellDefaultHeight;
            }

            arrayCellInfoData[i] = new CellInfoData(i, top, height, null, null);

            top += height;
        }

        if (null != widgetTop)
        {
            widgetTop.SetRect(0, 0, 1, 1);
        }
        if (null != widgetBottom)
        {
            // The bottom guide sits at minus the total height, so the bounds run from 0 to -top.
            widgetBottom.SetRect(0, -top, 1, 1);
        }

        UpdateList();

        UIWidget widget = GetComponent<UIWidget>();
        // The widget's height becomes the total list height. GetComponent is used here without a
        // null check.
        widget.SetDimensions(widget.width, top);

        Vector2 viewSize = panel.GetViewSize();
        // When the content is shorter than the view, the bottom guide moves to the view height.
        // For example, a total of 240 in a 600-high view puts the guide at -600.
        if (top < viewSize.y && null != widgetBottom)
        {
            widgetBottom.SetRect(0, -viewSize.y, 1, 1);
        }
    }

    /// <summary>
    /// Dos the scroll position.
    /// </summary>
    public void DoScrollPosition()
    {
        if (null == dataDelegate)
        {
            return;
        }

        Vector2 viewSize = panel.GetViewSize();

        Vector3 scrollPosition = new Vector3(0, requestScrollPosY); 
        scrollView.MoveRelative(scrollPosition);

        scrollView.UpdatePosition();
        startingScrollPosition = scrollView.panel.cachedTransform.localPosition - this.scrollPosition - scrollPosition;
        this.scrollPosition = scrollView.panel.cachedTransform.localPosition - startingScrollPosition;

        UpdateList();
    }

    /// <summary>
    /// Dos the scroll cell.
    /// </summary>
    public void DoScrollCell()
    {
        if (null == dataDelegate || 0 > requestScrollIndex)
        {
            return;
        }

        // The sum covers rows before the index when alwaysTop is set, and includes the row itself
        // otherwise. Heights come from the delegate, with the default-height substitution done in
        // DoReloadData.
        int top = 0;
        int finish = requestScrollAlwaysTop ? requestScrollIndex : requestScrollIndex + 1;
        for (int i = 0; i < finish; i++)
        {
            int height = dataDelegate.TableCellHeightForIndex(this, i);
            if (0 >= height)
            {
                height = ListCellDefaultHeight;
            }
            top += height;
        }

        Vector2 viewSize = panel.GetViewSize();

        Vector3 scrollPosition = Vector3.zero;

        // Worked example with 100-high rows, index 5 and a 300 view: alwaysTop moves 500, putting
        // row 5 at the top. Otherwise the sum is 600 and the view moves 300, putting row 5's
        // bottom at the view's bottom. A sum of 300 or less leaves the view where it is. The move
        // is relative, not absolute.
        if (requestScrollAlwaysTop)
        {
            scrollPosition = new Vector3(0, top);
        }
        else if (top > viewSize.y)
        {
            top -= (int)viewSize.y;
            scrollPosition = new Vector3(0, top);
        }

        scrollView.MoveRelative(scrollPosition);
        scrollView.UpdatePosition();

        this.scrollPosition = scrollView.panel.cachedTransform.localPosition - startingScrollPosition;

        UpdateList();
    }

    /// <summary>
    /// リロード要求
    /// </summary>
    public virtual void ReloadData()
    {
        requestReloadData = true;
    }

    /// <summary>
    /// 表示範囲のセルを更新
    /// </summary>
    public virtual void UpdateList()
    {
        if (arrayCellInfoData == null)
        {
            return;
        }

        // The visible band runs from scrollPosition.y to scrollPosition.y plus the view height, in
        // list pixels. For scroll 150 and view 300 the band is 150 to 450: a row spanning 100 to
        // 160 overlaps it, and a row spanning 450 to 500 does not.
        Vector2 viewSize = panel.GetViewSize();

        if (setupScrollPosition)
        {
            scrollPosition = scrollView.panel.cachedTransform.localPosition - startingScrollPosition;
        }

        int top = (int)scrollPosition.y;
        int bottom = (int)(scrollPosition.y + viewSize.y);
        
        foreach (CellInfoData cellInfoData in arrayCellInfoData)
        {
            // 表示範囲内かどうか
            if (cellInfoData.bottom > top && cellInfoData.top < bottom)
            {
                if (null == cellInfoData.gameObject)
                {
                    // Pools are keyed by prefab. The first use of a prefab creates its pool with 5
                    // objects from OnCreateCellGameObject.
                    GameObject prefab = dataDelegate.GetTableCellPrefab(this, cellInfoData.index);

                    MemoryPool memoryPool;
                    if (false == dicMemoryPoolCell.TryGetValue(prefab, out memoryPool))
                    {
                        memoryPool = new MemoryPool();
                        memoryPool.PrefabObject = prefab;
                        memoryPool.Create(5, OnCreateCellGameObject, OnRemovePoolGameObject);

                        dicMemoryPoolCell.Add(prefab, memoryPool);
                    }
                    cellInfoData.prefab = prefab;

                    cellInfoData.gameObject = memoryPool.NewItem();

                    // A reused row's DragTableView has mScroll cleared before the row is shown
                    // again.
                    DragTableView dragTableView = cellInfoData.gameObject.GetComponent<DragTableView>();
                    if (null != dragTableView)
                    {
                        dragTableView.mScroll = null;
                    }
                    // The object stays inactive while it is reparented and placed, and is
                    // activated only after the delegate has filled it.
                    cellInfoData.gameObject.SetActive(false);

                    Transform cellTransform = cellInfoData.gameObject.transform;
                    cellTransform.parent = this.transform;
                    cellTransform.localPosition = new Vector3(0, (-cellInfoData.top - (cellInfoData.height / 2 - (cellYRate * (cellInfoData.height / 2)))), 0);
                    cellTransform.localRotation = Quaternion.identity;
                    cellTransform.localScale = Vector3.one;
                    cellInfoData.gameObject.layer = gameObject.layer;
                    UIWidget uiWidget = cellInfoData.gameObject.GetComponent<UIWidget>();
                    if (null != uiWidget)
                    {
                        uiWidget.pivot = UIWidget.Pivot.Top;
                    }
                }

                // The delegate is called for every visible row on every update, not only for newly
                // placed rows. Contents and selection state are therefore refreshed each time.
                dataDelegate.TableCellAtIndex(this, cellInfoData.gameObject, cellInfoData.index, (selectIndex == cellInfoData.index) ? true : false);
                cellInfoData.gameObject.SetActive(true);
            }
            else if (null != cellInfoData.gameObject)
            {
                // A row that leaves the band is reset to the local origin and returned to its
                // pool, and its record forgets the object.
                Transform cellTransform = cellInfoData.gameObject.transform;
                cellTransform.localPosition = Vector3.zero;
                cellTransform.localRotation = Quaternion.identity;
                cellTransform.localScale = Vector3.one;
                MemoryPool memoryPool;
                if (true == dicMemoryPoolCell.TryGetValue(cellInfoData.prefab, out memoryPool))
                {
                    memoryPool.RemoveItem(cellInfoData.gameObject);
                }
                cellInfoData.gameObject = null;
            }
        }
    }

    /// <summary>
    /// スクロール位置を要求
    /// </summary>
    /// <param name="scrollY">Scroll y.</param>
    public void ScrollPosition(float scrollY)
    {
        if (null == dataDelegate)
        {
            return;
        }

        requestScroll = true;
        requestScrollPosY = scrollY;
    }

    /// <summary>
    /// 指定セルへのスクロールを要求
    /// </summary>
    /// <param name="indexScroll">Index scroll.</param>
    /// <param name="alwaysTop">If set to <c>true</c> always top.</param>
    public void ScrollCell(int indexScroll, bool alwaysTop=false)
    {
        if (null == dataDelegate)
        {
            return;
        }

        requestScrollCell = true;
        requestScrollIndex = indexScroll;
        requestScrollAlwaysTop = alwaysTop;
    }

    /// <summary>
    /// -1 means no selection. Select redraws nothing; the new value shows at the next UpdateList.
    /// </summary>
    private int selectIndex = -1;
    public void Select(int index)
    {
        selectIndex = index;
    }

    /// <summary>
    /// フォーカス情報を取得
    /// </summary>
    /// <param name="scrollPos">Scroll position.</param>
    public bool GetFocusInfo(out float scrollPos)
    {
        if (null == scrollView)
        {
            scrollPos = 0f;
            return false;
        }

        scrollPos = scrollView.panel.cachedTransform.localPosition.y - startingScrollPosition.y;

        return true;
    }

    /// <summary>
    /// フォーカス情報をセットアップ
    /// </summary>
    /// <param name="scrollPos">Scroll position.</param>
    /// <param name="selectIndex">Select index.</param>
    public void SetFocusInfo(float scrollPos, int selectIndex)
    {
        this.selectIndex = selectIndex;
        scrollView.MoveRelative(new Vector3(0, scrollPos, 0));
        scrollView.UpdatePosition();
        this.scrollPosition = scrollView.panel.cachedTransform.localPosition - startingScrollPosition;
        UpdateList();
    }
}
