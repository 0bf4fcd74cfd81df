// Stand-in for NGUI's widgets (UIRect, UIWidget, UILabel, UIBasicSprite, UISprite, UITexture,
// UIPanel, UIRoot, UIFont): they keep their values; nothing is drawn. A sprite's geometry is
// built by OnFill when it changes, as NGUI does, so sprites that shape their colliders there work.
// Not NGUI.
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
    public enum AnchorUpdate { OnEnable, OnUpdate, OnStart }

    [Serializable]
    public class AnchorPoint
    {
        public Transform target;
        public float relative;
        public int absolute;
        public AnchorPoint() { }
        public AnchorPoint(float relative) { this.relative = relative; }
        public void Set(float relative, float absolute) { this.relative = relative; this.absolute = Mathf.FloorToInt(absolute + 0.5f); }
        public void Set(Transform target, float relative, float absolute) { this.target = target; Set(relative, absolute); }
    }

    public AnchorPoint leftAnchor = new AnchorPoint(0f);
    public AnchorPoint rightAnchor = new AnchorPoint(1f);
    public AnchorPoint bottomAnchor = new AnchorPoint(0f);
    public AnchorPoint topAnchor = new AnchorPoint(1f);
    public AnchorUpdate updateAnchors = AnchorUpdate.OnUpdate;

    public abstract float alpha { get; set; }
    public Transform cachedTransform { get { return transform; } }
    public GameObject cachedGameObject { get { return gameObject; } }

    public void SetAnchor(Transform t)
    {
        leftAnchor.target = rightAnchor.target = bottomAnchor.target = topAnchor.target = t;
        leftAnchor.relative = 0f; rightAnchor.relative = 1f; bottomAnchor.relative = 0f; topAnchor.relative = 1f;
        leftAnchor.absolute = rightAnchor.absolute = bottomAnchor.absolute = topAnchor.absolute = 0;
    }
    public void SetAnchor(GameObject go) { SetAnchor(go == null ? null : go.transform); }
    public void SetAnchor(GameObject go, int left, int bottom, int right, int top)
    {
        SetAnchor(go);
        leftAnchor.absolute = left; bottomAnchor.absolute = bottom; rightAnchor.absolute = right; topAnchor.absolute = top;
    }
    /// <summary>
    /// Empty in this stub, so anchors are stored but never move or resize anything, unlike NGUI,
    /// which repositions and resizes the rect from its anchor targets.
    /// </summary>
    public virtual void UpdateAnchors() { }
}

public class UIWidget : UIRect
{
    public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }
    public delegate void OnDimensionsChanged();

    [SerializeField] protected Color mColor = Color.white;
    [SerializeField] protected Pivot mPivot = Pivot.Center;
    [SerializeField] protected int mWidth = 100;
    [SerializeField] protected int mHeight = 100;
    [SerializeField] protected int mDepth = 0;
    public OnDimensionsChanged onChange;
    protected bool mChanged = true;

    /// <summary>
    /// Setting color or alpha does not set mChanged in this stub, so the colors that OnFill writes
    /// stay as they were until some other change, unlike NGUI, which invalidates the widget when
    /// its color changes.
    /// </summary>
    public Color color { get { return mColor; } set { mColor = value; } }
    public override float alpha { get { return mColor.a; } set { mColor.a = value; } }
    public Pivot pivot { get { return mPivot; } set { if (mPivot != value) { mPivot = value; mChanged = true; } } }
    public int depth { get { return mDepth; } set { mDepth = value; } }
    public virtual int width { get { return mWidth; } set { SetDimensions(value, mHeight); } }
    public virtual int height { get { return mHeight; } set { SetDimensions(mWidth, value); } }
    public UIPanel panel { get { return NGUITools.FindInParents<UIPanel>(gameObject); } }
    public bool isVisible { get { return enabled && gameObject.activeInHierarchy && mColor.a > 0.001f; } }

    public Vector2 pivotOffset
    {
        get
        {
            int p = (int)mPivot;
            return new Vector2(p % 3 * 0.5f, p < 3 ? 1f : p < 6 ? 0.5f : 0f);
        }
    }

    /// <summary>The widget's rectangle in its own space: x0, y0, x1, y1.</summary>
    public virtual Vector4 drawingDimensions
    {
        get
        {
            Vector2 o = pivotOffset;
            float x0 = -o.x * mWidth, y0 = -o.y * mHeight;
            return new Vector4(x0, y0, x0 + mWidth, y0 + mHeight);
        }
    }

    public void SetDimensions(int w, int h)
    {
        if (mWidth == w && mHeight == h) return;
        mWidth = w; mHeight = h; mChanged = true;
        if (onChange != null) onChange();
    }

    public void SetRect(float x, float y, float width, float height)
    {
        Vector2 po = pivotOffset;
        transform.localPosition = new Vector3(x + po.x * width, y + po.y * height, transform.localPosition.z);
        SetDimensions(Mathf.RoundToInt(width), Mathf.RoundToInt(height));
    }

    /// <summary>
    /// Does nothing in this stub, unlike NGUI, which snaps the widget to whole pixels and can size
    /// sprites and textures to their native size.
    /// </summary>
    public virtual void MakePixelPerfect() { }
    public void MarkAsChanged() { mChanged = true; }

    public virtual void OnFill(List<Vector3> verts, List<Vector2> uvs, List<Color> cols) { }

    /// <summary>As NGUI's panel does for each changed widget: rebuild its geometry.</summary>
    protected virtual void LateUpdate()
    {
        if (!mChanged) return;
        mChanged = false;
        OnFill(new List<Vector3>(), new List<Vector2>(), new List<Color>());
    }
}

