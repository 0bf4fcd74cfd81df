using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;

namespace Host
{
    /// <summary>
    /// The text view of the screen and the user's hands: what is shown (labels, sprites, controls,
    /// tiles with their screen rectangles) and clicks, slides and typing on objects found by name
    /// or path.
    /// </summary>
    public static class HostView
    {
        static readonly CultureInfo inv = CultureInfo.InvariantCulture;

        /// <summary>The active objects that show something, indented by depth.</summary>
        public static string Screen()
        {
            StringBuilder sb = new StringBuilder();
            foreach (GameObject root in Engine.Roots())
                if (root.activeInHierarchy) Dump(root.transform, 0, sb);
            return sb.ToString();
        }

        static bool Dump(Transform t, int depth, StringBuilder sb)
        {
            string info = Describe(t.gameObject);
            StringBuilder children = new StringBuilder();
            bool any = false;
            foreach (Transform c in t)
                if (c.gameObject.activeSelf) any |= Dump(c, depth + 1, children);
            if (info.Length == 0 && !any) return false;
            sb.Append(new string(' ', depth * 2)).Append(Name(t.gameObject)).Append(info).Append('\n').Append(children);
            return true;
        }

        static string Name(GameObject go) { return go.name.Replace("(Clone)", ""); }

        static string Describe(GameObject go)
        {
            List<string> parts = new List<string>();
            UILabel label = go.GetComponent<UILabel>();
            if (label != null && label.enabled && label.text.Length > 0) parts.Add("\"" + NGUIText.StripSymbols(label.text).Replace("\n", "\\n") + "\"");
            UISprite sprite = go.GetComponent<UISprite>();
            if (sprite != null && sprite.enabled && sprite.spriteName.Length > 0 && go.GetComponent<UIButton>() == null && go.GetComponent<UIToggle>() == null)
                parts.Add("sprite " + sprite.spriteName);
            UIToggle toggle = go.GetComponent<UIToggle>();
            if (toggle != null) parts.Add("toggle " + (toggle.value ? "on" : "off") + (toggle.isColliderEnabled ? "" : " disabled"));
            UIProgressBar slider = go.GetComponent<UIProgressBar>();
            if (slider != null) parts.Add("slider " + slider.value.ToString("0.00", inv));
            UIInput input = go.GetComponent<UIInput>();
            if (input != null) parts.Add("input \"" + input.value + "\"");
            UIButton button = go.GetComponent<UIButton>();
            if (button != null) parts.Add(button.isEnabled ? "button" : "button disabled");
            WebViewObject web = go.GetComponent<WebViewObject>();
            if (web != null) parts.Add("web " + web.url + (web.links.Count > 0 ? " links " + string.Join(" ", web.links) : ""));
            Collider2D c2 = go.GetComponent<Collider2D>();
            if (c2 != null && c2.enabled && sprite != null && sprite.enabled && Camera.main != null && go.transform.parent != null)
            {
                Rect r = ScreenRect(sprite);
                SkewSprite skew = sprite as SkewSprite;
                parts.Add(string.Format(inv, "tile {0} at x {1:0}-{2:0} y {3:0}-{4:0}{5}", Name(go.transform.parent.gameObject), r.xMin, r.xMax, r.yMin, r.yMax,
                    skew != null && skew.skewX != 0 ? string.Format(inv, " slanted {0:0}", skew.skewX) : ""));
            }
            return parts.Count == 0 ? "" : "  [" + string.Join(", ", parts) + "]";
        }

        /// <summary>The screen rectangle of a widget (before a slanted sprite's slant).</summary>
        public static Rect ScreenRect(UIWidget widget)
        {
            Vector4 d = widget.drawingDimensions;
            Vector3 a = Camera.main.WorldToScreenPoint(widget.transform.TransformPoint(new Vector3(d.x, d.y)));
            Vector3 b = Camera.main.WorldToScreenPoint(widget.transform.TransformPoint(new Vector3(d.z, d.w)));
            return new Rect(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Abs(b.x - a.x), Math.Abs(b.y - a.y));
        }

