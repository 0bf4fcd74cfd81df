/*
 * Tracks each finger across frames and turns raw touches into tile events. EnableTileTouch
 * subscribes TouchInfoUpdate to every frame, and each pass routes Began, Moved and Ended (or
 * Canceled) touches to DoTouchBegin, DoTouchMoved and DoTouchEnded, then sends an idle event to
 * every finger still tracked. Per-finger state lives in a TileTouchInfo keyed by finger id, created
 * on press and dropped on release. GetRaycastObject does the hit test, and a press that finds no
 * tile, and no popup or tap panel over it, is passed to TileRail as an empty-lane tap. The layer
 * masks are set in Start, so hit tests rely on Start having run.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UniRx;
using UniRx.Triggers;

/// <summary>
/// Per-finger state handed to the Tile callbacks. touchCollideRail is the lane where the finger was
/// last over its selected tile, and touchRail is the lane it is in now. The press hit point stays
/// fixed while the move hit point follows the finger, and the delta is move minus press.
/// </summary>
public class TileTouchInfo
{
    public Vector2 vtTouchPosition;
    public Vector3 vtPressHitPoint;
    public Vector3 vtMoveHitPoint;
    public Vector3 vtDeltaHitPoint;
    public Tile selectTile = null;
    public int touchCollideRail = -1;
    public int touchRail = -1;
    /// <summary>
    /// Set true only when a tile was pressed, so moves and ends for a finger that hit nothing are
    /// ignored.
    /// </summary>
    public bool enable = false;
    public TouchEx touchEx = null;
}

public class TileTouchController : MonoBehaviour
{
    private static TileTouchController instance;
    public Camera cameraUI;

    private const float CONST_THRESHOLD_DIRECTION = 0.01f;

    private int maskUILayer;
    private int maskTileLayer;
    private int maskCastLayer;

    /// <summary>
    /// This flag is static, so it is shared by every instance. While it is false, GetRaycastObject
    /// finds no tile, so every press falls through to the empty-rail branch of DoTouchBegin.
    /// </summary>
    private static bool touchEnable = true;
    private IDisposable disposableTileTouch = null;
    /// <summary>
    /// An entry exists from a finger's Began phase until its Ended or Canceled phase.
    /// </summary>
    private Dictionary<int, TileTouchInfo> dicTouchObject = new Dictionary<int, TileTouchInfo>();

    public static TileTouchController Instance { get { return instance; } }

    public static bool TouchEnable {  get {  return touchEnable;  } set { touchEnable = value;  }  }

    void Start()
    {
        instance = this;
        // Layer index n becomes the bit mask 1 << n, so layer 8 gives 256.
        maskUILayer = 1 << LayerMask.NameToLayer("UI");
        maskTileLayer = 1 << LayerMask.NameToLayer("Tile");
        // The cast mask equals the tile mask, so both 2D raycast helpers see only colliders on the
        // Tile layer.
        maskCastLayer = maskTileLayer;

        if (null == cameraUI)
        {
            cameraUI = Camera.main;
        }
    }

    void OnDestroy()
    {
        if (null != disposableTileTouch)
        {
            disposableTileTouch.Dispose();
            disposableTileTouch = null;
        }

        instance = null;
    }

    public void EnableTileTouch(bool enable)
    {
        if (null == cameraUI)
        {
            cameraUI = Camera.main;
        }

        // If no camera can be found, an enable request takes the else branch and stops tracking
        // instead.
        if (enable && null != cameraUI)
        {
            // The old subscription is disposed first, so calling this twice does not run
            // TouchInfoUpdate twice per frame.
            if (null != disposableTileTouch)
            {
                disposableTileTouch.Dispose();
            }

            disposableTileTouch = Observable.EveryUpdate().Subscribe(v => { TouchInfoUpdate(); });
        }
        else
        {
            if (null != disposableTileTouch)
            {
                disposableTileTouch.Dispose();
                disposableTileTouch = null;
            }
        }
    }

    bool FindInOverUIParent(GameObject go)
    {
        // Walks from the hit object up to the root, and any ancestor named PanelTap or PanelPopup
        // counts as blocking.
        for (Transform tr = go.transform; null != tr; tr = tr.parent)
        {
            if (tr.name == "PanelTap" || tr.name == "PanelPopup")
            {
                return true;
            }
        }

        return false;
    }

    bool IsExistOverUI(Vector2 vt)
    {
        Ray ray = cameraUI.ScreenPointToRay(vt);
        // This is a 3D raycast along the camera ray. A UI hit blocks the touch only if it sits
        // under one of the panels checked above.
        RaycastHit[] hitList = Physics.RaycastAll(ray, Mathf.Infinity, maskUILayer);
        if (null == hitList || 0 >= hitList.Length)
        {
            return false;
        }

        foreach (RaycastHit hit in hitList)
        {
            if (FindInOverUIParent(hit.collider.gameObject))
            {
                return true;
            }
        }

        return false;
    }

    Tile GetRaycastObject(TouchEx touchEx, out Vector3 hitPos, out Tile ignoreTile)
    {
        hitPos = Vector3.zero;
        ignoreTile = null;

        if (false == touchEnable)
        {
            return null;
        }

        if (IsExistOverUI(touchEx.position))
        {
            return null;
        }

        Vector2 vtPos2D = cameraUI.ScreenToWorldPoint(touchEx.position);
        // A zero-direction ray makes RaycastAll act as a point test at the touch position.
        Ray2D ray2D = new Ray2D(vtPos2D, Vector2.zero);
        
        RaycastHit2D[] hitList2D = Physics2D.RaycastAll(ray2D.origin, ray2D.direction, 1f, maskCastLayer);
        Tile selectTile = null;
        foreach (RaycastHit2D hit in hitList2D)
        {
            // The collider is on a child of the Tile object, so the component is read from the
            // collider's parent.
            Tile tile = hit.collider.transform.parent.GetComponent<Tile>();
            if (null == tile)
            {
                continue;
            }
            
            // Only the tile whose key matches AvailableTouchTileKey can be chosen. Other tiles are
            // reported through ignoreTile, which holds the last one seen.
            if (tile.tileData.key != TileRail.Instance.AvailableTouchTileKey)
            {
                ignoreTile = tile;
                continue;
            }

            if (false == tile.IsEnableTouchPress(touchEx))
            {
                continue;
            }

            // Among valid candidates the lowest one wins. For example, tiles at y=2 and y=-1 give
            // the y=-1 tile. On equal y the later hit replaces the earlier, because only a
            // strictly higher tile is skipped.
            if (null != selectTile)
            {
                if (selectTile.transform.position.y < tile.transform.position.y)
                {
                    continue;
                }
            }

            hitPos = hit.point;
            selectTile = tile;
        }

        if (null != selectTile)
        {
            return selectTile;
        }

        hitPos = Vector3.zero;
        return null;
    }

    /// <summary>
    /// Returns the point of the first hit in the array, with no tile filtering, or Vector3.zero
    /// when nothing is hit.
    /// </summary>
    Vector3 GetRaycastGameLayer(Vector2 vt)
    {
        Vector2 vtPos2D = cameraUI.ScreenToWorldPoint(vt);
        Ray2D ray2D = new Ray2D(vtPos2D, Vector2.zero);

        RaycastHit2D[] hitList2D = Physics2D.RaycastAll(ray2D.origin, ray2D.direction, 1f, maskCastLayer);
        foreach (RaycastHit2D hit in hitList2D)
        {
            return hit.point;
        }

        return Vector3.zero;
    }

    void TouchInfoUpdate()
    {
        int touchCount = InputEx.touchCount;
        for (int i = 0; i < touchCount; ++i)
        {
            TouchEx touchEx = InputEx.GetTouch(i);
            if (null == touchEx)
            {
                continue;
            }

            // A new Began for a finger that is still tracked drops the old entry, and no release
            // event is sent for it.
            if (touchEx.phase == TouchPhase.Began)
            {
                if (dicTouchObject.ContainsKey(touchEx.fingerId))
                {
                    dicTouchObject.Remove(touchEx.fingerId);
                }

                DoTouchBegin(touchEx);
                continue;
            }

            // Moves are forwarded only for fingers whose press selected a tile. Other phases, such
            // as Stationary, send nothing here, but the finger still gets an idle call below.
            if (touchEx.phase == TouchPhase.Moved)
            {
                if (false == dicTouchObject.ContainsKey(touchEx.fingerId))
                {
                    continue;
                }

                TileTouchInfo touchInfo = dicTouchObject[touchEx.fingerId];
                if (null != touchInfo.selectTile && true == touchInfo.enable)
                {
                    DoTouchMoved(touchInfo, touchEx);
                }

                continue;
            }

            if (touchEx.phase == TouchPhase.Ended || touchEx.phase == TouchPhase.Canceled)
            {
                if (false == dicTouchObject.ContainsKey(touchEx.fingerId))
                {
                    continue;
                }

                TileTouchInfo touchInfo = dicTouchObject[touchEx.fingerId];
                if (null != touchInfo.selectTile && true == touchInfo.enable)
                {
                    DoTouchEnded(touchInfo, touchEx);
                }

                // The entry is removed even when no tile was pressed, so the idle loop skips this
                // finger from now on.
                dicTouchObject.Remove(touchEx.fingerId);
                continue;
            }
        }

        // Every tracked finger gets an idle call each frame, including fingers that moved this
        // frame.
        foreach (int id in dicTouchObject.Keys)
        {
            TileTouchInfo touchInfo = dicTouchObject[id];
            DoTouchIdle(touchInfo);
        }
    }

    int GetRail(TouchEx touchEx)
    {
        // The screen is split into four equal lanes. With a width of 1080 each lane is 270 px, so
        // x=600 gives 2.22, which is lane 2. The clamp maps x=1080, which gives 4, to lane 3.
        int railIndex = (int)(touchEx.position.x / (Screen.width / 4f));
        railIndex = Math.Min(3, Math.Max(0, railIndex));
        return railIndex;
    }

    void DoTouchBegin(TouchEx touchEx)
    {
        TileTouchInfo touchInfo = new TileTouchInfo();
        touchInfo.touchEx = touchEx;
        // The entry is stored before the hit test, so the finger stays tracked even when it hits
        // nothing.
        dicTouchObject[touchEx.fingerId] = touchInfo;

        Vector3 hitPos = Vector3.zero;
        Tile ignoreTile;
        touchInfo.selectTile = GetRaycastObject(touchEx, out hitPos, out ignoreTile);
        if (null != touchInfo.selectTile)
        {
            touchInfo.vtTouchPosition = touchEx.position;
            touchInfo.vtPressHitPoint = hitPos;
            touchInfo.vtDeltaHitPoint = Vector3.zero;
            touchInfo.enable = true;
            touchInfo.touchCollideRail = GetRail(touchEx);
            touchInfo.touchRail = touchInfo.touchCollideRail;
            touchInfo.selectTile.TouchPress(touchInfo);
        }
        else if (null != cameraUI && null != TileRail.Instance && !IsExistOverUI(touchEx.position))
        {
            // The tap is converted into the scroll anchor's local space, so TileRail gets the lane
            // and a position relative to the scrolling content.
            Vector3 vtWorldTap = cameraUI.ScreenToWorldPoint(touchEx.position);
            Vector3 vtLocalRail = TileRail.Instance.scrollAnchor.transform.InverseTransformPoint(vtWorldTap);
            TileRail.Instance.OnTouchEmptyRail(GetRail(touchEx), vtLocalRail);
        }
    }

    void DoTouchMoved(TileTouchInfo touchInfo, TouchEx touchEx)
    {
        touchInfo.touchEx = touchEx;

        if (null == touchInfo.selectTile)
        {
            return;
        }

        touchInfo.vtTouchPosition = touchEx.position;

        Vector3 hitPos;
        Tile ignoreTile;
        bool usePressInstance = false;

        Tile otherTile = null;
        // touchRail changes on every move. touchCollideRail changes only while the finger is over
        // the selected tile, so it remembers the last lane on that tile.
        touchInfo.touchRail = GetRail(touchEx);
        if (null != touchEx)
        {
            otherTile = GetRaycastObject(touchEx, out hitPos, out ignoreTile);
            if (touchInfo.selectTile == otherTile)
            {
                touchInfo.touchCollideRail = touchInfo.touchRail;
            }

            // The current tile keeps receiving moves while the finger is over it, or at any
            // position if the tile is sticky.
            if (touchInfo.selectTile == otherTile ||
                ((touchInfo.selectTile.TouchSticky)))
            {
                usePressInstance = true;
            }
            else if (null != otherTile && touchInfo.touchCollideRail == touchInfo.touchRail)
            {
                // If another tile is under the finger in the lane where it last touched the
                // selected tile, the controller switches only to the selected tile's next slide
                // tile and skips the move otherwise. If no tile is under the finger and the tile
                // is not sticky, nothing is sent and the selection stays.
                if (touchInfo.selectTile.tileData.nextSlideTileData != otherTile.tileData)
                {
                    return;
                }
            }
        }
        else
        {
            hitPos = touchInfo.vtMoveHitPoint;
            usePressInstance = true;
        }

        if (true == usePressInstance)
        {
            touchInfo.vtMoveHitPoint = hitPos;
            // The delta is measured from the press point. A press at (0,1,0) and a move to (0,3,0)
            // give (0,2,0).
            touchInfo.vtDeltaHitPoint = touchInfo.vtMoveHitPoint - touchInfo.vtPressHitPoint;
            
            touchInfo.selectTile.TouchMove(touchInfo);
        }
        else
        {
            if (null != otherTile)
            {
                if (null != touchInfo.selectTile)
                {
                    // On a handover the old tile is released first, then the new tile is pressed
                    // with a fresh press point, a zero delta and both lanes reset to the current
                    // lane.
                    touchInfo.selectTile.TouchRelease(touchInfo);
                }

                touchInfo.selectTile = otherTile;
                touchInfo.vtTouchPosition = touchEx.position;
                touchInfo.vtPressHitPoint = hitPos;
                touchInfo.vtDeltaHitPoint = Vector3.zero;
                touchInfo.enable = true;
                touchInfo.touchCollideRail = GetRail(touchEx);
                touchInfo.touchRail = touchInfo.touchCollideRail;
                touchInfo.selectTile.TouchPress(touchInfo);
            }
        }
    }

    void DoTouchEnded(TileTouchInfo touchInfo, TouchEx touchEx)
    {
        touchInfo.touchEx = touchEx;
        touchInfo.vtTouchPosition = touchEx.position;
        touchInfo.touchRail = GetRail(touchEx);
        Tile tile = touchInfo.selectTile.GetComponent<Tile>();
        if (null != tile)
        {
            // The release carries the final position and lane. TouchInfoUpdate removes the entry
            // right after this call.
            touchInfo.selectTile.TouchRelease(touchInfo);
        }
    }

    void DoTouchIdle(TileTouchInfo touchInfo)
    {
        if (null == touchInfo || null == touchInfo.selectTile)
        {
            return;
        }

        touchInfo.selectTile.TouchIdle(touchInfo);
    }
}
