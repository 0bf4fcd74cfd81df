/*
 * Holds one player's saved state: progress, currencies, settings, tutorial flags, statistics and
 * per-list view state. The constructor builds the experience tables and derives level from exp.
 * Reset fills defaults for a new profile, and VerifyData repairs a loaded one by raising values
 * and adding missing entries. Level comes from exp through the cumulative table, so code that
 * changes exp must call UpdateLevel afterwards.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

[System.Serializable]
public class UserData
{
    public int saveDataVersion;

    public bool openFirstHelp;
    public bool openTutorialRecommand;
    public bool openTutorialGameReady;
    public bool openTutorialCustom;
    public bool openTutorialRecent;
    public bool openTutorialFavorite;
    public bool openTutorialSearch;
    public bool openGameResultAlertGuide;
    public bool connectAndroidGameService;

    /// <summary>
    /// Obscured types from the anti-cheat library keep their values encoded in memory and convert
    /// implicitly to and from the plain numeric types.
    /// </summary>
    public CodeStage.AntiCheat.ObscuredTypes.ObscuredInt purchaseJewelCount;
    /// <summary>
    /// Derived from exp by UpdateLevel and held between 1 and 99.
    /// </summary>
    public CodeStage.AntiCheat.ObscuredTypes.ObscuredInt level;
    public CodeStage.AntiCheat.ObscuredTypes.ObscuredULong exp;
    public CodeStage.AntiCheat.ObscuredTypes.ObscuredULong coin;
    public CodeStage.AntiCheat.ObscuredTypes.ObscuredULong jewel;
    public CodeStage.AntiCheat.ObscuredTypes.ObscuredULong disc;
    public CodeStage.AntiCheat.ObscuredTypes.ObscuredLong discChargeTimeStamp;
    public CodeStage.AntiCheat.ObscuredTypes.ObscuredULong slotDownload;
    
    public string languageCode;
    public bool enableMusic;
    public bool enableSound;
    public CodeStage.AntiCheat.ObscuredTypes.ObscuredBool removeAds;

    public bool enableLong;
    public bool enableSlide;
    public bool enableDouble;
    public bool enableRepeat;
    public bool enableSpin;
    public float gameDifficult;
    
    public CodeStage.AntiCheat.ObscuredTypes.ObscuredLong perfectStarCount;
    public CodeStage.AntiCheat.ObscuredTypes.ObscuredLong totalStarCount;
    public CodeStage.AntiCheat.ObscuredTypes.ObscuredLong playGameCount;
    public CodeStage.AntiCheat.ObscuredTypes.ObscuredLong bestScore;
    public CodeStage.AntiCheat.ObscuredTypes.ObscuredLong downloadMidiCount;
    public CodeStage.AntiCheat.ObscuredTypes.ObscuredLong takeGiftboxCount;
    public CodeStage.AntiCheat.ObscuredTypes.ObscuredDecimal cumulativeScore;

    public CodeStage.AntiCheat.ObscuredTypes.ObscuredBool subscription;

    public DateTime dateTimeSubscription;

    public List<SearchSiteData> listSearchSiteData = new List<SearchSiteData>();
    public List<string> listUnlockMusicDataID = new List<string>();
    public List<string> listUnlockAvailableMusicDataID = new List<string>();

    /// <summary>
    /// Keyed by list name; Reset and VerifyData both make sure the keys basic, mania, custom,
    /// recent, favorite and search exist.
    /// </summary>
    public Dictionary<string, SaveTableView> dicSaveTableView = new Dictionary<string, SaveTableView>();

    /// <summary>
    /// expLevelTable holds the exp needed to go from each level to the next, and expLevelSumTable
    /// the running total needed to reach each level. Both have 100 entries, and index 0 is fixed at
    /// 0.
    /// </summary>
    private ulong[] expLevelTable;
    private ulong[] expLevelSumTable;

    public DateTime dateTimeLastReceiveRCMD;
    
    public AchieveData achieveData;
    public int lastSelectMainMenuIndex;
    public int lastSelectSubMenuIndex;

    public string flagCode;  

    public CodeStage.AntiCheat.ObscuredTypes.ObscuredBool doAppReview;

    public UserData() 
    {
        // The tables must be built before UpdateLevel reads them.
        InitLevelTable();
        UpdateLevel();
    }

    public void Reset()
    {
        // Assigns new-profile defaults. Fields not set here, such as the unlock lists and the
        // dates, keep their values, and existing table view entries are replaced with fresh ones.
        this.saveDataVersion = 65536;

        this.openFirstHelp = false;
        this.openTutorialRecommand = false;
        this.openTutorialGameReady = false;
        this.openTutorialCustom = false;
        this.openTutorialRecent = false;
        this.openTutorialFavorite = false;
        this.openTutorialSearch = false;
        this.openGameResultAlertGuide = false;
        this.connectAndroidGameService = false;

        this.purchaseJewelCount = 0;
        this.exp = 0;
        this.jewel = GameConfig.CONST_INIT_COUNT_JEWEL;
        this.coin = GameConfig.CONST_INIT_COUNT_COIN;
        this.disc = GameConfig.CONST_MAX_COUNT_DISC_CHARGE;
        this.slotDownload = GameConfig.CONST_DEFAULT_COUNT_DOWNLOAD_SLOT;

        this.languageCode = "auto";        
        this.enableMusic = true;
        this.enableSound = true;
        this.removeAds = false;
        
        this.enableLong = true;
        this.enableSlide = true;
        this.enableDouble = true;
        this.enableRepeat = true;
        this.enableSpin = true;
        this.gameDifficult = 1f;
        
        this.perfectStarCount = 0;
        this.totalStarCount = 0;
        this.playGameCount = 0;
        this.bestScore = 0;
        this.downloadMidiCount = 0;
        this.takeGiftboxCount = 0;
        this.cumulativeScore = 0;
        this.subscription = false;
        
        // The search site list is cleared and left with a single default entry.
        this.listSearchSiteData.Clear();
        this.listSearchSiteData.Add(new SearchSiteData(TypeSearchSite.Google, "Google", "http://www.google.com/search?&q=free+midi+download", 0));

        this.lastSelectMainMenuIndex = 0;
        this.lastSelectSubMenuIndex = 0;

        this.dicSaveTableView["basic"] = new SaveTableView();
        this.dicSaveTableView["mania"] = new SaveTableView();
        this.dicSaveTableView["custom"] = new SaveTableView();
        this.dicSaveTableView["recent"] = new SaveTableView();
        this.dicSaveTableView["favorite"] = new SaveTableView();
        this.dicSaveTableView["search"] = new SaveTableView();

        this.achieveData = null;

        this.flagCode = "xx";

        this.doAppReview = false;
    }

    public void VerifyData()
    {
        // Only raises values: a slot count below the default is lifted to it, negative menu
        // indices become 0, and missing table views are added without replacing existing ones.
        if (this.slotDownload < GameConfig.CONST_DEFAULT_COUNT_DOWNLOAD_SLOT)
        {
            this.slotDownload = GameConfig.CONST_DEFAULT_COUNT_DOWNLOAD_SLOT;
        }

        this.lastSelectMainMenuIndex = System.Math.Max(0, this.lastSelectMainMenuIndex);
        this.lastSelectSubMenuIndex = System.Math.Max(0, this.lastSelectSubMenuIndex);

        if (false == this.dicSaveTableView.ContainsKey("basic"))
        {
            this.dicSaveTableView["basic"] = new SaveTableView();
        }

        if (false == this.dicSaveTableView.ContainsKey("mania"))
        {
            this.dicSaveTableView["mania"] = new SaveTableView();
        }

        if (false == this.dicSaveTableView.ContainsKey("custom"))
        {
            this.dicSaveTableView["custom"] = new SaveTableView();
        }

        if (false == this.dicSaveTableView.ContainsKey("recent"))
        {
            this.dicSaveTableView["recent"] = new SaveTableView();
        }

        if (false == this.dicSaveTableView.ContainsKey("favorite"))
        {
            this.dicSaveTableView["favorite"] = new SaveTableView();
        }

        if (false == this.dicSaveTableView.ContainsKey("search"))
        {
            this.dicSaveTableView["search"] = new SaveTableView();
        }
    }

    private void InitLevelTable()
    {
        this.expLevelTable = new ulong[100];
        // DON'T MODIFY INDEX 0
        this.expLevelTable[0] = 0;
        // DON'T MODIFY INDEX 0

        this.expLevelSumTable = new ulong[100];
        // DON'T MODIFY INDEX 0
        this.expLevelSumTable[0] = this.expLevelTable[0];
        // DON'T MODIFY INDEX 0

        ulong baseValue = 5 * 4;
        // Each step is the previous one times a factor that starts at 1.2, drops by 0.002 per
        // level and is rounded up. Level 1's step is 20, so expLevelSumTable[1] is 20. The factor
        // is still above 1 at the last index, so the steps keep growing.
        for (int index = 1; index < this.expLevelTable.Length; index++)
        {
            this.expLevelTable[index] = baseValue;
            this.expLevelSumTable[index] = this.expLevelTable[index] + this.expLevelSumTable[index - 1];

            baseValue = (ulong)(Mathf.CeilToInt((float)this.expLevelTable[index] * (1.2f - (index - 1) * 0.002f)));
        }
    }

    public void UpdateLevel()
    {
        this.level = this.GetLevel(this.exp);
    }

    public int GetLevel(ulong expValue)
    {
        // Starts at 1 and rises only while expValue reaches the next cumulative total. With a
        // total of 20 at index 1, exp 19 gives level 1 and exp 20 gives level 2.
        int returnValue = 1;

        // The loop stops at index 98, so the highest level returned is 99.
        for (int index = 0; index < (this.expLevelSumTable.Length - 1); index++)
        {
            if (expValue >= this.expLevelSumTable[index])
            {
                returnValue = index + 1;
            }
            else
            {
                break;
            }
        }

        return returnValue;
    }

    public ulong GetExp(int level)
    {
        // Returns the total exp needed to reach a level: GetExp(1) is 0 and GetExp(2) is 20,
        // matching GetLevel. Levels of 100 or more return the last cumulative entry.
        if (0 >= level)
        {
            return 0;
        }
        else if (level >= this.expLevelSumTable.Length)
        {
            return this.expLevelSumTable[this.expLevelSumTable.Length - 1];
        }

        return this.expLevelSumTable[level - 1];
    }

    public ulong GetNextExp()
    {
        // At level 99 this asks for level 100, which GetExp caps at the final table entry.
        return GetExp(this.level + 1);
    }

    public float BonusScorePercent()
    {
        // 1% x Current Level
        return (float)this.level;
    }
}