        /// <summary>
        /// Finds an active object by name, or by names of the object and of some of its ancestors
        /// ("AlertPopup/button[1]"); the "(Clone)" of instantiated views may be left out; "Name#n"
        /// is the n-th active child of that name under its parent; among several matches the
        /// newest wins.
        /// </summary>
        public static GameObject Find(string path)
        {
            string[] parts = path.Trim('/').Split('/');
            List<GameObject> matches = new List<GameObject>();
            foreach (GameObject root in Engine.Roots()) Collect(root.transform, parts, matches);
            return matches.Count == 0 ? null : matches[matches.Count - 1];
        }

        static void Collect(Transform t, string[] parts, List<GameObject> matches)
        {
            if (!t.gameObject.activeInHierarchy) return;
            if (Matches(t, parts)) matches.Add(t.gameObject);
            foreach (Transform c in t) Collect(c, parts, matches);
        }

        /// <summary>The last part names the object; each earlier part names one of its ancestors, in order.</summary>
        static bool Matches(Transform t, string[] parts)
        {
            if (!Is(t, parts[parts.Length - 1])) return false;
            int i = parts.Length - 2;
            for (Transform a = t.parent; a != null && i >= 0; a = a.parent)
                if (Is(a, parts[i])) i--;
            return i < 0;
        }

        static bool Is(Transform t, string part)
        {
            string name = part.Replace("(Clone)", "");
            int hash = name.LastIndexOf('#');
            if (hash > 0 && int.TryParse(name.Substring(hash + 1), out int n))
            {
                name = name.Substring(0, hash);
                if (t.parent == null) return false;
                List<Transform> same = new List<Transform>();
                foreach (Transform s in t.parent) if (s.gameObject.activeSelf && Name(s.gameObject) == name) same.Add(s);
                if (same.IndexOf(t) != n) return false;
            }
            return Name(t.gameObject) == name;
        }

        /// <summary>Clicks an object as NGUI's camera does: its OnClick, if its collider takes clicks.</summary>
        public static string Click(string path)
        {
            GameObject go = Find(path);
            if (go == null) return "no object " + path;
            Collider c = go.GetComponent<Collider>();
            if (c != null && !c.enabled) return path + " does not take clicks";
            Engine.Do(() => go.SendMessage("OnClick", null, SendMessageOptions.DontRequireReceiver));
            return null;
        }

        /// <summary>Drags a slider to a value and lets go.</summary>
        public static string Slide(string path, float value)
        {
            GameObject go = Find(path);
            UIProgressBar bar = go == null ? null : go.GetComponent<UIProgressBar>();
            if (bar == null) return "no slider " + path;
            Engine.Do(() =>
            {
                bar.value = value;
                if (bar.onDragFinished != null) bar.onDragFinished();
            });
            return null;
        }

        /// <summary>Drags the scroll view that holds an object as a finger does: presses, moves it up by dy pixels (down if negative), lets go.</summary>
        public static string Drag(string path, float dy)
        {
            GameObject go = Find(path);
            UIScrollView view = go == null ? null : NGUITools.FindInParents<UIScrollView>(go);
            if (view == null) return "no scroll view at " + path;
            Engine.Do(() =>
            {
                view.Press(true);
                view.Drag(new Vector2(0, dy));
                view.Press(false);
            });
            return null;
        }

        /// <summary>Types a text into an input field and submits it.</summary>
        public static string Type(string path, string text)
        {
            GameObject go = Find(path);
            UIInput input = go == null ? null : go.GetComponent<UIInput>();
            if (input == null) return "no input " + path;
            Engine.Do(() =>
            {
                input.value = text;
                input.Submit();
            });
            return null;
        }
    }
}
