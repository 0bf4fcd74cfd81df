/*
 * Shows a message with a row of buttons and runs the pressed button's callback. Callers fill it
 * through setData before Start runs. Start then adds a single localized Ok button if no button
 * data was given, hides the unused buttons, sets the background dimming and calls arrangeObject to
 * size the buttons and place them in one row. Each onButtonN handler first asks the optional
 * onPreEventButtonClick hook, which can cancel the press by returning false. It then closes the
 * popup and finally runs that button's own callback.
 */
using UnityEngine;
using System;
using DG.Tweening;

public class AlertPopup : TunesPianoBasePopup {
    /// <summary>
    /// Returning false keeps the popup open and skips the button's callback; index is zero-based.
    /// </summary>
    public delegate bool OnPreEventButtonClick(AlertPopup popup, int index, PopupManager.ButtonData buttonData);

    public UILabel labelMessage;
    public UIButton[] button;
    public UILabel[] labelButton;

    string      message;
    string      inputText;
    PopupManager.ButtonData[] buttonData;
    bool        useDarkBackground;

    public OnPreEventButtonClick onPreEventButtonClick = null;

    const int MARGIN_MESSAGE_PADDING    = 30;
    const int MARGIN_BUTTON_INNER_PADDING = 15;
    const int MARGIN_BUTTON_OUTTER_PADDING = 30;

    
	/// <summary>
	/// Only activates the object and stores the values. Labels and buttons are filled later in
	/// Start, so this must be called before Start for the values to appear.
	/// </summary>
	public void setData(string message, PopupManager.ButtonData[] buttonData, bool useDarkBackground = false)
    {
        this.gameObject.SetActive(true);

        this.message    = message;
        this.buttonData = buttonData;
        this.useDarkBackground = useDarkBackground;
    }

    /// <summary>
    /// Overridden with an empty body, so base.Awake is not called for this popup.
    /// </summary>
    public override void Awake()
    {
    }

	public override void Start()
	{
        base.Start ();
    
        gameObject.SetActive(true);

        AdjustPanelDepth();
        SetAnchorAtPopupPanel();

        // The background is found by the child name BG. Alpha 0 makes it fully transparent, and
        // 0.47 dims whatever lies behind the popup.
        spriteBG = transform.Find("BG").GetComponent<UISprite>();
        Color color = spriteBG.color;
        if (!useDarkBackground)
        {
            color.a = 0;
            spriteBG.color = color;
        }
        else
        {
            color.a = 0.47f;
            spriteBG.color = color;
        }

        if (null == buttonData)
        {
            // With no button data, one Ok button with no callback is used, so pressing it only
            // closes the popup.
            buttonData = new PopupManager.ButtonData[1];
            buttonData[0] = new PopupManager.ButtonData(Localization.Get("Ok"), null);
        }

        if (null != message)
        {
            labelMessage.text = message;
        }
        // Buttons with no matching buttonData entry are disabled and hidden.
        for(int i = 0; i < button.Length; ++i)
        {
            if (i < buttonData.Length)
            {
                labelButton[i].text = buttonData[i].buttonTitle;

				// A null bgSpriteName keeps the button's current sprite.
				if (null != buttonData[i].bgSpriteName)
					button[i].normalSprite = buttonData[i].bgSpriteName;

                button[i].enabled = true;
                button[i].gameObject.SetActive(true);
            }
            else
            {
                button[i].enabled = false;
                button[i].gameObject.SetActive(false);
            }
        }

        arrangeObject();
	}

    void SetAnchorAtPopupPanel()
    {
        // Stretches this panel's anchors to the PanelPopup object with zero offsets; nothing
        // changes if that object is not found.
        GameObject root = GameObject.Find("PanelPopup");
        if (null == root)
            return;

        UIPanel panel = GetComponent<UIPanel>();
        panel.SetAnchor(root.transform);
        panel.leftAnchor.absolute = 0;
        panel.rightAnchor.absolute = 0;
        panel.topAnchor.absolute = 0;
        panel.bottomAnchor.absolute = 0;
    }

	public void SetMessageColor(Color color)
	{
		labelMessage.color = color;
	}

