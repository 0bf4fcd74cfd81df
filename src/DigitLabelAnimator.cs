/*
 * Counts a UILabel's number toward a target over animateDuration seconds of unscaled time, then
 * calls a one-shot callback. SetValue starts each run from the value currently shown, so a new
 * target given mid-count carries on from there. ResetValue jumps straight to a value and drops any
 * pending callback.
 */
using UnityEngine;

/// <summary>
/// 라벨의 숫자를 목표값까지 올려가며 보여준다. 다 올라가면 콜백을 부른다.
/// </summary>
public class DigitLabelAnimator : MonoBehaviour
{
    public delegate void OnFinishAnimate();

    public float animateDuration = 0.5f;
    public string format = "N0";

    UILabel label = null;
    long startValue = 0;
    long currentValue = 0;
    long targetValue = 0;
    float elapsedTime = 0f;
    bool animating = false;
    OnFinishAnimate onFinishAnimate = null;

    UILabel Label
    {
        get
        {
            if (null == label)
            {
                label = GetComponent<UILabel>();
            }
            return label;
        }
    }

    public void ResetValue(long value = 0)
    {
        animating = false;
        onFinishAnimate = null;
        currentValue = value;
        targetValue = value;
        UpdateLabel();
    }

    public void SetValue(long value, OnFinishAnimate onFinishAnimate = null)
    {
        startValue = currentValue;
        targetValue = value;
        elapsedTime = 0f;
        this.onFinishAnimate = onFinishAnimate;
        animating = true;

        // An inactive object gets no Update, so it finishes at once; a zero or negative duration
        // would otherwise make the rate divide by zero.
        if (!gameObject.activeInHierarchy || 0f >= animateDuration)
        {
            Finish();
        }
    }

    void Update()
    {
        if (!animating)
        {
            return;
        }

        elapsedTime += Time.unscaledDeltaTime;
        float rate = Mathf.Clamp01(elapsedTime / animateDuration);
        // Example: counting from 100 to 200, a rate of 0.25 shows 125.
        currentValue = startValue + (long)((targetValue - startValue) * (double)rate);
        UpdateLabel();

        if (1f <= rate)
        {
            Finish();
        }
    }

    void Finish()
    {
        animating = false;
        currentValue = targetValue;
        UpdateLabel();

        if (null != onFinishAnimate)
        {
            // The callback is cleared before it is called, so a callback that calls SetValue again
            // keeps its new callback.
            OnFinishAnimate callback = onFinishAnimate;
            onFinishAnimate = null;
            callback();
        }
    }

    void UpdateLabel()
    {
        if (null != Label)
        {
            Label.text = currentValue.ToString(format);
        }
    }
}