public class UIFont : UnityEngine.Object
{
    public static readonly UIFont Default = new UIFont { name = "Default" };
    public int defaultSize = 30;
}

public class UILabel : UIWidget
{
    public enum Overflow { ShrinkContent, ClampContent, ResizeFreely, ResizeHeight }
    public enum Effect { None, Shadow, Outline, Outline8 }

    [SerializeField] string mText = "";
    [SerializeField] UIFont mFont = UIFont.Default;
    [SerializeField] int mFontSize = 30;
    public Color effectColor = Color.black;
    public Effect effectStyle;
    public Overflow overflowMethod = Overflow.ShrinkContent;
    public int maxLineCount;
    public bool overflowEllipsis;
    public int overflowWidth;

    public string text { get { return mText; } set { mText = value ?? ""; mChanged = true; } }
    public UIFont font { get { return mFont; } set { mFont = value; } }
    public int fontSize { get { return mFontSize; } set { mFontSize = value; } }

    /// <summary>An estimate: half the font size a character, the font size a line.</summary>
    public Vector2 printedSize
    {
        get
        {
            string plain = NGUIText.StripSymbols(mText);
            string[] lines = plain.Split('\n');
            int longest = 0;
            foreach (string l in lines) longest = Math.Max(longest, l.Length);
            return new Vector2(longest * mFontSize * 0.5f, lines.Length * mFontSize);
        }
    }
}

public static class NGUIText
{
    /// <summary>Removes NGUI's [rrggbb], [-], [b] style codes from a text.</summary>
    public static string StripSymbols(string text)
    {
        if (text == null) return "";
        return System.Text.RegularExpressions.Regex.Replace(text, @"\[(?:[0-9a-fA-F]{6}|[0-9a-fA-F]{8}|-|/?[bius]|/?sub|/?sup|c|/c)\]", "");
    }
}

public class UIBasicSprite : UIWidget
{
    public enum Type { Simple, Sliced, Tiled, Filled, Advanced }
    public enum FillDirection { Horizontal, Vertical, Radial90, Radial180, Radial360 }
    public enum Flip { Nothing, Horizontally, Vertically, Both }

    [SerializeField] protected Type mType = Type.Simple;
    [SerializeField] protected FillDirection mFillDirection = FillDirection.Radial360;
    [SerializeField] protected float mFillAmount = 1f;
    [SerializeField] protected bool mInvert;
    [SerializeField] protected Flip mFlip = Flip.Nothing;

    public Type type { get { return mType; } set { if (mType != value) { mType = value; mChanged = true; } } }
    public FillDirection fillDirection { get { return mFillDirection; } set { if (mFillDirection != value) { mFillDirection = value; mChanged = true; } } }
    public float fillAmount { get { return mFillAmount; } set { float v = Mathf.Clamp01(value); if (mFillAmount != v) { mFillAmount = v; mChanged = true; } } }
    public bool invert { get { return mInvert; } set { if (mInvert != value) { mInvert = value; mChanged = true; } } }
    public Flip flip { get { return mFlip; } set { if (mFlip != value) { mFlip = value; mChanged = true; } } }

