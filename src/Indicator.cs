/*
 * Counts down countdown seconds of unscaled time from each enable, shows the whole seconds rounded
 * up, and runs onTimeout once at zero. Stop halts the count without firing, and re-enabling
 * restarts it.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 로딩/카운트다운 표시.
/// countdown이 0보다 크면 켜질 때부터 초를 세고, 다 되면 onTimeout을 부른다.
/// </summary>
public class Indicator : MonoBehaviour
{
    public float countdown = 0f;
    public UILabel labelCount = null;
    public List<EventDelegate> onTimeout = new List<EventDelegate>();

    float remainTime = 0f;
    bool running = false;

    void OnEnable()
    {
        remainTime = countdown;
        // A countdown of zero or less leaves this as a plain indicator that never times out.
        running = (0f < countdown);
        UpdateLabel();
    }

    void Update()
    {
        if (!running)
        {
            return;
        }

        remainTime -= Time.unscaledDeltaTime;
        UpdateLabel();

        if (0f >= remainTime)
        {
            running = false;
            EventDelegate.Execute(onTimeout);
        }
    }

    void UpdateLabel()
    {
        if (null != labelCount && 0f < countdown)
        {
            // Example: 2.3 seconds left shows 3, and below zero shows 0.
            labelCount.text = Mathf.CeilToInt(Mathf.Max(0f, remainTime)).ToString();
        }
    }

    public void Stop()
    {
        running = false;
    }

    public void SetIndicatorVisiable(bool visiable)
    {
        foreach (UIWidget widget in GetComponentsInChildren<UIWidget>(true))
        {
            widget.enabled = visiable;
        }
    }
}
