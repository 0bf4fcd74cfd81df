// Stand-in for NGUI's controls (UIWidgetContainer, UIButtonColor, UIButton, UIToggle,
// UIProgressBar, UISlider, UIInput, UIScrollView, UIDragScrollView, UILocalize): they keep their
// state and run their event lists as NGUI does when clicked or changed. Not NGUI.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Each control raises its list through EventDelegate.Execute with its static current set to
/// itself, which also blocks re-entry for buttons, toggles and progress bars. A toggle with a
/// nonzero group turns the others in that group off when it is switched on. The scroll view moves
/// its position against the clip offset, starting from a point it remembers.
/// </summary>
public class UIWidgetContainer : MonoBehaviour { }

public class UIButtonColor : UIWidgetContainer
{
    public enum State { Normal, Hover, Pressed, Disabled }

    public GameObject tweenTarget;
    public Color hover = new Color(225f / 255f, 200f / 255f, 150f / 255f, 1f);
    public Color pressed = new Color(183f / 255f, 163f / 255f, 123f / 255f, 1f);
    public Color disabledColor = Color.gray;
    [SerializeField] Color mDefaultColor = Color.white;
    public Color defaultColor { get { return mDefaultColor; } set { mDefaultColor = value; } }

    [NonSerialized] State mState = State.Normal;
    public State state { get { return mState; } set { SetState(value, false); } }
    /// <summary>
    /// This stub only records the state, while NGUI's SetState also tweens the target's color to
    /// hover, pressed, disabled or default.
    /// </summary>
    public virtual void SetState(State state, bool instant) { mState = state; }

    /// <summary>A control with no collider counts as enabled; one with a collider follows the collider.</summary>
    public virtual bool isEnabled
    {
        get
        {
            if (!enabled) return false;
            Collider c = GetComponent<Collider>();
            if (c != null) return c.enabled;
            Collider2D c2 = GetComponent<Collider2D>();
            return c2 == null || c2.enabled;
        }
        set
        {
            Collider c = GetComponent<Collider>();
            Collider2D c2 = GetComponent<Collider2D>();
            if (c != null) c.enabled = value;
            else if (c2 != null) c2.enabled = value;
            else enabled = value;
        }
    }
}

public class UIButton : UIButtonColor
{
    public static UIButton current;
    public List<EventDelegate> onClick = new List<EventDelegate>();
    [SerializeField] string mNormalSprite = "";
    public string normalSprite
    {
        get { return mNormalSprite; }
        set
        {
            mNormalSprite = value;
            UISprite sprite = (tweenTarget != null ? tweenTarget : gameObject).GetComponent<UISprite>();
            if (sprite != null) sprite.spriteName = value;
        }
    }

    protected virtual void OnClick()
    {
        if (current == null && isEnabled)
        {
            current = this;
            try { EventDelegate.Execute(onClick); }
            finally { current = null; }
        }
    }
}

public class UIToggle : UIWidgetContainer
{
    public static List<UIToggle> list = new List<UIToggle>();
    public static UIToggle current;

    public int group;
    public UIWidget activeSprite;
    public bool startsActive;
    public bool optionCanBeNone;
    public List<EventDelegate> onChange = new List<EventDelegate>();
    [NonSerialized] bool mIsActive = true;
    [NonSerialized] bool mStarted;

    public bool value
    {
        get { return mStarted ? mIsActive : startsActive; }
        set
        {
            if (!mStarted) startsActive = value;
            else if (group == 0 || value || optionCanBeNone || !mStarted) Set(value);
        }
    }
    public bool isColliderEnabled
    {
        get
        {
            Collider c = GetComponent<Collider>();
            return c == null || c.enabled;
        }
    }

    void OnEnable() { list.Add(this); }
    void OnDisable() { list.Remove(this); }

    void Start()
    {
        if (mStarted) return;
        mIsActive = !startsActive;
        mStarted = true;
        Set(startsActive);
    }

    void OnClick()
    {
        if (enabled && isColliderEnabled) value = !value;
    }

    public void Set(bool state, bool notify = true)
    {
        if (!mStarted)
        {
            mIsActive = state;
            startsActive = state;
            if (activeSprite != null) activeSprite.alpha = state ? 1f : 0f;
            return;
        }
        if (mIsActive == state) return;
        if (group != 0 && state)
            foreach (UIToggle t in list.ToList())
                if (t != this && t.group == group) t.Set(false);
        mIsActive = state;
        // The active sprite's alpha changes at once here, while NGUI fades it with a short
        // TweenAlpha.
        if (activeSprite != null) activeSprite.alpha = state ? 1f : 0f;
        if (notify && current == null)
        {
            UIToggle before = current;
            current = this;
            try { EventDelegate.Execute(onChange); }
            finally { current = before; }
        }
    }
}

public class UIProgressBar : UIWidgetContainer
{
    public delegate void OnDragFinished();
    public static UIProgressBar current;

    public UIWidget foregroundWidget;
    public int numberOfSteps;
    public List<EventDelegate> onChange = new List<EventDelegate>();
    public OnDragFinished onDragFinished;
    [SerializeField] protected float mValue = 1f;

