/*
 * Fetches an app's store details page by package name, scrapes the icon image URL out of the HTML,
 * downloads the image and returns it as a Texture2D. Both requests run off the main thread through
 * Loom.RunAsync and report back through Loom.QueueOnMainThread, so onFinished and onError are
 * called on the main thread. All request state is kept in instance fields. One instance therefore
 * serves one request at a time, and a second Request overwrites the fields of the first.
 */
using UnityEngine;
using System.Text;
using System.Net;
using System.Net.Security;
using System.IO;
using System;

public class AppIconLoader
{
    public delegate void OnFinished(string packageName, Texture2D texture2D);
    public OnFinished onFinished = null;

    public delegate void OnError(string packageName, WebException webException);
    public OnError onError = null;

    private string packageName;
    private int    imgSize = 128;

    /// <summary>
    /// Written by worker threads and read on the main thread in the queued callbacks; Request
    /// resets them to null, so after a failure they stay null.
    /// </summary>
    private string responseString;
    private byte[] responseData;
    private WebException webException;
    private string title;

    /// <summary>
    /// Installs Validator as the process-wide ServicePointManager callback, so it applies to every
    /// HTTPS request in the app, not only to this loader's.
    /// </summary>
    public AppIconLoader()
    {
        ServicePointManager.ServerCertificateValidationCallback = Validator;
    }

    /// <summary>
    /// Accepts a certificate only when the platform reported no SSL policy errors.
    /// </summary>
    public static bool Validator(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, SslPolicyErrors sslPolicyErrors)
    {
        return sslPolicyErrors == SslPolicyErrors.None;
    }

    /// <summary>
    /// When NetworkReachability.IsNetworkAvailable returns false, no request is made and onError
    /// receives a null exception, so handlers must accept null.
    /// </summary>
    public void Request(string packageName, int imgSize, OnFinished onFinished, OnError onError)
    {
        this.packageName = packageName;
        this.imgSize = imgSize;

        this.onFinished = onFinished;
        this.onError = onError;

        if (NetworkReachability.IsNetworkAvailable() == false)
        {
            if (this.onError != null) this.onError(packageName, null);
            return;
        }

            var url = string.Format("https://play.google.com/store/apps/details?id={0}", packageName);

            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(url);

            httpWebRequest.Method = "GET";
            httpWebRequest.Accept = "*/*";
            httpWebRequest.UserAgent = "veldaza/1.0";
            // Timeout is in milliseconds, so each request waits at most 10 seconds.
            httpWebRequest.Timeout = 10000;
            httpWebRequest.KeepAlive = true;

            webException = null;
            responseString = null;
            responseData = null;
            Loom.Instance.RunAsync(() =>
            {
                try
                {
                    HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();

                    Stream responseStream = httpWebResponse.GetResponseStream();

                    StreamReader sr = new StreamReader(responseStream, Encoding.GetEncoding("UTF-8"));

                    responseString = sr.ReadToEnd();

                    sr.Close();
                    httpWebResponse.Close();
                }
                catch (WebException wex)
                {
                    webException = wex;
                }
                finally
                {
                    Debug.Log("loadJsonDataFromServer : finally");

                    // Queued from finally, so the main thread is called back whether the read
                    // succeeded or threw.
                    Loom.Instance.QueueOnMainThread(() =>
                    {
                        Debug.Log("loadJsonDataFromServer : into Loom.QueueOnMainThread");
                        // Passes the same responseString field; OnLoadedAppIconForPage judges
                        // failure by the field and webException.
                        OnLoadedAppIconForPage(this.packageName, responseString);
                    });
                }

            });
            return;
    }
    /// <summary>
    /// Plain string scan: find the element whose data-docid equals the package, then the next
    /// &lt;img after it, then that tag's src value up to the closing quote. If any step finds
    /// nothing, it returns null.
    /// </summary>
    private string GetAppIconURL(string responseString, int iconSize)
    {
        string sIconURL = null;

        string file_find_string;

        // 아이콘 URL 파싱
        file_find_string = "data-docid=\"" + packageName + "\"";

        int nFileFindPos = responseString.IndexOf(file_find_string);
        if (0 > nFileFindPos)
        {
            return null;
        }

        nFileFindPos += file_find_string.Length;
        file_find_string = "<img";
        nFileFindPos = responseString.IndexOf(file_find_string, nFileFindPos);
        if (0 > nFileFindPos)
        {
            return null;
        }

        nFileFindPos += file_find_string.Length;
        file_find_string = "src=\"";
        nFileFindPos = responseString.IndexOf(file_find_string, nFileFindPos);
        if (0 > nFileFindPos)
        {
            return null;
        }

        int nFileFindPosEnd = responseString.IndexOf("\"", nFileFindPos + file_find_string.Length);
        // If no closing quote follows the value start, everything to the end of the page is taken.
        if (nFileFindPosEnd >= (nFileFindPos + file_find_string.Length))
        {
            sIconURL = responseString.Substring(nFileFindPos + file_find_string.Length, nFileFindPosEnd - (nFileFindPos + file_find_string.Length));
        }
        else
        {
            sIconURL = responseString.Substring(nFileFindPos + file_find_string.Length);
        }

        // A protocol-relative value starting with // gets https: prepended so that
        // WebRequest.Create can use it.
        if (sIconURL.StartsWith("//"))
        {
            sIconURL = "https:" + sIconURL;
        }

        //원래 사이즈를 찾아서 아이콘 크기 조절
        if (sIconURL.IndexOf("=w300") > 0)
        {
            // Example: with iconSize 128, the =w300 marker becomes =w128; URLs without =w300 are
            // left as they are.
            string sReqImgSize = string.Format("=w{0}", iconSize);
            sIconURL = sIconURL.Replace("=w300", sReqImgSize);
        }

        return sIconURL;
    }

