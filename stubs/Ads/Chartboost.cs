// Stand-in for the Chartboost SDK (ChartboostSDK). Not an ad network: a session starts, no
// rewarded video is ever cached (caching raises nothing), and a show fails to load through the
// SDK's own callback.
using System;
using UnityEngine;

namespace ChartboostSDK
{
    public enum CBImpressionError { Internal = 0, NoAdFound = 6 }

    public class CBLocation
    {
        readonly string name;
        CBLocation(string name) { this.name = name; }
        public static readonly CBLocation Default = new CBLocation("Default");
        public override string ToString() { return name; }
    }

    public static class Chartboost
    {
        static bool created;
        public static event Action<CBLocation> didDisplayRewardedVideo = delegate { };
        public static event Action<CBLocation> didCacheRewardedVideo = delegate { };
        public static event Action<CBLocation, CBImpressionError> didFailToLoadRewardedVideo = delegate { };
        public static event Action<CBLocation> didDismissRewardedVideo = delegate { };
        public static event Action<CBLocation> didCloseRewardedVideo = delegate { };
        public static event Action<CBLocation, int> didCompleteRewardedVideo = delegate { };

        public static void CreateWithAppId(string appId, string appSignature) { created = true; }
        public static bool isInitialized() { return created; }
        public static void cacheRewardedVideo(CBLocation location) { }
        public static bool hasRewardedVideo(CBLocation location) { return false; }
        public static void showRewardedVideo(CBLocation location)
        {
            Engine.Output.WriteLine("[ads] chartboost " + location + " not ready");
            Engine.Post(() => didFailToLoadRewardedVideo(location, CBImpressionError.NoAdFound));
        }
    }
}
