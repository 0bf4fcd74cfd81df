/*
 * Keeps one Achieve per ACHIEVE_TYPE, built lazily from the saved AchieveData and the three static
 * tables keyed by type. SetAchieveData drops the built items, and the next GetAchieveData,
 * GetAchieveItem or Init rebuilds them from the new data. Init subscribes to five user counters
 * and feeds each into its achievement, and every value or step change then recomputes the
 * completion flag. The subscriptions look items up by type on each value, so they keep working
 * after a rebuild.
 */
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;

/// <summary>
/// 업적 관리. 유저 데이터의 카운터(퍼펙트 별, 게임 수, 다운로드, 선물상자, 누적 점수)를 지켜보며
/// 업적의 현재값을 갱신하고, 받을 수 있는 업적이 있는지 rpExistCompleteAchieveItem으로 알린다.
/// </summary>
public class AchieveManager : Singleton<AchieveManager>
{
    public ReactiveProperty<bool> rpExistCompleteAchieveItem = new ReactiveProperty<bool>(false);

    AchieveData achieveData = null;
    /// <summary>
    /// An empty dictionary means not built yet; MakeAchieveItems uses the count as its built
    /// marker.
    /// </summary>
    Dictionary<ACHIEVE_TYPE, Achieve> dicAchieve = new Dictionary<ACHIEVE_TYPE, Achieve>();
    /// <summary>
    /// Holds Init's subscriptions; Init clears it first, so calling Init again does not subscribe
    /// twice.
    /// </summary>
    CompositeDisposable disposables = new CompositeDisposable();

    // 단계별 목표값
    static readonly Dictionary<ACHIEVE_TYPE, long[]> dicGoals = new Dictionary<ACHIEVE_TYPE, long[]>()
    {
        { ACHIEVE_TYPE.PERFECT_STAR,     new long[] { 1, 3, 5, 10, 20, 30, 50, 100 } },
        { ACHIEVE_TYPE.PLAY_GAME_COUNT,  new long[] { 5, 10, 30, 50, 100, 300, 500, 1000 } },
        { ACHIEVE_TYPE.DOWNLOAD_MIDI,    new long[] { 1, 3, 5, 10, 20, 30, 50, 100 } },
        { ACHIEVE_TYPE.TAKE_GIFTBOX,     new long[] { 1, 5, 10, 30, 50, 100, 300, 500 } },
        { ACHIEVE_TYPE.CUMULATIVE_SCORE, new long[] { 10000, 50000, 100000, 500000, 1000000, 5000000, 10000000, 50000000 } },
    };

    // 단계별 보상
    static readonly Dictionary<ACHIEVE_TYPE, ACHIEVE_COST_TYPE> dicCostType = new Dictionary<ACHIEVE_TYPE, ACHIEVE_COST_TYPE>()
    {
        { ACHIEVE_TYPE.PERFECT_STAR,     ACHIEVE_COST_TYPE.DIAMOND },
        { ACHIEVE_TYPE.PLAY_GAME_COUNT,  ACHIEVE_COST_TYPE.COIN },
        { ACHIEVE_TYPE.DOWNLOAD_MIDI,    ACHIEVE_COST_TYPE.DISC },
        { ACHIEVE_TYPE.TAKE_GIFTBOX,     ACHIEVE_COST_TYPE.COIN },
        { ACHIEVE_TYPE.CUMULATIVE_SCORE, ACHIEVE_COST_TYPE.DIAMOND },
    };

    /// <summary>
    /// Index i is the reward for step i and matches goal i; each table has eight steps, e.g.
    /// TAKE_GIFTBOX step 3 needs 30 boxes and pays 2000 coins.
    /// </summary>
    static readonly Dictionary<ACHIEVE_TYPE, int[]> dicRewards = new Dictionary<ACHIEVE_TYPE, int[]>()
    {
        { ACHIEVE_TYPE.PERFECT_STAR,     new int[] { 1, 2, 3, 5, 5, 10, 10, 20 } },
        { ACHIEVE_TYPE.PLAY_GAME_COUNT,  new int[] { 300, 500, 1000, 1500, 2000, 3000, 5000, 10000 } },
        { ACHIEVE_TYPE.DOWNLOAD_MIDI,    new int[] { 1, 2, 3, 5, 5, 10, 10, 20 } },
        { ACHIEVE_TYPE.TAKE_GIFTBOX,     new int[] { 300, 500, 1000, 2000, 3000, 5000, 10000, 20000 } },
        { ACHIEVE_TYPE.CUMULATIVE_SCORE, new int[] { 1, 2, 3, 5, 10, 20, 30, 50 } },
    };

