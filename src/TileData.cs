/*
 * Holds one tile's key, rail position, timing, scales and links to slide and duplicate tiles. Each
 * construction and each Reset takes a new index from a static counter shared by all tiles. The
 * action and scroll scale setters write both the current and the base value, so ResetDuration
 * restores what they set. MIDDLE and LAST duplicates get zero remaining duration both when marked
 * and after every reset.
 */
using UnityEngine;

/// 
/// TileData Data struct of TunesPiano.
/// 
public class TileData
{
    /// <summary>
    /// Only ever incremented, so the first tile created gets index 1.
    /// </summary>
    static public int gCreateIndex = 0;
    int createIndex = 0;

    public TileType tileType;
    public TileSubType tileSubType;
    public int key = 0;
    public int railPos = 0;
    public float time = 0f;
    public float baseDuration = 0f;
    public float duration = 0f;
    public float baseScrollScale = 1.0f;
    public float scrollScale = 1.0f;
    public float remainingDuration = 0f;
    public float baseTimeScale = 1.0f;
    public float timeScale = 1.0f;
    public bool flipV = false;
    public bool enablePlayTouch = true;
    public int actionCount = 0;
    public TileDuplacate duplicate = TileDuplacate.UNKNOWN;
    public TileData firstCoinTileData = null;
    public TileData prevSlideTileData = null;
    public TileData nextSlideTileData = null;
    public Tile tile = null;
    public bool haveGiftbox = false;

    // Constructor
    public TileData(int key, TileType type, int railPos, float time, float duration)
    {
        this.key = key;
        this.tileType = type;
        this.railPos = railPos;
        this.time = time;
        this.baseDuration = duration;
        this.duration = duration;
        // Remaining duration starts at the full duration.
        this.remainingDuration = duration;

        gCreateIndex++;
        this.createIndex = gCreateIndex;
    }

    public int CreateIndex
    {
        get
        {
            return this.createIndex;
        }
    }

    public void Reset()
    {
        // Drops the attached Tile before the data is reused.
        this.tile = null;

        gCreateIndex++;
        this.createIndex = gCreateIndex;
        ResetDuration ();
    }

    public void ResetDuration()
    {
        this.duration = this.baseDuration;
        this.remainingDuration = this.duration;
        this.scrollScale = this.baseScrollScale;
        this.timeScale = this.baseTimeScale;

        // Middle and last parts of a duplicate group start with no remaining duration. All other
        // tiles keep their full duration.
        if (this.duplicate == TileDuplacate.MIDDLE || this.duplicate == TileDuplacate.LAST)
        {
            this.remainingDuration = 0.0f;
        }
    }

    public void SetActionInfo(int actionCount, float timeScale)
    {
        this.actionCount = actionCount;
        this.timeScale = timeScale;
        // The base value is written too, so ResetDuration keeps this time scale.
        this.baseTimeScale = timeScale;
    }

    public void SetScrollScale(float scrollScale)
    {
        this.scrollScale = scrollScale;
        this.baseScrollScale = scrollScale;
    }

    public void SetDoubleTile(TileDuplacate duplicate, TileData firstCoinTileData)
    {
        this.duplicate = duplicate;
        this.firstCoinTileData = firstCoinTileData;

        if (this.duplicate == TileDuplacate.MIDDLE || this.duplicate == TileDuplacate.LAST)
        {
            this.remainingDuration = 0.0f;
        }
    }
}
