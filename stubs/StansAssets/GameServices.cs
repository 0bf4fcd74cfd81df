// Stand-in for Stan's Assets' common pieces and game services (SA.Common.Pattern.Singleton,
// UM_GameServiceManager, UM_Player, GK_Player, GooglePlayerTemplate, UM_Result), permissions
// (PermissionsManager, AN_*), sharing (AndroidSocialGate, UM_ShareUtility) and analytics
// (SA.Analytics.Google). Sign-in is not rebuilt: Connect signs in one local player on a later
// frame; leaderboards, shares and hits write a line; permissions are granted when asked.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SA.Common.Pattern
{
    public abstract class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        static T instance;
        public static T Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = FindObjectOfType<T>();
                    if (instance == null)
                    {
                        GameObject go = new GameObject(typeof(T).Name);
                        DontDestroyOnLoad(go);
                        instance = go.AddComponent<T>();
                    }
                }
                return instance;
            }
        }
        public static bool HasInstance { get { return instance != null; } }
    }
}

namespace SA.Common.Models
{
    /// <summary>Stan's model types are not used by the game; the namespace is only imported.</summary>
    internal static class Namespace { }
}

namespace SA.Analytics.Google
{
    public class GA_Client
    {
        public string AppVersion;
        public string AppName;
        string trackingId;
        public void GenerateHeaders(string trackingID) { trackingId = trackingID; }
        public void SendScreenHit(string screenName) { Engine.Output.WriteLine("[analytics] ScreenHit " + screenName + " " + AppName + " " + AppVersion); }
    }

    public static class GA_Manager
    {
        public static GA_Client Client { get; } = new GA_Client();
    }

    public class GA_Profile
    {
        public string TrackingID = "UA-00000000-0";
    }

    public class GA_Settings
    {
        public static GA_Settings Instance { get; } = new GA_Settings();
        readonly GA_Profile profile = new GA_Profile();
        public GA_Profile GetCurentProfile() { return profile; }
    }
}

public class UM_Result
{
    public bool IsSucceeded { get; private set; }
    public UM_Result(bool success) { IsSucceeded = success; }
}

public class UM_LeaderboardResult : UM_Result
{
    public string LeaderboardId { get; private set; }
    public UM_LeaderboardResult(string id, bool success) : base(success) { LeaderboardId = id; }
}

public class GK_Player
{
    public string Id = "";
    public string Alias = "";
}

public class GooglePlayerTemplate
{
    public string playerId;
    public string name;
}

public class UM_Player
{
    public GK_Player GameCenterPlayer { get; } = new GK_Player();
    public GooglePlayerTemplate GooglePlayPlayer { get; internal set; }
}

public class UM_GameServiceManager : SA.Common.Pattern.Singleton<UM_GameServiceManager>
{
    public static event Action OnPlayerConnected = delegate { };
    public static event Action OnPlayerDisconnected = delegate { };
    public static event Action<UM_LeaderboardResult> ActionScoreSubmitted = delegate { };
    public static event Action<UM_Result> ActionAchievementsInfoLoaded = delegate { };
    public static event Action<UM_Result> ActionLeaderboardsInfoLoaded = delegate { };
    static UM_GameServiceManager()
    {
        Engine.Resetting += () =>
        {
            OnPlayerConnected = OnPlayerDisconnected = delegate { };
            ActionScoreSubmitted = delegate { };
            ActionAchievementsInfoLoaded = ActionLeaderboardsInfoLoaded = delegate { };
        };
    }

    public bool IsConnected { get; private set; }
    public UM_Player Player { get; private set; }

    /// <summary>Signs in the one local player on a later frame.</summary>
    public void Connect()
    {
        if (IsConnected) return;
        Engine.Post(() =>
        {
            if (IsConnected) return;
            IsConnected = true;
            // Sign-in here never fails and always gives this same fixed player, whose
            // GameCenterPlayer keeps an empty Id and Alias, and OnPlayerDisconnected is never
            // raised, whereas on a device sign-in can fail or be cancelled.
            Player = new UM_Player { GooglePlayPlayer = new GooglePlayerTemplate { playerId = "0000000000000001", name = "Player" } };
            Engine.Output.WriteLine("[games] signed in " + Player.GooglePlayPlayer.name);
            OnPlayerConnected();
        });
    }

    public void SubmitScore(string leaderboardId, long score)
    {
        Engine.Output.WriteLine("[games] SubmitScore " + leaderboardId + " " + score);
        // No score is sent anywhere: the result succeeds only if a player is signed in when this
        // posted callback runs, so Connect followed by SubmitScore in the same frame reports
        // success, because the sign-in posted first runs first.
        Engine.Post(() => ActionScoreSubmitted(new UM_LeaderboardResult(leaderboardId, IsConnected)));
    }

    public void LoadLeaderboardsInfo() { Engine.Post(() => ActionLeaderboardsInfoLoaded(new UM_Result(IsConnected))); }

    public void ShowLeaderBoardsUI() { Engine.Output.WriteLine("[games] ShowLeaderBoardsUI"); }
}

public enum AN_Permission { READ_EXTERNAL_STORAGE, WRITE_EXTERNAL_STORAGE, INTERNET }
public enum AN_PermissionState { PERMISSION_GRANTED = 0, PERMISSION_DENIED = -1 }

public class AN_GrantPermissionsResult
{
    public Dictionary<AN_Permission, AN_PermissionState> RequestedPermissionsState { get; } = new Dictionary<AN_Permission, AN_PermissionState>();
}

public class PermissionsManager : SA.Common.Pattern.Singleton<PermissionsManager>
{
    static readonly HashSet<AN_Permission> granted = new HashSet<AN_Permission>();
    public static event Action<AN_GrantPermissionsResult> ActionPermissionsRequestCompleted = delegate { };
    static PermissionsManager() { Engine.Resetting += () => { granted.Clear(); ActionPermissionsRequestCompleted = delegate { }; }; }

    public static bool IsPermissionGranted(AN_Permission permission) { return granted.Contains(permission); }

    /// <summary>The user grants what is asked; the answer comes on a later frame.</summary>
    public void RequestPermissions(params AN_Permission[] permissions)
    {
        Engine.Post(() =>
        {
            AN_GrantPermissionsResult result = new AN_GrantPermissionsResult();
            foreach (AN_Permission p in permissions)
            {
                granted.Add(p);
                result.RequestedPermissionsState[p] = AN_PermissionState.PERMISSION_GRANTED;
            }
            ActionPermissionsRequestCompleted(result);
        });
    }
}

public static class AndroidSocialGate
{
    public static event Action<bool, string> OnShareIntentCallback = delegate { };

    public static void StartShareIntent(string caption, string message, Texture2D texture, string packageNamePattern = "")
    {
        Engine.Output.WriteLine("[share] " + caption + " | " + message + " | image " + (texture == null ? "none" : texture.width + "x" + texture.height));
        // packageNamePattern is ignored, and the callback reports success with an empty string on
        // the next frame, whatever a user would choose on a device.
        Engine.Post(() => OnShareIntentCallback(true, ""));
    }
}

public static class UM_ShareUtility
{
    public static void ShareMedia(string caption, string message, Texture2D texture)
    {
        // No share sheet is shown here, and no callback or event follows.
        Engine.Output.WriteLine("[share] " + caption + " | " + message + " | image " + (texture == null ? "none" : texture.width + "x" + texture.height));
    }
}