    /// <summary>
    /// 저장된 업적 정보를 받는다 (Init 전에 불릴 수 있고, null이면 처음부터).
    /// </summary>
    public void SetAchieveData(AchieveData achieveData)
    {
        this.achieveData = achieveData;
        // Old items leave the dictionary but are not rebuilt, and the flag is not recounted, until
        // the next access.
        dicAchieve.Clear();
    }

    public AchieveData GetAchieveData()
    {
        MakeAchieveItems();
        return achieveData;
    }

    public Achieve GetAchieveItem(ACHIEVE_TYPE type)
    {
        MakeAchieveItems();
        return dicAchieve[type];
    }

    public void Init()
    {
        MakeAchieveItems();

        disposables.Clear();
        UserDataReactiveProperty userDataRP = Singleton<GameManager>.Instance.UserDataRP;
        // A UniRx ReactiveProperty sends its current value on subscribe, so each achievement is
        // synced with the saved counters at once.
        userDataRP.rpPerfectStarCount.Subscribe(v => SetValue(ACHIEVE_TYPE.PERFECT_STAR, v)).AddTo(disposables);
        userDataRP.rpPlayGameCount.Subscribe(v => SetValue(ACHIEVE_TYPE.PLAY_GAME_COUNT, v)).AddTo(disposables);
        userDataRP.rpDownloadMidiCount.Subscribe(v => SetValue(ACHIEVE_TYPE.DOWNLOAD_MIDI, v)).AddTo(disposables);
        userDataRP.rpTakeGiftboxCount.Subscribe(v => SetValue(ACHIEVE_TYPE.TAKE_GIFTBOX, v)).AddTo(disposables);
        // The score is capped at long.MaxValue before the cast to long.
        userDataRP.rpCumulativeScore.Subscribe(v => SetValue(ACHIEVE_TYPE.CUMULATIVE_SCORE, (long)Math.Min(v, long.MaxValue))).AddTo(disposables);
    }

    void MakeAchieveItems()
    {
        if (0 < dicAchieve.Count)
        {
            return;
        }

        if (null == achieveData)
        {
            achieveData = new AchieveData();
        }

        // Every ACHIEVE_TYPE value must have entries in all three tables, or the lookups throw;
        // missing saved entries are created and appended, so the saved list grows to cover every
        // type.
        foreach (ACHIEVE_TYPE type in Enum.GetValues(typeof(ACHIEVE_TYPE)))
        {
            // If the list holds two entries for a type, Find uses the first.
            AchieveSaveData saveData = achieveData.listAchieveSaveData.Find(data => data.type == (int)type);
            if (null == saveData)
            {
                saveData = new AchieveSaveData();
                saveData.type = (int)type;
                achieveData.listAchieveSaveData.Add(saveData);
            }

            Achieve achieve = new Achieve(saveData, dicGoals[type], dicCostType[type], dicRewards[type]);
            achieve.AddOnChangeValue(OnChangeAchieve);
            dicAchieve[type] = achieve;
        }
        UpdateExistComplete();
    }

    void SetValue(ACHIEVE_TYPE type, long value)
    {
        // Achieve notifies only on a changed value, so the flag is also recomputed here when the
        // value is unchanged.
        GetAchieveItem(type).SetValue(value);
        UpdateExistComplete();
    }

    void OnChangeAchieve(Achieve achieve)
    {
        UpdateExistComplete();
    }

    void UpdateExistComplete()
    {
        bool exist = false;
        foreach (Achieve achieve in dicAchieve.Values)
        {
            // The flag is true when at least one achievement is OPEN.
            exist |= (Achieve.AVAILABLE_TYPE.OPEN == achieve.GetAvailable());
        }
        rpExistCompleteAchieveItem.Value = exist;
    }
}