    public float value
    {
        get { return numberOfSteps > 1 ? Mathf.Round(mValue * (numberOfSteps - 1)) / (numberOfSteps - 1) : mValue; }
        set
        {
            float val = Mathf.Clamp01(value);
            if (mValue == val) return;
            float before = this.value;
            // The foregroundWidget is never resized or filled in this stub, while NGUI redraws it
            // to match the value.
            mValue = val;
            if (current == null && before != this.value) Notify();
        }
    }

    void Start() { if (current == null) Notify(); }

    void Notify()
    {
        current = this;
        try { EventDelegate.Execute(onChange); }
        finally { current = null; }
    }
}

public class UISlider : UIProgressBar { }

public class UIInput : UIWidgetContainer
{
    public static UIInput current;
    public UILabel label;
    public int characterLimit;
    public List<EventDelegate> onSubmit = new List<EventDelegate>();
    public List<EventDelegate> onChange = new List<EventDelegate>();
    [SerializeField] string mValue = "";

    public string value
    {
        get { return mValue; }
        set
        {
            string v = value ?? "";
            if (characterLimit > 0 && v.Length > characterLimit) v = v.Substring(0, characterLimit);
            if (mValue == v) return;
            mValue = v;
            if (label != null) label.text = v;
            current = this;
            try { EventDelegate.Execute(onChange); }
            finally { current = null; }
        }
    }

    /// <summary>What NGUI does when the user presses Return in the field.</summary>
    public void Submit()
    {
        current = this;
        try { EventDelegate.Execute(onSubmit); }
        finally { current = null; }
    }
}

public class UIScrollView : MonoBehaviour
{
    public enum Movement { Horizontal, Vertical, Unrestricted, Custom }
    public delegate void OnDragNotification();

    public Movement movement = Movement.Vertical;
    public UIWidget.Pivot contentPivot = UIWidget.Pivot.TopLeft;
    public OnDragNotification onDragStarted;
    public OnDragNotification onDragFinished;
    public OnDragNotification onStoppedMoving;
    [NonSerialized] Vector3 startPosition;
    [NonSerialized] Vector2 startOffset;
    [NonSerialized] bool startSet;
    [NonSerialized] bool pressed, dragStarted;

    public UIPanel panel { get { return GetComponent<UIPanel>(); } }

    void Awake() { Remember(); }
    void Remember()
    {
        if (startSet || panel == null) return;
        startSet = true;
        startPosition = transform.localPosition;
        startOffset = panel.clipOffset;
    }

    /// <summary>Moves the content: the panel's position one way, its clip offset the other.</summary>
    public void MoveRelative(Vector3 relative)
    {
        Remember();
        transform.localPosition += relative;
        UIPanel p = panel;
        if (p != null) p.clipOffset = new Vector2(p.clipOffset.x - relative.x, p.clipOffset.y - relative.y);
    }
    public void MoveAbsolute(Vector3 absolute) { MoveRelative(transform.InverseTransformPoint(absolute) - transform.InverseTransformPoint(Vector3.zero)); }

    /// <summary>Back to the top of the content.</summary>
    public void ResetPosition()
    {
        Remember();
        transform.localPosition = startPosition;
        UIPanel p = panel;
        if (p != null) p.clipOffset = startOffset;
    }
    /// <summary>
    /// Both are empty here; in NGUI they move the content and the attached scroll bars to match
    /// each other.
    /// </summary>
    public void UpdatePosition() { }
    public void UpdateScrollbars() { }

    /// <summary>A finger on the content. There is no momentum: as it lets go the drag ends and the content stops.</summary>
    public void Press(bool press)
    {
        bool dragged = dragStarted;
        pressed = press;
        dragStarted = false;
        if (press || !dragged) return;
        if (onDragFinished != null) onDragFinished();
        if (onStoppedMoving != null) onStoppedMoving();
    }

    /// <summary>The pressed finger moves by delta (NGUI reads it from the touch): the first move starts the drag, the content follows along its movement.</summary>
    public void Drag(Vector2 delta)
    {
        if (!pressed) return;
        if (!dragStarted) { dragStarted = true; if (onDragStarted != null) onDragStarted(); }
        // Nothing keeps the content within the panel here, while NGUI restricts a drag to the
        // panel's bounds and springs it back.
        MoveRelative(new Vector3(movement == Movement.Vertical ? 0 : delta.x, movement == Movement.Horizontal ? 0 : delta.y, 0));
    }
}

public class UIDragScrollView : MonoBehaviour
{
    public UIScrollView scrollView;
    /// <summary>
    /// This stub passes no press, drag or scroll on to the scroll view, while NGUI's
    /// UIDragScrollView forwards its OnPress, OnDrag and OnScroll.
    /// </summary>
    void Start() { if (scrollView == null) scrollView = NGUITools.FindInParents<UIScrollView>(gameObject); }
}

public class UILocalize : MonoBehaviour
{
    [SerializeField] string mKey;
    public string key { get { return mKey; } set { mKey = value; OnLocalize(); } }
    public string value
    {
        set
        {
            UILabel label = GetComponent<UILabel>();
            if (label != null) label.text = value;
        }
    }

    void OnEnable() { OnLocalize(); }
    void Start() { OnLocalize(); }
    void OnLocalize()
    {
        if (string.IsNullOrEmpty(mKey))
        {
            UILabel label = GetComponent<UILabel>();
            if (label != null) mKey = label.text;
        }
        if (!string.IsNullOrEmpty(mKey)) value = Localization.Get(mKey);
    }
}