	private void arrangeObject()
	{   
		int totalButtonWidth = 0;
		for (int i = 0; i < buttonData.Length; i++) {
			// Each button is at least 200 wide, or its label's printed width plus 30, and 76 high.
			// Example: labels 150 and 250 wide give widths 200 and 280, for a total of 200 + 30 +
			// 280 = 510.
			int buttonWidth = (int)Mathf.Max (200f, labelButton[i].printedSize.x + MARGIN_BUTTON_OUTTER_PADDING);
			button [i].GetComponent<UISprite> ().SetDimensions (buttonWidth, 76);

			if (i > 0) totalButtonWidth += MARGIN_BUTTON_INNER_PADDING * 2;
			totalButtonWidth += buttonWidth;
		}

        int baseWidth   = 550;
        baseWidth       = Math.Max(baseWidth,   (int)labelMessage.printedSize.x + MARGIN_MESSAGE_PADDING * 2);
        baseWidth       = Math.Max(baseWidth,   totalButtonWidth + MARGIN_MESSAGE_PADDING * 2);

        int baseHeight  = 220;  // 기존높이
        // The height is the larger of 220 and the message height plus 120, and then 120 more is
        // added. Example: a 50-high message gives max(220, 170) + 120 = 340.
        baseHeight      = Math.Max(baseHeight,  (int)labelMessage.printedSize.y + MARGIN_MESSAGE_PADDING * 4);
        baseHeight += MARGIN_MESSAGE_PADDING * 4;

        if (0 < buttonData.Length)
        {
			// The first centre sits half the total width left of zero, plus half the first
			// button's width. Later centres step by the previous button's width plus 30. Example
			// with widths 200 and 280: x = -255 + 100 = -155, then -155 + 200 + 30 = 75. Both
			// buttons sit at y = -340/2 + 100 = -70 for a height of 340.
			int posX = totalButtonWidth / -2 + button [0].GetComponent<UISprite> ().width / 2;
			for (int i = 0; i < buttonData.Length; i++) {
				button [i].transform.localPosition = new Vector3 (posX, baseHeight / -2 + 100, 0);
				posX += button [i].GetComponent<UISprite> ().width;
				posX += MARGIN_BUTTON_INNER_PADDING * 2;
			}
		}
	}

	public void SetSortingLayerName(string layerName)
	{
        UIPanel panel = GetComponent<UIPanel>();
        // Does nothing when this object has no UIPanel.
        if (null != panel)
        {
			panel.sortingLayerName = layerName;
        }
	}

	public void OnClose()
    {
        ClosePopup ();
    }

    public void onButton1()
    {
        if (null != onPreEventButtonClick)
        {
            if (false == onPreEventButtonClick(this, 0, buttonData[0]))
                return;
        }

        // The popup is closed before the button's callback runs; onButton2 to onButton5 follow the
        // same order for indexes 1 to 4.
        ClosePopup();

        if (null != buttonData && null != buttonData[0].onButtonClickEvent)
        {
            buttonData[0].onButtonClickEvent(this);
        }
    }
    public void onButton2()
    {
        if (null != onPreEventButtonClick)
        {
            if (false == onPreEventButtonClick(this, 1, buttonData[1]))
                return;
        }

        ClosePopup();

        if (null != buttonData && null != buttonData[1].onButtonClickEvent)
        {
            buttonData[1].onButtonClickEvent(this);
        }
    }
    public void onButton3()
    {
        if (null != onPreEventButtonClick)
        {
            if (false == onPreEventButtonClick(this, 2, buttonData[2]))
                return;
        }

        ClosePopup();

        if (null != buttonData && null != buttonData[2].onButtonClickEvent)
        {
            buttonData[2].onButtonClickEvent(this);
        }
    }
    public void onButton4()
    {
        if (null != onPreEventButtonClick)
        {
            if (false == onPreEventButtonClick(this, 3, buttonData[3]))
                return;
        }

        ClosePopup();

        if (null != buttonData && null != buttonData[3].onButtonClickEvent)
        {
            buttonData[3].onButtonClickEvent(this);
        }
    }
    public void onButton5()
    {
        if (null != onPreEventButtonClick)
        {
            if (false == onPreEventButtonClick(this, 4, buttonData[4]))
                return;
        }

        ClosePopup();

        if (null != buttonData && null != buttonData[4].onButtonClickEvent)
        {
            buttonData[4].onButtonClickEvent(this);
        }
    }
}