    /// <summary>
    /// Returns the text between this exact title div opening tag and the next &lt;/div&gt;, or null
    /// if either one is missing.
    /// </summary>
    private string GetAppTitle(string responseString)
    {
        // 앱타이틀
        string file_find_string_s = "<div class=\"id-app-title\" tabindex=\"0\">";
        string file_find_string_e = "</div>";

        int nFileFindStringSPos = responseString.IndexOf(file_find_string_s);
        if (0 > nFileFindStringSPos)
        {
            return null;
        }

        nFileFindStringSPos = nFileFindStringSPos + file_find_string_s.Length;

        int nFileFindStringEPos = responseString.IndexOf(file_find_string_e, nFileFindStringSPos);
        if (0 > nFileFindStringEPos)
        {
            return null;
        }

        string sAppTitle =
            responseString.Substring(nFileFindStringSPos, nFileFindStringEPos - nFileFindStringSPos);
        
        return sAppTitle;
    }

    /// <summary>
    /// Runs on the main thread after the page fetch. A failed fetch and a page with no icon URL
    /// both go to onError; in the second case the exception is null, because webException was null
    /// when the first check passed.
    /// </summary>
    void OnLoadedAppIconForPage(string packageName, string responseString)
    {
        if (this.responseString == null || webException != null)
        {
            if (onError != null) onError(packageName, webException);
            return;
        }
        string sAppIconURL = GetAppIconURL(responseString, this.imgSize);
        if (sAppIconURL == null)
        {
            if (onError != null) onError(packageName, webException);
            return;
        }

        HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(sAppIconURL);

        httpWebRequest.Method = "GET";
        httpWebRequest.Accept = "*/*";
        httpWebRequest.UserAgent = "veldaza/1.0";
        httpWebRequest.Timeout = 10000;
        httpWebRequest.KeepAlive = true;

        // webException is known to be null here, and responseData is still null from Request, so a
        // failed download leaves responseData null.
        Loom.Instance.RunAsync(() =>
        {
            try
            {
                HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();

                Stream ReceiveStream = httpWebResponse.GetResponseStream();

                byte[] buffer = new byte[4096];
                MemoryStream ms = new MemoryStream();

                int read = 0;

                // Copies 4096-byte chunks until Read returns 0 at the end of the stream.
                do
                {
                    read = ReceiveStream.Read(buffer, 0, buffer.Length);
                    ms.Write(buffer, 0, read);
                } while (read != 0);

                responseData = ms.ToArray();

                httpWebResponse.Close();
            }
            catch (WebException wex)
            {
                webException = wex;
            }
            finally
            {
                Debug.Log("loadJsonDataFromServer : finally");

                // The callback is queued only when Loom._instance exists; otherwise neither
                // onFinished nor onError is called.
                if (null != Loom._instance)
                {
                    Loom.Instance.QueueOnMainThread(() =>
                    {
                        if (responseData == null || webException != null)
                        {
                            if (onError != null) onError(packageName, webException);
                            return;
                        }

                        if (onFinished != null)
                        {
                            // LoadImage replaces the 64x64 size with the size of the decoded
                            // image; if onFinished is null, a successful download notifies nobody.
                            Texture2D t = new Texture2D(64, 64, TextureFormat.ARGB32, false);
                            t.LoadImage(responseData);
                            t.Apply();

                            onFinished(packageName, t);
                        }
                    });
                }
            }

        });
    }
}