    /// <summary>
    /// The quad (Simple, Filled) or the nine quads (Sliced, no borders) in NGUI's vertex order:
    /// bottom-left, top-left, top-right, bottom-right; a horizontal or vertical fill cuts the quad.
    /// </summary>
    public override void OnFill(List<Vector3> verts, List<Vector2> uvs, List<Color> cols)
    {
        Vector4 d = drawingDimensions;
        // Radial fill directions, Tiled and Advanced all give the whole rectangle as one quad
        // here, unlike NGUI, which cuts radial fills into wedges and repeats tiles across the
        // rectangle.
        if (mType == Type.Filled)
        {
            if (mFillDirection == FillDirection.Horizontal)
            {
                float w = (d.z - d.x) * mFillAmount;
                if (mInvert) d.x = d.z - w; else d.z = d.x + w;
            }
            else if (mFillDirection == FillDirection.Vertical)
            {
                float h = (d.w - d.y) * mFillAmount;
                if (mInvert) d.y = d.w - h; else d.w = d.y + h;
            }
        }
        if (mType == Type.Sliced)
        {
            float[] xs = { d.x, d.x, d.z, d.z }, ys = { d.y, d.y, d.w, d.w };
            for (int x = 0; x < 3; ++x)
                for (int y = 0; y < 3; ++y)
                    Quad(verts, uvs, cols, xs[x], ys[y], xs[x + 1], ys[y + 1]);
        }
        else Quad(verts, uvs, cols, d.x, d.y, d.z, d.w);
    }

    void Quad(List<Vector3> verts, List<Vector2> uvs, List<Color> cols, float x0, float y0, float x1, float y1)
    {
        verts.Add(new Vector3(x0, y0)); verts.Add(new Vector3(x0, y1)); verts.Add(new Vector3(x1, y1)); verts.Add(new Vector3(x1, y0));
        // UVs here are always the full unit square and flip is ignored, unlike NGUI, which maps
        // the sprite's atlas rectangle or the texture's uvRect and swaps UVs when flipped.
        uvs.Add(new Vector2(0, 0)); uvs.Add(new Vector2(0, 1)); uvs.Add(new Vector2(1, 1)); uvs.Add(new Vector2(1, 0));
        for (int i = 0; i < 4; i++) cols.Add(mColor);
    }
}

public class UISprite : UIBasicSprite
{
    [SerializeField] string mSpriteName = "";
    public string spriteName { get { return mSpriteName; } set { mSpriteName = value; } }
}

public class UITexture : UIBasicSprite
{
    public Texture mainTexture;
    public Material material;
    public Rect uvRect = new Rect(0f, 0f, 1f, 1f);
}

public class UIPanel : UIRect
{
    public enum Clipping { None, TextureMask, SoftClip, ConstrainButDontClip }

    [SerializeField] float mAlpha = 1f;
    [SerializeField] int mDepth = 0;
    public Clipping clipping = Clipping.None;
    public Vector4 baseClipRegion = new Vector4(0f, 0f, 720f, 1280f);
    public Vector2 clipOffset = Vector2.zero;
    public string sortingLayerName;

    public override float alpha { get { return mAlpha; } set { mAlpha = Mathf.Clamp01(value); } }
    public int depth { get { return mDepth; } set { mDepth = value; } }
    public float width { get { return GetViewSize().x; } }
    public float height { get { return GetViewSize().y; } }

    public Vector2 GetViewSize()
    {
        if (clipping != Clipping.None) return new Vector2(baseClipRegion.z, baseClipRegion.w);
        UIRoot root = NGUITools.FindInParents<UIRoot>(gameObject);
        int h = root != null ? root.activeHeight : Screen.height;
        return new Vector2(h * (float)Screen.width / Screen.height, h);
    }

    /// <summary>
    /// Empty in this stub, unlike NGUI, which rebuilds the panel's draw calls.
    /// </summary>
    public void RebuildAllDrawCalls() { }
}

public class UIRoot : MonoBehaviour
{
    public enum Scaling { Flexible, Constrained, ConstrainedOnMobiles }
    public Scaling scalingStyle = Scaling.Constrained;
    public int manualWidth = 720;
    public int manualHeight = 1280;

    /// <summary>
    /// Always manualHeight in this stub, whatever scalingStyle and the screen are, unlike NGUI,
    /// which derives it from the scaling style and the screen's height and aspect.
    /// </summary>
    public int activeHeight { get { return manualHeight; } }

    /// <summary>As NGUI: the root scales pixels so that the camera's two world units span activeHeight.</summary>
    void Awake() { UpdateScale(); }
    void Update() { UpdateScale(); }
    void UpdateScale()
    {
        float s = 2f / activeHeight;
        transform.localScale = new Vector3(s, s, s);
    }
}
