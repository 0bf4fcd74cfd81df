/*
 * Static Android helpers reached through the JNI bridge. One checks whether a package has a launch
 * intent and caches the answer per package; the other writes image bytes to app storage and starts
 * an ACTION_SEND intent carrying that file.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;

using Object = UnityEngine.Object;

public class AndroidUtil : MonoBehaviour
{
    /// <summary>
    /// Entries never expire, so a package keeps its first answer, even after it is installed or
    /// removed, until Clean empties the cache.
    /// </summary>
    static Dictionary<string, bool> dicAppInstalled = new Dictionary<string, bool>();

    /// <summary>
    /// メモリ上に保持している情報をクリアする
    /// 呼出し後は、再度、情報を初期化する必要があります
    /// </summary>
    public static void Clean()
    {
        dicAppInstalled.Clear();
    }

    /// <summary>
    /// アプリがインストールされていることを確認
    /// </summary>
    public static bool IsAppInstalled(string bundleID)
    {
        // A cached answer returns without any Java call.
        if (dicAppInstalled.ContainsKey(bundleID))
        {
            return dicAppInstalled[bundleID];
        }

        AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
        AndroidJavaObject packMgr = currentActivity.Call<AndroidJavaObject>("getPackageManager");

        AndroidJavaObject intent = null;
        try
        {
            // getLaunchIntentForPackage returns null for packages that are absent or have no
            // launcher activity, so those count as not installed; a thrown exception is logged and
            // also counts as not installed.
            intent = packMgr.Call<AndroidJavaObject>("getLaunchIntentForPackage", bundleID);
        }
        catch (System.Exception e)
        {
            Debug.Log("exception" + e.Message);
        }
        dicAppInstalled[bundleID] = intent == null ? false : true;

        return dicAppInstalled[bundleID];
    }

    /// <summary>
    /// イメージ共有シェアを呼び出す
    /// </summary>
    public static bool ShareImage(string subject, string title, string message, byte[] byteImage)
    {
        // Null or empty data returns false before any file is written.
        if (byteImage == null ||
            byteImage.Length <= 0)
        {
            return false;
        }

        string dir_path = Application.persistentDataPath + "/";
        // Every share reuses this one file name, so each call replaces the previous capture.
        string path = dir_path + "share_capture.jpg";

        // 作成予定のファイルが既にあれば一端破棄する
        if (File.Exists(path) == true)
        {
            File.Delete(path);
        }

        // 画像データをストレージ領域に作成
        FileStream fs = File.Create(path);
        fs.Write(byteImage, 0, byteImage.Length);
        fs.Close();

        AndroidJavaClass intentClass     = new AndroidJavaClass("android.content.Intent");
        AndroidJavaObject intentObject   = new AndroidJavaObject("android.content.Intent");
        intentObject.Call<AndroidJavaObject>("setAction", intentClass.GetStatic<string>("ACTION_SEND"));
        intentObject.Call<AndroidJavaObject>("setType", "image/*");
        intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_SUBJECT"), subject);
        intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_TITLE"), title);
        intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_TEXT"), message);

        AndroidJavaClass uriClass = new AndroidJavaClass("android.net.Uri");
        AndroidJavaObject fileObject = new AndroidJavaObject("java.io.File", path);
        AndroidJavaObject uriObject = uriClass.CallStatic<AndroidJavaObject>("fromFile", fileObject);
        // The file is checked again from Java; if Java cannot see it, no intent is started.
        bool result = fileObject.Call<bool>("exists");
        if (result == false) return false;

        intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_STREAM"), uriObject);

        AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject currentActivity = unity.GetStatic<AndroidJavaObject>("currentActivity");

        // Returning true means only that the intent was started, not that the user finished
        // sharing.
        currentActivity.Call("startActivity", intentObject);

        return true;
    }
}
