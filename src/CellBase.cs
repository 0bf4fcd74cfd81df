/*
 * Base class for list cells bound to a MusicData entry. SetMusicData stores the index, the data
 * and the delete and focus flags, then calls the overridable UpdateUI to redraw. Subclasses
 * override UpdateUI, GetBoxCollider and OnClickCell. The base click only raises onSelectedItem,
 * and subclasses report their Action through onAction.
 */
using UnityEngine;

public class CellBase : MonoBehaviour
{
    public enum Action
    {
        Unknown = -1,
        FavoriteOn = 0,
        FavoriteOff,
        Download,
        Delete,
        Like,
        GameReady,
        UnlockCoin,
        UnlockJewel,
        UnlockAds,
        UnableLockLevel,
        AddSlot,
        EmptySlot,
        WebSearch,
    }

    public delegate void OnAction(int index, CellBase cellMusic, Action action);
    public OnAction onAction;

    public delegate void OnSelectedItem(int index, CellBase cellMusic);
    public OnSelectedItem onSelectedItem;

    /// <summary>
    /// Passed back as the first argument of both callbacks.
    /// </summary>
    protected int cellIndex;
    protected MusicData musicData;
    protected bool deleteAble;
    protected bool focusCell;

    // Use this for initialization
    protected virtual void Start()
    {
    }

    public virtual void SetMusicData(int cellIndex, MusicData musicData, bool deleteAble, bool focusCell)
    {
        this.cellIndex = cellIndex;
        this.musicData = musicData;
        this.deleteAble = deleteAble;
        this.focusCell = focusCell;

        this.UpdateUI();
    }

    public MusicData GetMusicData()
    {
        return this.musicData;
    }

    /** 포커스 셋팅 */
    public virtual void SetFocus(bool focus)
    {
        // Changes only the focus flag and redraws, keeping the stored data.
        this.focusCell = focus;
        UpdateUI();
    }

    /** UI 갱신 */
    public virtual void UpdateUI()
    {

    }

    /** 버튼 컬라이더 object */
    public virtual BoxCollider GetBoxCollider()
    {
        // Returns null here, so each subclass supplies its own collider.
        return null;
    }

    public virtual void OnClickCell()
    {
        if (null != onSelectedItem)
        {
            onSelectedItem(cellIndex, this);
        }
    }
}
