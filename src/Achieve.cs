/*
 * Tracks one achievement through its steps. The saved step indexes both the goal and reward
 * arrays, and valueNext holds the current step's goal, or 0 once every step is done. SetValue
 * stores a new counter and tells listeners only when it changed, and GetAvailable is OPEN while
 * unfinished with the counter at or past valueNext. Run pays that step's reward into the user's
 * currency and plays its sound and an optional scale tween, then advances the step and notifies
 * listeners.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 업적 하나. 단계마다 목표값과 보상이 있고, 현재값이 목표값에 닿으면 보상을 받을 수 있다.
/// 보상을 받으면 다음 단계로 넘어간다.
/// </summary>
public class Achieve
{
    public enum AVAILABLE_TYPE
    {
        CLOSE,
        OPEN,
    }

    public delegate void OnChangeValue(Achieve achieve);

    /// <summary>
    /// The same object sits in the manager's AchieveData list, so step and values changed here are
    /// what gets saved.
    /// </summary>
    public AchieveSaveData achieveSaveData;

    readonly long[] goals;
    readonly ACHIEVE_COST_TYPE costType;
    /// <summary>
    /// Read at the same step index as goals, so it needs at least as many entries.
    /// </summary>
    readonly int[] rewards;
    List<OnChangeValue> listOnChangeValue = new List<OnChangeValue>();

    public ACHIEVE_TYPE Type { get { return (ACHIEVE_TYPE)achieveSaveData.type; } }
    public bool IsFinished { get { return achieveSaveData.step >= goals.Length; } }

    public Achieve(AchieveSaveData achieveSaveData, long[] goals, ACHIEVE_COST_TYPE costType, int[] rewards)
    {
        this.achieveSaveData = achieveSaveData;
        this.goals = goals;
        this.costType = costType;
        this.rewards = rewards;
        // Example: a saved step of 2 with goals 1, 3, 5 gives valueNext 5.
        this.achieveSaveData.valueNext = IsFinished ? 0 : goals[achieveSaveData.step];
    }

    public void SetValue(long value)
    {
        if (achieveSaveData.valueCurrent == value)
        {
            return;
        }
        achieveSaveData.valueCurrent = value;
        NotifyChangeValue();
    }

    public AVAILABLE_TYPE GetAvailable()
    {
        // The IsFinished test is needed because a finished achievement has valueNext 0, which any
        // counter would reach.
        if (!IsFinished && achieveSaveData.valueCurrent >= achieveSaveData.valueNext)
        {
            return AVAILABLE_TYPE.OPEN;
        }
        return AVAILABLE_TYPE.CLOSE;
    }

    public string GetString(ACHIEVE_STRING_TYPE stringType)
    {
        if (ACHIEVE_STRING_TYPE.TITLE == stringType)
        {
            // A finished title shows the last goal, e.g. 100 for goals ending in 100; N0 groups
            // digits per the current culture.
            long goal = IsFinished ? goals[goals.Length - 1] : achieveSaveData.valueNext;
            return string.Format(Localization.Get("achieve_title_" + Type.ToString().ToLower()), goal.ToString("N0"));
        }

        if (IsFinished)
        {
            return Localization.Get("achieve_complete");
        }
        return string.Format("{0} / {1}", achieveSaveData.valueCurrent.ToString("N0"), achieveSaveData.valueNext.ToString("N0"));
    }

    /// <summary>
    /// 이번 단계의 보상. 모든 단계를 마쳤으면 수량은 -1이다.
    /// </summary>
    public void GetCostInfo(out ACHIEVE_COST_TYPE costType, out int costAmount, out string costText)
    {
        costType = this.costType;
        costAmount = IsFinished ? -1 : rewards[achieveSaveData.step];
        costText = Localization.Get(IsFinished ? "achieve_complete" : "achieve_take");
    }

    /// <summary>
    /// 보상을 주고 다음 단계로 넘어간다.
    /// </summary>
    public void Run(GameObject objectTake)
    {
        if (AVAILABLE_TYPE.OPEN != GetAvailable())
        {
            return;
        }

        // Example: at step 0 with goal 5, reward 300 coins and counter 5, this adds 300 coins,
        // moves to step 1 and sets valueNext 10; if the counter has already reached 10, the
        // achievement is OPEN again at once.
        ulong amount = (ulong)rewards[achieveSaveData.step];
        UserDataReactiveProperty userDataRP = Singleton<GameManager>.Instance.UserDataRP;
        if (ACHIEVE_COST_TYPE.DIAMOND == costType)
        {
            userDataRP.rpJewel.Value += amount;
            Singleton<AudioManager>.Instance.PlayEffectSound(AudioManager.RES_TYPE.DIAMOND);
        }
        else if (ACHIEVE_COST_TYPE.COIN == costType)
        {
            userDataRP.rpCoin.Value += amount;
            Singleton<AudioManager>.Instance.PlayEffectSound(AudioManager.RES_TYPE.COIN);
        }
        else if (ACHIEVE_COST_TYPE.DISC == costType)
        {
            userDataRP.rpDisc.Value += amount;
            Singleton<AudioManager>.Instance.PlayEffectSound(AudioManager.RES_TYPE.DISC);
        }

        TweenScale tweenScale = (null != objectTake) ? objectTake.GetComponent<TweenScale>() : null;
        if (null != tweenScale)
        {
            tweenScale.ResetToBeginning();
            tweenScale.PlayForward();
        }

        achieveSaveData.step++;
        achieveSaveData.valueNext = IsFinished ? 0 : goals[achieveSaveData.step];
        NotifyChangeValue();
    }

    public void AddOnChangeValue(OnChangeValue onChangeValue)
    {
        // Removing first keeps each listener once; adding it again moves it to the end.
        listOnChangeValue.Remove(onChangeValue);
        listOnChangeValue.Add(onChangeValue);
    }

    public void RemoveOnChangeValue(OnChangeValue onChangeValue)
    {
        listOnChangeValue.Remove(onChangeValue);
    }

    void NotifyChangeValue()
    {
        // A copy is walked so listeners may add or remove themselves while being called.
        foreach (OnChangeValue onChangeValue in listOnChangeValue.ToArray())
        {
            onChangeValue(this);
        }
    }
}
