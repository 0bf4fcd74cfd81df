/*
 * A list cell that shows one achievement's title, progress bar, reward icon and amount, and lets
 * the player claim it. SetAchieve moves the OnUpdateAchieve listener from the old achievement to
 * the new one, and each call of that listener redraws the cell through UpdateData. OnDisable
 * removes the listener. A claim runs the achievement, redraws the cell, then hands the achievement
 * to onSelectedItem.
 */
using UnityEngine;

public class CellAchievement : MonoBehaviour
{
    public UILabel labelTitle;
    public UISlider sliderProgress;
    public UILabel labelProgress;
    public UISprite spriteTakeIcon;
    public UILabel labelTakeAmount;
    public UILabel labelTakeText;

    public UIButton buttonTake;
    public UISprite[] spriteBackground;

    public delegate void OnSelectedItem(Achieve achieve);
    public OnSelectedItem onSelectedItem;

    /// <summary>
    /// Stays null until SetAchieve is called, and Start, UpdateData and OnClickTake do nothing
    /// while it is null.
    /// </summary>
    Achieve achieve = null;

    void Start ()
    {
        UpdateData();
    }

    void OnDisable()
    {
        if(null != achieve)
        {
            achieve.RemoveOnChangeValue(OnUpdateAchieve);
        }
    }

    /// <summary>
    /// Sets the achieve.
    /// </summary>
    /// <param name="achieve">Achieve.</param>
    public void SetAchieve(Achieve achieve)
    {
        if(null != this.achieve)
        {
            this.achieve.RemoveOnChangeValue(OnUpdateAchieve);
        }

        this.achieve = achieve;
        // The argument must be non-null, or this line throws before anything is redrawn.
        this.achieve.AddOnChangeValue(OnUpdateAchieve);

        UpdateData();
    }

    void OnUpdateAchieve(Achieve achieve)
    {
        UpdateData();
    }

    /// <summary>
    /// Updates the data.
    /// </summary>
    private void UpdateData()
    {
        if (null == achieve)
        {
            return;
        }

        labelTitle.text = achieve.GetString(ACHIEVE_STRING_TYPE.TITLE);
        labelProgress.text = achieve.GetString(ACHIEVE_STRING_TYPE.PROGRESS);

        // Gives the fill ratio. For example, 30 of 50 gives 0.6, and 70 of 50 gives 1.4, which the
        // next line clamps to 1. A valueNext of 0 or less yields 0 instead of dividing by zero.
        float per = 0 >= achieve.achieveSaveData.valueNext ? 0 :(float) achieve.achieveSaveData.valueCurrent*1f / (float) achieve.achieveSaveData.valueNext;
        sliderProgress.value = Mathf.Min(1, per);

        ACHIEVE_COST_TYPE costType;
        int costAmount;
        string costText;

        achieve.GetCostInfo(out costType, out costAmount, out costText);

        // A cost type other than these three leaves the icon's previous sprite name in place.
        if (ACHIEVE_COST_TYPE.DIAMOND == costType)
        {
            spriteTakeIcon.spriteName = "icon_diamond";
        }
        else if (ACHIEVE_COST_TYPE.COIN == costType)
        {
            spriteTakeIcon.spriteName = "icon_coin";
        }
        else if (ACHIEVE_COST_TYPE.DISC == costType)
        {
            spriteTakeIcon.spriteName = "icon_lp";
        }

        labelTakeText.text = costText;

        // A positive amount shows with group separators, so 1500 becomes "x 1,500" in an English
        // culture. Zero shows the localized "Free", and a negative amount shows "-".
        if (0 < costAmount)
        {
            labelTakeAmount.text = "x " + costAmount.ToString("N0");          
        }
        else if (costAmount == 0)
        {
            labelTakeAmount.text = Localization.Get("Free");
        }
        else
        {
            labelTakeAmount.text = "-";
        }
           
        // Any availability except CLOSE enables the claim button. CLOSE dims the icon and labels
        // to 0.6 alpha and tints the backgrounds with the button's disabled color.
        if(Achieve.AVAILABLE_TYPE.CLOSE != achieve.GetAvailable())
        {
            buttonTake.isEnabled = true;
            spriteTakeIcon.alpha = 1f;
            labelTakeAmount.alpha = 1f;
            labelTakeText.alpha = 1f;
            foreach(UISprite sprite in spriteBackground)
            {
                sprite.color = buttonTake.defaultColor;
            }
        }
        else
        {
            buttonTake.isEnabled = false;
            spriteTakeIcon.alpha = 0.6f;
            labelTakeAmount.alpha = 0.6f;
            labelTakeText.alpha = 0.6f;
            foreach (UISprite sprite in spriteBackground)
            {
                sprite.color = buttonTake.disabledColor;
            }
        }
    }

    /// <summary>
    /// Raises the click take event.
    /// </summary>
    public void OnClickTake()
    {
        // Repeats the disabled-button rule, so a click that arrives while the state is CLOSE does
        // nothing.
        if(null == achieve || Achieve.AVAILABLE_TYPE.CLOSE == achieve.GetAvailable())
        {
            return;
        }

        achieve.Run(buttonTake.gameObject);

        // Redraws right after Run and before onSelectedItem is told.
        UpdateData();

        if(null != onSelectedItem)
        {
            onSelectedItem.Invoke(achieve);
        }
    }
}
