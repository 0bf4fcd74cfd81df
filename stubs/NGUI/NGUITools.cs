// Stand-in for NGUI's EventDelegate, NGUITools and Localization (CSV tables with the header
// KEY,English,...; Get returns the key when absent). Not NGUI.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;

/// <summary>
/// EventDelegate runs either a stored callback or, through reflection, a named method with zero or
/// one parameter found on the target's type or its bases. Its static Execute runs a list while
/// allowing entries to be removed or replaced during a call. Localization keeps one value array per
/// key, in the column order of the first header loaded, and Get falls back to the first column and
/// then to the key.
/// </summary>
[Serializable]
public class EventDelegate
{
    public delegate void Callback();

    [SerializeField] MonoBehaviour mTarget;
    [SerializeField] string mMethodName;
    [SerializeField] UnityEngine.Object mParameter;
    [NonSerialized] Callback mCachedCallback;
    public bool oneShot;

    public EventDelegate() { }
    public EventDelegate(Callback call) { mCachedCallback = call; }
    public EventDelegate(MonoBehaviour target, string methodName) { mTarget = target; mMethodName = methodName; }
    /// <summary>A delegate whose method takes one argument gets the control that raised it.</summary>
    public EventDelegate(MonoBehaviour target, string methodName, UnityEngine.Object parameter) : this(target, methodName) { mParameter = parameter; }

    public MonoBehaviour target { get { return mTarget; } }
    public string methodName { get { return mMethodName; } }
    public bool isValid { get { return mCachedCallback != null || (mTarget != null && !string.IsNullOrEmpty(mMethodName)); } }

    public bool Execute()
    {
        if (mCachedCallback != null) { mCachedCallback(); return true; }
        if (mTarget == null || string.IsNullOrEmpty(mMethodName)) return false;
        MethodInfo m = null;
        for (Type t = mTarget.GetType(); t != null && m == null; t = t.BaseType)
            m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                .FirstOrDefault(x => x.Name == mMethodName && x.GetParameters().Length <= 1);
        if (m == null) { Debug.LogError("EventDelegate: no method " + mTarget.GetType().Name + "." + mMethodName); return false; }
        try { m.Invoke(mTarget, m.GetParameters().Length == 0 ? null : new object[] { mParameter }); }
        catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
        return true;
    }

    public static void Execute(List<EventDelegate> list)
    {
        if (list == null) return;
        for (int i = 0; i < list.Count;)
        {
            EventDelegate del = list[i];
            if (del == null) { list.RemoveAt(i); continue; }
            del.Execute();
            if (i >= list.Count) break;
            if (list[i] != del) continue;
            if (del.oneShot) { list.RemoveAt(i); continue; }
            ++i;
        }
    }
    public static bool IsValid(List<EventDelegate> list) { return list != null && list.Any(d => d != null && d.isValid); }
    public static EventDelegate Set(List<EventDelegate> list, Callback callback) { EventDelegate d = new EventDelegate(callback); Set(list, d); return d; }
    public static void Set(List<EventDelegate> list, EventDelegate del) { list.Clear(); list.Add(del); }
    public static EventDelegate Add(List<EventDelegate> list, Callback callback, bool oneShot = false)
    {
        EventDelegate d = new EventDelegate(callback) { oneShot = oneShot };
        list.Add(d);
        return d;
    }
    public static void Add(List<EventDelegate> list, EventDelegate ev, bool oneShot = false) { ev.oneShot = oneShot; list.Add(ev); }
    public static bool Remove(List<EventDelegate> list, Callback callback) { return list.RemoveAll(d => d.mCachedCallback == callback) > 0; }
}

public static class NGUITools
{
    /// <summary>Instantiates a view under a parent, at the parent's origin and layer.</summary>
    public static GameObject AddChild(GameObject parent, GameObject prefab)
    {
        GameObject go = (GameObject)UnityEngine.Object.Instantiate(prefab, parent == null ? null : parent.transform);
        if (parent != null)
        {
            Transform t = go.transform;
            t.localPosition = Vector3.zero;
            t.localRotation = Quaternion.identity;
            t.localScale = Vector3.one;
            go.layer = parent.layer;
        }
        return go;
    }
    public static GameObject AddChild(GameObject parent)
    {
        GameObject go = new GameObject();
        if (parent != null) { go.transform.SetParent(parent.transform, false); go.layer = parent.layer; }
        return go;
    }

