// Stand-in for Unity Ads (UnityEngine.Advertisements). Not an ad network: it initializes, never
// has an ad ready, and a show ends at once in the result callback with Failed.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback;
    }

    public static class Advertisement
    {
        public static bool isSupported { get { return true; } }
        public static bool isInitialized { get; private set; }
        public static void Initialize(string gameId, bool testMode) { isInitialized = true; }
        public static bool IsReady() { return false; }
        public static bool IsReady(string placementId) { return false; }
        public static void Show(string placementId, ShowOptions options)
        {
            Engine.Output.WriteLine("[ads] unity ads " + placementId + " not ready");
            if (options != null && options.resultCallback != null) options.resultCallback(ShowResult.Failed);
        }
    }
}
