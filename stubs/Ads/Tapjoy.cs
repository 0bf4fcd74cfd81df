// Stand-in for the Tapjoy SDK (TapjoyUnity: Tapjoy, TJPlacement). Not an ad network: it
// connects on a later frame, a placement never has content, and a show ends in the video-error
// callback.
using System;
using UnityEngine;

namespace TapjoyUnity
{
    public static class Tapjoy
    {
        public static event Action OnConnectSuccess = delegate { };
        public static bool IsConnected { get; private set; }
        public static void SetDebugEnabled(bool enabled) { }
        public static void Connect(string sdkKey)
        {
            Engine.Post(() => { IsConnected = true; OnConnectSuccess(); });
        }
    }

    public class TJPlacement
    {
        public static event Action<TJPlacement> OnRequestSuccess = delegate { };
        public static event Action<TJPlacement, string> OnRequestFailure = delegate { };
        public static event Action<TJPlacement> OnContentReady = delegate { };
        public static event Action<TJPlacement> OnContentShow = delegate { };
        public static event Action<TJPlacement> OnContentDismiss = delegate { };
        public static event Action<TJPlacement> OnVideoComplete = delegate { };
        public static event Action<TJPlacement, string> OnVideoError = delegate { };

        readonly string name;
        TJPlacement(string name) { this.name = name; }
        public static TJPlacement CreatePlacement(string placementName) { return new TJPlacement(placementName); }
        public bool IsContentReady() { return false; }
        /// <summary>
        /// RequestContent does nothing in this stub, so neither OnRequestSuccess nor
        /// OnRequestFailure fires, unlike Tapjoy, whose request ends in one of them.
        /// </summary>
        public void RequestContent() { }
        public void ShowContent()
        {
            Engine.Output.WriteLine("[ads] tapjoy " + name + " has no content");
            Engine.Post(() => OnVideoError(this, "no content"));
        }
    }
}