    /// <summary>Sends a message to every active object.</summary>
    public static void Broadcast(string funcName) { Broadcast(funcName, null); }
    public static void Broadcast(string funcName, object param)
    {
        foreach (GameObject go in Engine.AllObjects())
            if (go.activeInHierarchy) go.SendMessage(funcName, param, SendMessageOptions.DontRequireReceiver);
    }

    public static T FindInParents<T>(GameObject go) where T : Component
    {
        if (go == null) return null;
        for (Transform t = go.transform; t != null; t = t.parent)
        {
            T c = t.gameObject.GetComponent<T>();
            if (c != null) return c;
        }
        return null;
    }
    public static T FindInParents<T>(Transform trans) where T : Component { return trans == null ? null : FindInParents<T>(trans.gameObject); }

    public static void SetActive(GameObject go, bool state) { if (go != null) go.SetActive(state); }
    public static bool GetActive(GameObject go) { return go != null && go.activeInHierarchy; }
}

public static class Localization
{
    static readonly Dictionary<string, string[]> dictionary = new Dictionary<string, string[]>();
    static string[] languages = new string[0];
    static string language_ = "English";
    static int index;

    public static string[] knownLanguages { get { return languages; } }

    /// <summary>Choosing a language re-localizes every UILocalize on screen (the OnLocalize message).</summary>
    public static string language
    {
        get { return language_; }
        set
        {
            // Unlike NGUI, which only acts when the language changes and stores it in PlayerPrefs
            // under "Language", this stub broadcasts OnLocalize even for the same value and saves
            // nothing.
            language_ = value;
            index = Math.Max(0, Array.IndexOf(languages, value));
            NGUITools.Broadcast("OnLocalize");
        }
    }

    public static bool Exists(string key) { return key != null && dictionary.ContainsKey(key); }

    public static string Get(string key)
    {
        if (key == null) return null;
        if (dictionary.TryGetValue(key, out string[] vals))
        {
            if (index < vals.Length && !string.IsNullOrEmpty(vals[index])) return vals[index];
            if (vals.Length > 0 && !string.IsNullOrEmpty(vals[0])) return vals[0];
        }
        return key;
    }

    /// <summary>Reads a CSV table whose first row is KEY followed by the language names.</summary>
    public static bool LoadCSV(byte[] bytes, bool merge = false)
    {
        List<List<string>> rows = ReadCSV(Encoding.UTF8.GetString(bytes).TrimStart('\uFEFF'));
        if (rows.Count == 0 || rows[0].Count < 2) return false;
        string[] header = rows[0].Skip(1).ToArray();
        if (!merge) dictionary.Clear();
        if (!merge || languages.Length == 0) languages = header;
        foreach (List<string> row in rows.Skip(1))
        {
            if (row.Count == 0 || string.IsNullOrEmpty(row[0])) continue;
            string[] vals = new string[languages.Length];
            for (int i = 0; i < header.Length && i + 1 < row.Count; i++)
            {
                int at = Array.IndexOf(languages, header[i]);
                if (at >= 0) vals[at] = row[i + 1].Replace("\\n", "\n");
            }
            dictionary[row[0]] = vals;
        }
        index = Math.Max(0, Array.IndexOf(languages, language_));
        return true;
    }

    static List<List<string>> ReadCSV(string text)
    {
        List<List<string>> rows = new List<List<string>>();
        List<string> row = new List<string>();
        StringBuilder cell = new StringBuilder();
        bool quoted = false;
        for (int i = 0; i < text.Length; i++)
        {
            char c = text[i];
            if (quoted)
            {
                if (c == '"' && i + 1 < text.Length && text[i + 1] == '"') { cell.Append('"'); i++; }
                else if (c == '"') quoted = false;
                else cell.Append(c);
            }
            else if (c == '"') quoted = true;
            else if (c == ',') { row.Add(cell.ToString()); cell.Clear(); }
            else if (c == '\n' || c == '\r')
            {
                if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n') i++;
                row.Add(cell.ToString()); cell.Clear();
                rows.Add(row); row = new List<string>();
            }
            else cell.Append(c);
        }
        if (cell.Length > 0 || row.Count > 0) { row.Add(cell.ToString()); rows.Add(row); }
        return rows;
    }
}
