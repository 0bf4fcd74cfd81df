// Stand-in for the web-view plugin (WebViewObject), a browser that is not rebuilt: LoadURL
// fetches the address over HTTP on a worker thread, reports progress and the loaded address to the
// callbacks and, where the answer is a file rather than a page, saves it to the download path and
// calls the download callback. It keeps the addresses it loaded for back and forward and the
// links of the current page. No page is drawn and no script runs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using UnityEngine;

/// <summary>
/// Callbacks reach the game only through Engine.Post after each fetch. History grows only when
/// LoadURL brings a page rather than a download, while back, forward and reload fetch a stored
/// address again without recording it.
/// </summary>
public class WebViewObject : MonoBehaviour
{
    public delegate void Callback(string msg);
    public delegate void DownloadCallback(string url, string path, string title);
    public delegate void ProgressCallback(int progress);

    static readonly HttpClient client = new HttpClient();
    Callback onJS, onError, onLoaded, onStarted;
    DownloadCallback onDownload;
    ProgressCallback onProgress;
    readonly List<string> history = new List<string>();
    int current = -1;
    string downloadPath;

    public bool visibility { get; private set; }
    public string url { get { return current >= 0 ? history[current] : ""; } }
    public List<string> links { get; private set; } = new List<string>();

    /// <summary>
    /// Only the callbacks are kept. In this stub transparent, ua and enableWKWebView are ignored,
    /// unlike the plugin, which uses ua as the user agent.
    /// </summary>
    public void Init(Callback cb = null, bool transparent = false, string ua = "", Callback err = null, Callback ld = null,
        Callback started = null, DownloadCallback dl = null, ProgressCallback progress = null, bool enableWKWebView = false)
    {
        onJS = cb; onError = err; onLoaded = ld; onStarted = started; onDownload = dl; onProgress = progress;
    }

    public void SetMargins(int left, int top, int right, int bottom) { }
    public void SetVisibility(bool v) { visibility = v; }
    public void EvaluateJS(string js) { }

    public void LoadURL(string address, string downloadPath)
    {
        this.downloadPath = downloadPath;
        Navigate(address, true);
    }
    public bool CanGoBack() { return current > 0; }
    public bool CanGoForward() { return current >= 0 && current < history.Count - 1; }
    public void GoBack() { if (CanGoBack()) { current--; Navigate(history[current], false); } }
    public void GoForward() { if (CanGoForward()) { current++; Navigate(history[current], false); } }
    public void Reload() { if (current >= 0) Navigate(history[current], false); }

    void Navigate(string address, bool record)
    {
        Engine.Output.WriteLine("[web] load " + address);
        onStarted?.Invoke(address);
        onProgress?.Invoke(10);
        Task.Run(async () =>
        {
            try
            {
                using (HttpResponseMessage res = await client.GetAsync(address))
                {
                    byte[] body = await res.Content.ReadAsByteArrayAsync();
                    string type = res.Content.Headers.ContentType?.MediaType ?? "";
                    string final = res.RequestMessage.RequestUri.AbsoluteUri;
                    string name = res.Content.Headers.ContentDisposition?.FileName?.Trim('"') ?? Path.GetFileName(new Uri(final).AbsolutePath);
                    Engine.Post(() => Arrived(final, res.IsSuccessStatusCode, (int)res.StatusCode, type, name, body, record));
                }
            }
            catch (Exception e)
            {
                Engine.Post(() => { onProgress?.Invoke(100); onError?.Invoke(address + ": " + e.Message); });
            }
        });
    }

    void Arrived(string address, bool ok, int status, string type, string fileName, byte[] body, bool record)
    {
        if (this == null) return;
        onProgress?.Invoke(100);
        if (!ok) { onError?.Invoke(address + ": " + status); return; }
        if (type.StartsWith("text/html") || type.StartsWith("text/plain") && body.Length == 0)
        {
            if (record)
            {
                if (current < history.Count - 1) history.RemoveRange(current + 1, history.Count - current - 1);
                history.Add(address);
                current = history.Count - 1;
            }
            string html = System.Text.Encoding.UTF8.GetString(body);
            links = Regex.Matches(html, "href\\s*=\\s*[\"']([^\"']+)[\"']", RegexOptions.IgnoreCase)
                .Cast<Match>().Select(m => new Uri(new Uri(address), m.Groups[1].Value).AbsoluteUri).ToList();
            Engine.Output.WriteLine("[web] page " + address + (links.Count > 0 ? " links: " + string.Join(" ", links) : ""));
            onLoaded?.Invoke(address);
            return;
        }
        File.WriteAllBytes(downloadPath, body);
        Engine.Output.WriteLine("[web] download " + address + " -> " + fileName + " (" + body.Length + " bytes)");
        onDownload?.Invoke(address, downloadPath, fileName);
    }
}
