/*
 * Gathers the outcome of one play: the song, score, bonus coins, gift boxes, stars and play time.
 * From these it derives the experience gained, the levels before and after, and the songs whose
 * level lock that gain passes. UpdateExp computes the derived values in the constructor and again
 * whenever PlayTime is set; changing other properties does not recompute them. UpdateExp reads the
 * user's experience at call time as the starting point.
 */
using UnityEngine;
using System.Collections.Generic;

/// 
/// ResultData Data struct of TunesPiano.
/// 
public class ResultData
{
    // Variables
    public MusicData musicData;
    public MidiAnalysisInfo analysisInfo;

    long score = 0L;
    bool playedBonusTime = false;
    ulong bonusCoin = 0;
    double playTime = 0.0;
    int takeGiftbox = 0;
    int unlockStar = 0;

    ulong incExp = 0L;
    int incLevel = 0;
    int currentLevel = 0;
    int nextLevel = 0;
    List<MusicData> listUnlockMusic = null;

    // Constructor
    public ResultData(MusicData musicData, long score, int unlockStar, ulong bonusCoin, int takeGiftbox, double playTime)
    {
        this.musicData = musicData;
        this.score = score;
        this.unlockStar = unlockStar;
        this.bonusCoin = bonusCoin;
        this.takeGiftbox = takeGiftbox;
        this.playTime = playTime;

        UpdateExp ();
    }

    // Property
    public long Score
    {
        set
        {
            this.score = value;
        }
        get
        {
            return this.score;
        }
    }

    public bool PlayedBonusTime
    {
        set
        {
            this.playedBonusTime = value;
        }
        get
        {
            return this.playedBonusTime;
        }
    }

    public ulong BonusCoin
    {
        set
        {
            this.bonusCoin = value;
        }
        get
        {
            return this.bonusCoin;
        }
    }

    public double PlayTime
    {
        set
        {
            this.playTime = value;
            UpdateExp ();
        }
        get
        {
            return this.playTime;
        }
    }

    public int TakeGiftbox
    {
        set
        {
            this.takeGiftbox = value;
        }
        get
        {
            return this.takeGiftbox;
        }
    }

    public int UnlockStar
    {
        set
        {
            this.unlockStar = value;
        }
        get
        {
            return this.unlockStar;
        }
    }

    public ulong IncExp
    {
        get
        {
            return this.incExp;
        }
    }

    public int IncLevel
    {
        get
        {
            return this.incLevel;
        }
    }

    public int CurrentLevel
    {
        get
        {
            return this.currentLevel;
        }
    }

    public int NextLevel
    {
        get
        {
            return this.nextLevel;
        }
    }

    public List<MusicData> ListUnlockMusic
    {
        get
        {
            return this.listUnlockMusic;
        }
    }

    // Private function
    ulong ExpPerPlaytime(double playTime)
    {
        ulong exp = 0;

        // Experience is tiered by seconds of play: 1 per 5 s up to 2 min, 1 per 10 s from 2 to 3
        // min, 1 per 30 s from 3 to 6 min, and 1 per 60 s beyond that. Each stage is truncated and
        // divided separately, so 400 s gives 24 + 6 + 6 + 0 = 36.
        ulong stage1 = (ulong)System.Math.Min(2 * 60.0, playTime);
        exp += stage1 / 5;

        if (playTime > 2 * 60.0)
        {
            ulong stage2 = (ulong)(System.Math.Min(3 * 60.0, playTime) - 2 * 60.0);
            exp += stage2 / 10;
        }
        if (playTime > 3 * 60.0)
        {
            ulong stage3 = (ulong)(System.Math.Min(6 * 60.0, playTime) - 3 * 60.0);
            exp += stage3 / 30;
        }
        if (playTime > 6 * 60.0)
        {
            ulong stage4 = (ulong)(playTime - 6 * 60.0);
            exp += stage4 / 60;
        }

        return exp;
    }

    void UpdateExp()
    {
        UserData userData = Singleton<GameManager>.Instance.UserData;
        this.incExp = ExpPerPlaytime (this.playTime);
        this.currentLevel = userData.GetLevel ((ulong)userData.exp);
        this.nextLevel = userData.GetLevel ((ulong)userData.exp + this.incExp);
        // Clamped so incLevel is never below zero.
        this.incLevel = System.Math.Max (0, this.nextLevel - this.currentLevel);

        // Update UnlockMusic.
        this.listUnlockMusic = new List<MusicData> ();
        // Candidates come from the Basic and Mania lists, and the unlock list is rebuilt from
        // scratch on each call.
        List<MusicData> listMusicData = new List<MusicData>();
        listMusicData.AddRange (Singleton<MusicDataManager>.Instance.ListMusicDataBasic);
        listMusicData.AddRange (Singleton<MusicDataManager>.Instance.ListMusicDataMania);
        for (int i = 0; i < listMusicData.Count; ++i)
        {
            MusicData data = listMusicData [i];

            // Songs without a level lock are not listed as unlocked by levelling.
            if (0 >= data.lockLevel)
            {
                continue;
            }

            // Songs for which IsUnlockAvailableMusicData is true are skipped.
            if (Singleton<GameManager>.Instance.IsUnlockAvailableMusicData(data))
            {
                continue;
            }

            // Includes locks above currentLevel up to and including nextLevel. Going from level 4
            // to 6 lists songs locked at 5 and 6, but not 4.
            if (this.currentLevel < data.lockLevel && this.nextLevel >= data.lockLevel)
            {
                this.listUnlockMusic.Add (data);
            }
        }
    }

    // Debug function.
    public static ResultData Testdata()
    {
        // Integer Random.Range excludes its upper bound, so score falls in 10000 to 99998 and
        // unlockStar in 0 to 3. 100 s of play gives 20 exp.
        ResultData resultData = new ResultData (new MusicData (), Random.Range(10000, 99999), Random.Range(0, 4), 500, 2, 100d);
        return resultData;
    }
}
