/*
 * A table cell that opens web search. It shows how many songs from search are stored against the
 * user's download slot limit. On tap it reports the WebSearch action with its index to onAction.
 */
using UnityEngine;

/// 
/// CellWebSearch Behaviour of TunesPiano.
/// 
public class CellWebSearch : CellBase
{
    // Variables
    public UISprite spriteSearch;
    public UILabel labelFreeMidiDownload;
    public UILabel labelSlotCount;

    // Unity Event function.


    protected override void Start()
    {
        base.Start ();
    }

    public override void UpdateUI()
    {
        base.UpdateUI ();

        var listMusicData = Singleton<MusicDataManager>.Instance.ListMusicDataSearch;
        // Only Music entries count toward used slots.
        int downloadCount = listMusicData.FindAll (data => data.musicDataType == MusicDataType.Music).Count;

        // N0 adds group separators, so 3 used of 1000 slots reads "3 / 1,000 SLOTS".
        labelSlotCount.text = string.Format ("{0} / {1} SLOTS", downloadCount.ToString ("N0"),  Singleton<GameManager>.Instance.UserDataRP.rpSlotDownload.Value.ToString("N0"));
    }

    // OnClick event function.
    public override void OnClickCell()
    {
        base.OnClickCell ();

        if (null != onAction) {
            onAction.Invoke (cellIndex, this, CellBase.Action.WebSearch);
        }
    }

    /// <summary>
    /// The touch area is the search sprite's collider. Without a sprite there is no collider.
    /// </summary>
    public override BoxCollider GetBoxCollider()
    {
        if (spriteSearch == null) {
            return null;
        }

        return spriteSearch.GetComponent<BoxCollider> ();
    }
}
