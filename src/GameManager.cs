/*
 * Owns the player's save data and the app-wide services built around it. Init creates a default
 * UserData and wraps it in a reactive property. It then loads the encrypted save file, first
 * swapping in an import file if one exists, and sets up localization, banner and interstitial ads,
 * a delayed game-service sign-in, purchases, the Escape-key quit prompt and achievements.
 * SaveUserData writes the same UserData back through LitJson and the encryptor, together with
 * lobby scroll positions and achievement state, on pause and quit; it does nothing before Init.
 * Several banner flags are read together by CreateBannerAds, ShowBannerAds and the banner load
 * callback. Release unhooks the ad and game-service events that were subscribed, and the helpers
 * at the end spend currency and track unlocked music in the same data.
 */
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using UniRx;
using DG.Tweening;
using CodeStage.AntiCheat.ObscuredTypes;
using LitJson;

/// <summary>
/// Game manager.
/// </summary>
public class GameManager : Singleton<GameManager>
{
    // 코인, 보석, 여러 보유정보
    private bool init = false;

    //----------------------------------------------------------------------------
    // 데이터 파일 관리를 위한 변수들
    UserData userData = null;
    /// <summary>
    /// Built once in Init around the default UserData. SetLoadUserData rebinds this same wrapper to
    /// the loaded object through SetUserData instead of replacing the field, so code holding this
    /// wrapper keeps a valid reference after a load.
    /// </summary>
    UserDataReactiveProperty userDataRP = null;
    /// <summary>
    /// Set in Init from Util.GetDocumentsPath. The file names are appended with no separator, so
    /// the returned path has to end in one already.
    /// </summary>
    private static string directoryPath = null;
    private string filePathUserData = null;
    /// <summary>
    /// When this file exists at load time, it replaces the regular save file before anything is
    /// read.
    /// </summary>
    private string filePathImportUserData = null;
    //----------------------------------------------------------------------------

    public UserData UserData { get { return userData; } }
    public UserDataReactiveProperty UserDataRP { get { return userDataRP; } }

    /// <summary>
    /// This and the next two properties pass straight through to userData, which stays null until
    /// Init runs, so reading them earlier throws.
    /// </summary>
    public bool EnableMusic {
        get { return userData.enableMusic; }
        set { userData.enableMusic = value; }
    }

    public bool EnableSound {
        get { return userData.enableSound; }
        set { userData.enableSound = value; }
    }

    public string LanguageCode {
        get { return userData.languageCode; }
        set { userData.languageCode = value; }
    }

    public List<SearchSiteData> ListSearchSiteData { get { return userData.listSearchSiteData; } }

    // 게임 모드
    public delegate void OnCallback(bool success);
    GameMode gameMode = GameMode.Unknown;
    /// <summary>
    /// The setter sends an analytics screen hit only when the mode actually changes; assigning the
    /// current mode again sends nothing.
    /// </summary>
    public GameMode Mode {
        get { return gameMode; }
        set { 
            if(gameMode != value)
            {
                gameMode = value;
                SendScreenHit();
            }
        }
    }
    /// <summary>
    /// 보상배율
    /// </summary>
    float scaleReward = 1.0f;
    public float ScaleReward {
        get { return scaleReward; }
        // Clamped from below at 1: setting 0.5 stores 1.0, while setting 2.5 stores 2.5.
        set { scaleReward = Mathf.Max(1, value); }
    }

    //----------------------------------------
    // 배너광고 변수들
    UIPanel panelBanner = null;

    /// <summary>
    /// Becomes true on the first successful CreateBannerAds, which also hooks the interstitial
    /// events; Release checks it to know what to unhook.
    /// </summary>
    bool bannerInit = false;
    /// <summary>
    /// -1 until a banner is created; the hide paths test 0 &lt;= bannerId before touching the ad
    /// manager.
    /// </summary>
    int bannerId = -1;
    bool bannerCreate = false;
    /// <summary>
    /// Set only by OnBannerLoadedAction. ShowBannerAds calls ShowBanner directly only once this is
    /// true; before that, showing waits for the load callback.
    /// </summary>
    bool bannerLoaded = false;
    /// <summary>
    /// Records whether the banner is wanted, so a banner that finishes loading later appears only
    /// if nobody hid it in the meantime.
    /// </summary>
    bool bannerShow = false;

    //----------------------------------------
    // 인터스티셜 광고 변수들
    public delegate void OnInterstitialAdsOpen();
    public delegate void OnInterstitialAdsClosed();

    /// <summary>
    /// Stored by ShowInterstitialAds; HandleOnInterstitialClosed calls it once and then clears it.
    /// </summary>
    OnInterstitialAdsClosed onInterstitialAdsClosed = null;
    /// <summary>
    /// Raised by HandleOnInterstitialLoaded and lowered by the fail and closed handlers;
    /// ShowInterstitialAds refuses to show while it is false.
    /// </summary>
    bool loadedInterstitialAds = false;

    // 앵커업데이트를 위한 구독변수
    IDisposable disposableUpdateAnchors = null;
    //----------------------------------------------------------------------------

    //----------------------------------------------------------------------------
    bool initGameCenter = false;
    /// <summary>
    /// Once set by OnActionLeaderboardsInfoLoaded it is never cleared here, so ConnectGameCenter
    /// calls the leaderboard callback at once instead of requesting another load.
    /// </summary>
    bool isLoadedLeaderboardsInfo = false;
    public delegate void OnConnectGameCenter(bool connect);
    /// <summary>
    /// Pending callback for a connect started by ConnectGameCenter; the connected and disconnected
    /// handlers each call it once and clear it.
    /// </summary>
    OnConnectGameCenter onConnectGameCenter = null;

    public delegate void OnLoadedLeaderboardsInfo();
    /// <summary>
    /// Pending callback that runs 0.5 seconds after leaderboard info arrives, and is then cleared.
    /// </summary>
    OnLoadedLeaderboardsInfo onLoadedLeaderboardsInfo = null;
    /// <summary>
    /// True once OnPlayerConnected has stored a non-empty ID; nothing in this class clears the ID
    /// again.
    /// </summary>
    public bool IsConnectGameCenter { get { return ( gameCenterID != null && 0 < gameCenterID.Length ) ? true : false; } }
    public string GameCenterID { get { return gameCenterID; } }
    public string GameCenterNickName { get { return gameCenterNickName; } }

    //----------------------------------------------------------------------------

    IndicatorPopup indicatorPopupGameCenter = null;

    //----------------------------------------------------------------------------

    IndicatorPopup indicatorPopupRewardVideo = null;

    //----------------------------------------------------------------------------

    IDisposable disposableEsc = null;
    /// <summary>
    /// Repeating analytics timer, created by the first SendScreenHit that passes the network check
    /// and disposed in Release.
    /// </summary>
    IDisposable disposableAnalytics = null;
    DateTime lastHitScreenTime = default(DateTime);

    // 마지막으로 인터스티셜을 보여준 시간
    DateTime dateInterstitialAdsInterval = DateTime.Now;

    //----------------------------------------------------------------------------

    //----------------------------
    // GameCenter에서 제공된 값으로 사용된다.
    string gameCenterID = null;
    string gameCenterNickName = null;

    //----------------------------------------------------------------------------

    #region MonoBehaviour

    void Awake()
    {
        // Turns off Unity's logger for the whole app, so the Debug.Log calls in the ad handlers
        // below print nothing.
        Debug.logger.logEnabled = false;
    }

    // Use this for initialization
    void Start ()
    {
    }

    /// <summary>
    /// Destroy
    /// </summary>
    public override void OnDestroy ()
    {
        // Only releases subscriptions and handlers; saving happens in OnApplicationQuit and
        // OnApplicationPause.
        Release();
    }

    #endregion

    /// <summary>
    /// The order matters here. The paths must be set before LoadUserData, and userData must exist
    /// before the reactive wrapper is built around it. Loading must finish before InitLocalize and
    /// InitAds, because they read the loaded languageCode and removeAds.
    /// </summary>
    public void Init()
    {
        // Setting this lets SaveUserData run; before it is set, any save attempt returns at once
        // because the file paths are still null.
        init = true;

        directoryPath = Util.GetDocumentsPath();
        filePathUserData = directoryPath + "userData.dat";
        filePathImportUserData = directoryPath + "import_userData.dat";

        userData = new UserData();
        // These defaults remain in use when no save file exists or when loading throws before
        // SetLoadUserData can replace the object.
        userData.Reset();

        userDataRP = new UserDataReactiveProperty(userData);

        LoadUserData();

        InitLocalize();
        InitAds();

        // Invoke finds the method by name and calls it 0.1 seconds later, so the service
        // connection starts after this frame. The string must match the method name exactly.
        Invoke("InitGameCenter", 0.1f);
        Singleton<IapManager>.Instance.Init();
        InitReactiveProperty();
        InitUpdateObserverEsc();
        Singleton<AchieveManager>.Instance.Init();
    }

    /// <summary>
    /// Every disposable is nulled and every flag is cleared after use, so a second call does
    /// nothing. This matters because the Escape-quit path calls Release and OnDestroy calls it
    /// again.
    /// </summary>
    public void Release()
    {
        if(null != disposableUpdateAnchors)
        {
            disposableUpdateAnchors.Dispose();
            disposableUpdateAnchors = null;
        }

        if(null != disposableEsc)
        {
            disposableEsc.Dispose();
            disposableEsc = null;
        }

        if(null != disposableAnalytics)
        {
            disposableAnalytics.Dispose();
            disposableAnalytics = null;
        }

        // Unhooks the interstitial handlers and removes the banner only if CreateBannerAds ever
        // ran its first-time block.
        if(bannerInit)
        {
            bannerInit = false;

            UM_AdManager.OnInterstitialLoaded -= HandleOnInterstitialLoaded;
            UM_AdManager.OnInterstitialLoadFail -= HandleOnInterstitialLoadFail;
            UM_AdManager.OnInterstitialClosed -= HandleOnInterstitialClosed;

            UM_AdManager.HideBanner(bannerId);
            UM_AdManager.DestroyBanner(bannerId);
        }

        if (initGameCenter)
        {
            initGameCenter = false;

            UM_GameServiceManager.OnPlayerConnected -= OnPlayerConnected;
            UM_GameServiceManager.OnPlayerDisconnected -= OnPlayerDisconnected;
            UM_GameServiceManager.ActionScoreSubmitted -= OnActionScoreSubmitted;
            UM_GameServiceManager.ActionAchievementsInfoLoaded -= OnActionAchievementsInfoLoaded;
            UM_GameServiceManager.ActionLeaderboardsInfoLoaded -= OnActionLeaderboardsInfoLoaded;
        }
    }

    /// <summary>
    /// Keeps the banner tied to the subscription flag, and AddTo(this) ends the subscription when
    /// this GameObject is destroyed. ShowBannerAds still refuses to show for ad-free or subscribed
    /// users, whatever value arrives here.
    /// </summary>
    void InitReactiveProperty()
    {
        // 구독자 본인이 스스로 구독해지를 할 수도 있지만
        // 때론 구독자가 모든 구독을 해지하도록 명시해주어야할 수도 있다.
        Singleton<GameManager>.Instance.UserDataRP.rpSubscription
            .Subscribe(v =>
            {
                // The conditional equals !v: a value of true hides the banner, and a value of
                // false asks ShowBannerAds to show it.
                ShowBannerAds(((false == v) ? true : false));
            })
            .AddTo(this);
    }

    void InitUpdateObserverEsc()
    {
        // Samples every frame and passes on only the frames in which Escape was pressed down.
        IObservable<long> updateStream =
                            from _ in Observable.EveryUpdate()
                            where Input.GetKeyDown(KeyCode.Escape)
                            select _;

        disposableEsc = updateStream
            .Subscribe(_ =>
            {
                // 현재 인게임 중이면...
                if(GameMode.InGame == Singleton<GameManager>.Instance.Mode) return;

                // The quit prompt appears only when no popup is open, back-key closing is enabled,
                // and the mode is not InGame; otherwise Escape is left to the open popup or the
                // game.
                int count = BasePopup.listBasePopup.Count;
                if(TunesPianoBasePopup.enableBackKeyClose && 0 >= count)
                {
                    PopupManager.ButtonData[] buttonDatas = { 
                        new PopupManager.ButtonData(Localization.Get("No"), delegate(AlertPopup alertBox) {
                        }),
                        new PopupManager.ButtonData(Localization.Get("Yes"), delegate(AlertPopup alertBox) {
                            // Release runs before Quit so ad and game-service handlers are
                            // removed; OnApplicationQuit still saves afterwards.
                            Release();
                            Application.Quit();
                        }, "btn_notice-bg03")
                    };
                    
                    Singleton<PopupManager>.Instance.ShowAlertPopup(null, Localization.Get("alert_msg_quit"), buttonDatas);
                }
            });
    }

    void OnApplicationQuit()
    {
        SaveUserData();
    }    

    /// <summary>
    /// Going to the background saves the data; coming back asks IapManager to retrieve product
    /// state again.
    /// </summary>
    void OnApplicationPause(bool pauseStatus)
    {
        if(pauseStatus)
        {
            SaveUserData();
        }else{
            // 최종 확인
            Singleton<IapManager>.Instance.RetrieveProduct();
        }
    }

    /// <summary>
    /// Loads the Common table and then the Localization table, skipping either one if the resource
    /// is missing. It then picks the language through SetupLanguage.
    /// </summary>
    void InitLocalize()
    {
        // Parse all the CSV files
        var dictlang = Resources.Load<TextAsset>("Common");

        if (dictlang != null) Localization.LoadCSV(dictlang.bytes, true);

        dictlang = Resources.Load<TextAsset>("Localization");

        if (dictlang != null) Localization.LoadCSV(dictlang.bytes, true);

        // 초기설정
        SetupLanguage();
    }

    /// <summary>
    /// Maps languageCode to a language name. "auto" takes the platform locale name; en, ko, ja and
    /// zh map directly; any other code keeps the English default. Any result outside the four
    /// supported names falls back to English, so an "auto" device locale such as French ends up as
    /// English. Afterwards it broadcasts OnAtlasLocalize to scene objects and unloads assets that
    /// are no longer referenced.
    /// </summary>
    public void SetupLanguage()
    {
        string locale = "English";

        // 폰의 로캘키를 이용해서 먼저 지원여부를 파악
        if (userData.languageCode == "auto")
        {
            locale = Singleton<PlatformManager>.Instance.localeName;
        }
        else if (userData.languageCode == "en")
        {
            locale = "English";
        }
        else if (userData.languageCode == "ko")
        {
            locale = "Korean";
        }
        else if (userData.languageCode == "ja")
        {
            locale = "Japanese";
        }
        else if (userData.languageCode == "zh")
        {
            locale = "Chinese";
        }

        // 지원되지 않은 로캘이면 영어꾸
        if (locale != "English" && locale != "Korean" && locale != "Japanese" && locale != "Chinese")
        {
            locale = "English";
        }

        // 로캘시키
        Localization.language = locale;

        // get OnAtlasLocalize Msg;
        NGUITools.Broadcast("OnAtlasLocalize");
        Resources.UnloadUnusedAssets();
    }

    

    /// <summary>
    /// Parses saved JSON into a new UserData and installs it. The importers registered first must
    /// mirror the exporters in GetSaveUserData. For example, an ObscuredLong written as the string
    /// "12345" is read back through the string-to-ObscuredLong importer with long.Parse, while the
    /// int importers cover values that were written as plain numbers.
    /// </summary>
    public void SetLoadUserData(string json)
    {
        JsonMapper.RegisterImporter<int, long>(delegate(int input) { return (long)input; });
        JsonMapper.RegisterImporter<double, float>(delegate(double input) { return (float)input; });
        JsonMapper.RegisterImporter<string, decimal>(delegate(string input) { return decimal.Parse(input); });
        JsonMapper.RegisterImporter<double, ObscuredFloat>(delegate(double input) { return (float)input; });
        JsonMapper.RegisterImporter<int, ObscuredLong>(delegate(int input) { return (long)input; });
        JsonMapper.RegisterImporter<int, ObscuredULong>(delegate(int input) { return (ulong)input; });
        JsonMapper.RegisterImporter<int, ObscuredDecimal>(delegate(int input) { return (decimal)input; });
        JsonMapper.RegisterImporter<string, ObscuredLong>(delegate(string input) { return long.Parse(input); });
        JsonMapper.RegisterImporter<string, ObscuredULong>(delegate(string input) { return ulong.Parse(input); });
        JsonMapper.RegisterImporter<string, ObscuredDecimal>(delegate(string input) { return decimal.Parse(input); });
        
        // 로드
        userData = JsonMapper.ToObject<UserData>(json);

        // The level is recomputed from the loaded data before VerifyData checks the object, and
        // before the reactive wrapper and AchieveManager receive it.
        userData.UpdateLevel();

        // 데이터 검증
        userData.VerifyData();

        // 뼈다귀에 데이터 연결
        userDataRP.SetUserData(userData);

        // 업적데이터 설정
        Singleton<AchieveManager>.Instance.SetAchieveData(userData.achieveData);

        // Removes all custom importers from LitJson, which keeps them globally; this is why each
        // call registers them again.
        JsonMapper.UnregisterImporters();
    }

    // 유저정보를 로딩한다
    public void LoadUserData()
    {
        // import 파일 유무파악 먼저한다
        if(File.Exists(filePathImportUserData))
        {
            // The regular save file is deleted first, so the move below does not fail because the
            // destination already exists.
            if(File.Exists(filePathUserData))
            {
                File.Delete(filePathUserData);
            }
            File.Move(filePathImportUserData, filePathUserData);
            File.Delete(filePathImportUserData);
        }

        // Without a save file the defaults are reset in place and nothing is parsed.
        if(!File.Exists(filePathUserData))
        {
            userData.Reset();
        }else{
            try
            {
                // Reads the whole file into a buffer sized to its length, decrypts it with the
                // same key that SaveUserData uses, decodes the result as UTF-8 and hands the JSON
                // to SetLoadUserData.
                FileStream fileStream = File.Open(filePathUserData, FileMode.Open);
                
                byte[] bufDecrypt = new byte[fileStream.Length];
                fileStream.Read(bufDecrypt, 0, (int)fileStream.Length);
                fileStream.Close();
                // 암호화 xkrvm고 jhdgurks 안드로이드, ios 가 독립적으로 공유됨
                bufDecrypt = Encryptor.Decrypt(bufDecrypt, "ENCRYPTION_KEY_PLACEHOLDER______");

                string json = System.Text.Encoding.UTF8.GetString(bufDecrypt);
                
                SetLoadUserData(json);
            }
            // an unreadable file is kept beside the new one, which the next save writes
            catch (System.Exception) { File.Copy(filePathUserData, filePathUserData + ".bak", true); }
        }
    }

    /// <summary>
    /// Returns null when no LobbyController exists, so SaveUserData writes nothing outside the
    /// lobby. Otherwise it records the focus scroll position of each of the six album table views
    /// under its key in dicSaveTableView, refreshes the achievement data and serializes userData.
    /// </summary>
    public string GetSaveUserData()
    {
        float scrollPos = 0.0f; 

        if(null == LobbyController.Instance) return null;

        // 스크롤위치 저장
        if(LobbyController.Instance.albumWidget.tableViewBasic.GetFocusInfo(out scrollPos))
        {
            userData.dicSaveTableView["basic"].scrollPos = scrollPos; 
        }
        // 스크롤위치 저장
        if(LobbyController.Instance.albumWidget.tableViewMania.GetFocusInfo(out scrollPos))
        {
            userData.dicSaveTableView["mania"].scrollPos = scrollPos; 
        }
        // 스크롤위치 저장
        if(LobbyController.Instance.albumWidget.tableViewCustom.GetFocusInfo(out scrollPos))
        {
            userData.dicSaveTableView["custom"].scrollPos = scrollPos; 
        }
        // 스크롤위치 저장
        if(LobbyController.Instance.albumWidget.tableViewRecent.GetFocusInfo(out scrollPos))
        {
            userData.dicSaveTableView["recent"].scrollPos = scrollPos; 
        }
        // 스크롤위치 저장
        if(LobbyController.Instance.albumWidget.tableViewFavorite.GetFocusInfo(out scrollPos))
        {
            userData.dicSaveTableView["favorite"].scrollPos = scrollPos; 
        }
        // 스크롤위치 저장
        if(LobbyController.Instance.albumWidget.tableViewSearch.GetFocusInfo(out scrollPos))
        {
            userData.dicSaveTableView["search"].scrollPos = scrollPos; 
        }
        
        // Floats and ints are widened to double and long. Decimal, ObscuredLong, ObscuredULong and
        // ObscuredDecimal are written as strings, so a ulong above long.MaxValue keeps its exact
        // digits. SetLoadUserData has matching string importers for reading them back.
        JsonMapper.RegisterExporter<float>(delegate(float obj, JsonWriter writer) { writer.Write((double)obj); });
        JsonMapper.RegisterExporter<int>(delegate(int obj, JsonWriter writer) { writer.Write((long)obj); });
        JsonMapper.RegisterExporter<decimal>(delegate(decimal obj, JsonWriter writer) { writer.Write( obj.ToString() ); });
        JsonMapper.RegisterExporter<ObscuredFloat>(delegate(ObscuredFloat obj, JsonWriter writer) { writer.Write((double)(float)obj); });
        JsonMapper.RegisterExporter<ObscuredInt>(delegate(ObscuredInt obj, JsonWriter writer) { writer.Write((int)obj); });
        JsonMapper.RegisterExporter<ObscuredUInt>(delegate(ObscuredUInt obj, JsonWriter writer) { writer.Write((long)(uint)obj); });
        JsonMapper.RegisterExporter<ObscuredLong>(delegate(ObscuredLong obj, JsonWriter writer) { writer.Write( obj.ToString() ); });
        JsonMapper.RegisterExporter<ObscuredULong>(delegate(ObscuredULong obj, JsonWriter writer) { writer.Write( obj.ToString() ); });
        JsonMapper.RegisterExporter<ObscuredString>(delegate(ObscuredString obj, JsonWriter writer) { writer.Write((string)obj); });
        JsonMapper.RegisterExporter<ObscuredBool>(delegate(ObscuredBool obj, JsonWriter writer) { writer.Write((bool)obj); });
        JsonMapper.RegisterExporter<ObscuredDouble>(delegate(ObscuredDouble obj, JsonWriter writer) { writer.Write((double)obj); });
        JsonMapper.RegisterExporter<ObscuredDecimal>(delegate(ObscuredDecimal obj, JsonWriter writer) { writer.Write( obj.ToString() ); });

        // 업적정보를 최신화한다.
        userData.achieveData = Singleton<AchieveManager>.Instance.GetAchieveData();

        string json = JsonMapper.ToJson(userData);

        // Clears the global exporters so later ToJson calls elsewhere use LitJson's default
        // behaviour.
        JsonMapper.UnregisterExporters();

        return json;
    }

    public void SaveUserData(string pathName, string json)
    {
    }

    // 유저정보를 저장해준다.
    public void SaveUserData()
    {
        // Before Init the paths are null, so saving is skipped.
        if (!init) return;

        string json = GetSaveUserData();

        // A null result means no lobby is loaded; the existing file is left untouched.
        if(null == json) return;

        // Encodes as UTF-8 and encrypts with the same key LoadUserData decrypts with. File.Create
        // truncates, so the file always holds exactly one save.
        byte[] buf = Encoding.UTF8.GetBytes(json);
        byte[] bufEncrypt = Encryptor.Encrypt(buf, "ENCRYPTION_KEY_PLACEHOLDER______");
        FileStream fileStream = File.Create(filePathUserData);
        fileStream.Write(bufEncrypt, 0, bufEncrypt.Length);
        fileStream.Close();
    }

    public void ResumeBGM()
    {
    }

    public void PauseBGM()
    {
    }

	/// <summary>
	/// Sends a screen hit only when the network is available. The label groups levels into bands of
	/// five: level 3 gives (2/5)*5+1 = 1, so TP_LV01; level 12 gives (11/5)*5+1 = 11, so TP_LV11;
	/// level 0 gives (-1/5)*5+1 = 1 because integer division truncates toward zero. Subscribers get
	/// TP_MONTHLY instead.
	/// </summary>
	public void SendScreenHit()
	{
		// 네트워크 연결 확인
        if(!NetworkReachability.IsNetworkAvailable()) return;

        int lvGA = (userData.level - 1) / 5 * 5 + 1;
        string labelGA = ( userData.subscription ) ? "TP_MONTHLY" : "TP_LV" + lvGA.ToString("00");

        // The client's version, name and headers are rebuilt only when the stored app version
        // differs from the running build.
        if(SA.Analytics.Google.GA_Manager.Client.AppVersion != Application.version)
        {
            SA.Analytics.Google.GA_Manager.Client.AppVersion = Application.version;
            SA.Analytics.Google.GA_Manager.Client.AppName = "TunesPiano";
            SA.Analytics.Google.GA_Manager.Client.GenerateHeaders(SA.Analytics.Google.GA_Settings.Instance.GetCurentProfile().TrackingID);
        }
        SA.Analytics.Google.GA_Manager.Client.SendScreenHit(labelGA);

        // 기존 구독객체가 없을 때만 생성한다
        if(null == disposableAnalytics)
        {
            // 약 5분마다 자동으로 실행된다.
            disposableAnalytics = Observable.Interval(System.TimeSpan.FromSeconds(60 * 4 + 50)).Subscribe(_ =>
            {
                SendScreenHit();
            });
        }
	}

    /// <summary>
    /// Needs a GameObject named PanelBanner in the scene, because the result of Find is used
    /// without a null check. Ad-free users still get ShowBannerAds(false, true), so the panel
    /// anchor is reset to zero.
    /// </summary>
    void InitAds()
    {
        UM_AdManager.Init();

        panelBanner = GameObject.Find("PanelBanner").GetComponent<UIPanel>();

        if(!userData.removeAds)
        {
            ShowBannerAds(true, true);
        }else{
            ShowBannerAds(false, true);
        }

        // 광고보기 시도 알림이 올때
        Singleton<AdsRxManager>.Instance.rpStartRewardVideo
            .Subscribe(v =>
            {
                // Null values are ignored, so only real start events pause the music and put up
                // the loading indicator.
                if(null == v) return;

                // 보상형 비디오를 시작한다. BGM을 정지시킨다.
                Singleton<GameManager>.Instance.PauseBGM();

                // indicatorPopup이 이미 있이면 없애버린다
                if(null != indicatorPopupRewardVideo)
                {
                    // Any indicator left from an earlier video is closed first, so only one stays
                    // on screen.
                    indicatorPopupRewardVideo.Close();
                    indicatorPopupRewardVideo = null;
                }
                // 로딩표시
                indicatorPopupRewardVideo = Singleton<PopupManager>.Instance.ShowIndicatorPopup(null);
            })
            .AddTo(this);

        // 보상형 광고보기를 성공했을 때
        Singleton<AdsRxManager>.Instance.rpSuccessedRewardVideo
            .Subscribe(v =>
            {
                // Success and failure both restore Time.timeScale to 1 and close the indicator
                // half a second later; only the event source differs.
                if(null == v) return;

                // 보상형 비디오를 마친다. BGM을 재개한다.
                Singleton<GameManager>.Instance.ResumeBGM();

                // 무시간 정지한 것을 해백한다.
                Time.timeScale = 1;

                // 로딩 인디케이터를 없애도
                Observable.Timer(System.TimeSpan.FromSeconds(0.5f)).Subscribe(_ =>
                {
                    // The indicator is nulled after closing, so a later start or finish event does
                    // not close it a second time.
                    if(null != indicatorPopupRewardVideo)
                    {
                        indicatorPopupRewardVideo.Close();
                        indicatorPopupRewardVideo = null;
                    }
                })
                .AddTo(this);   // gameObject의 파괴에 맞추어 파기
            })
            .AddTo(this);

        // 보상형 광고보기를 실패했을 때
        Singleton<AdsRxManager>.Instance.rpFailedRewardVideo
            .Subscribe(v =>
            {
                if(null == v) return;

                // 보상형 비디오를 마친다. BGM을 재개한다.
                Singleton<GameManager>.Instance.ResumeBGM();

                // 무시간 정지한 것을 해백한다.
                Time.timeScale = 1;

                // 로딩 인디케이터를 없애도
                Observable.Timer(System.TimeSpan.FromSeconds(0.5f)).Subscribe(_ =>
                {
                    if(null != indicatorPopupRewardVideo)
                    {
                        indicatorPopupRewardVideo.Close();
                        indicatorPopupRewardVideo = null;
                    }
                })
                .AddTo(this);   // gameObject의 파괴에 맞추어 파기
            })
            .AddTo(this);

        // 인터스티셜 광고의 인터벌 시간제어
        dateInterstitialAdsInterval = DateTime.Now;
        dateInterstitialAdsInterval = dateInterstitialAdsInterval.AddSeconds(-GameConfig.ADS_INTERVAL_INTERSTITIAL);
    }

    //----------------------------------------------------------------------------

    public bool ShowInterstitialAds(ResultData resultData, OnInterstitialAdsOpen onInterstitialAdsOpen, OnInterstitialAdsClosed onInterstitialAdsClosed)
    {
        // Returns true only when an interstitial is loaded, the user is neither ad-free nor
        // subscribed, the level is above 5, and a random roll passes. Data is saved before the ad
        // opens. The open callback runs synchronously before the ad is shown, and the close
        // callback is kept for HandleOnInterstitialClosed.
        if(loadedInterstitialAds)
        {
            // 광고제거 구독자는 바로 리턴한다
            if(Singleton<GameManager>.Instance.userData.removeAds || Singleton<GameManager>.Instance.userData.subscription)
            {
                return false;
            }

            // Lv 5 이하이면 광고 보여주지 않는다
            if(5 >= (int)this.UserData.level)
            {
                return false;
            }

            // 생성된 난수를 비교하여 30%확률로 보여주던지 말던지 선택
            if(GameConfig.ADS_PERCENTAGE_INTERSTITIAL <= UnityEngine.Random.Range(0, 100))
            {
                return false;
            }

            SaveUserData();

            // 콜백
            if(null != onInterstitialAdsOpen)
            {
                onInterstitialAdsOpen();
            }

            UM_AdManager.ShowInterstitialAd();
            this.onInterstitialAdsClosed = onInterstitialAdsClosed;

            return true;
        }
        else
        {
            return false;
        }
    }

    //----------------------------------------------------------------------------

    public void CreateBannerAds()
    {
        // 광고제거 구독자는 바로 리턴한다
        if(Singleton<GameManager>.Instance.userData.removeAds || Singleton<GameManager>.Instance.userData.subscription)
        {
            return;
        }

        // The first call creates the banner, hooks interstitial events and starts the first
        // interstitial load. ShowOnLoad is false, so OnBannerLoadedAction decides visibility from
        // bannerShow.
        if(!bannerInit)
        {
            bannerId = UM_AdManager.CreateAdBanner(TextAnchor.LowerCenter, GADBannerSize.BANNER);
            bannerInit = true;
            bannerCreate = true;
            bannerLoaded = false;

            // 배너 로드 콜백 등록
            GoogleMobileAdBanner mob_banner = GoogleMobileAd.GetBanner(this.bannerId);
            if (mob_banner != null) {
                mob_banner.OnLoadedAction += OnBannerLoadedAction;
                mob_banner.ShowOnLoad = false;
            }

            // subscribe from interstitial ad events
            UM_AdManager.OnInterstitialLoaded += HandleOnInterstitialLoaded;
            UM_AdManager.OnInterstitialLoadFail += HandleOnInterstitialLoadFail;
            UM_AdManager.OnInterstitialClosed += HandleOnInterstitialClosed;

            //Load Interstitial Ads
            UM_AdManager.LoadInterstitialAd();
        }

        // Creates a banner when the first-time block has already run but bannerCreate is false.
        if(!bannerCreate)
        {
            bannerId = UM_AdManager.CreateAdBanner(TextAnchor.LowerCenter, GADBannerSize.BANNER);
            bannerCreate = true;
            bannerLoaded = false;

            // 배너 로드 콜백 등록
            GoogleMobileAdBanner mob_banner = GoogleMobileAd.GetBanner(this.bannerId);
            if (mob_banner != null) {
                mob_banner.OnLoadedAction += OnBannerLoadedAction;
                mob_banner.ShowOnLoad = false;
            }
        }
    }

    /// <summary>
    /// Unhooks itself, so it runs once per banner, then shows the banner only if it is still
    /// wanted.
    /// </summary>
    void OnBannerLoadedAction(GoogleMobileAdBanner banner)
    {
        banner.OnLoadedAction -= OnBannerLoadedAction;
        bannerLoaded = true;

        if(bannerShow)
        {
            banner.Show();
        }
    }

    //----------------------------------------------------------------------------

    public void ReloadInterstitialAd()
    {
        // Called by Invoke ten seconds after a failed load; it skips the request if a load
        // succeeded in the meantime.
        if(!loadedInterstitialAds)
        {
            //Load Interstitial Ads
            UM_AdManager.LoadInterstitialAd();
        }
    }

    /// <summary>
    /// To show, it creates the banner if needed, marks it as wanted, shows it now if already
    /// loaded, and sets the panel's top anchor to the banner height from GetBannerDesignSize(320,
    /// 50). To hide, it clears the wish and sets the anchor to 0. A show request for an ad-free
    /// user changes nothing and refreshes anchors only if the caller asked.
    /// </summary>
    public void ShowBannerAds(bool show, bool needUpdateAnchors=false)
    {
        Vector3 bannerAdFinalSize = Singleton<AdsRxManager>.Instance.GetBannerDesignSize(320, 50);

        if(show)
        {
            if(!userData.removeAds && !userData.subscription)
            {
                CreateBannerAds();
                bannerShow = true;

                if(bannerLoaded)
                {
                    UM_AdManager.ShowBanner(bannerId);
                }

                panelBanner.topAnchor.absolute = (int)bannerAdFinalSize.y;
                needUpdateAnchors = true;
            }
        }else{
            bannerShow = false;

            // Hides only a banner that exists, has a valid id and has loaded; an unloaded banner
            // stays hidden because ShowOnLoad is off.
            if(bannerCreate && 0 <= bannerId && bannerLoaded)
            {
                UM_AdManager.HideBanner(bannerId);
            }

            panelBanner.topAnchor.absolute = 0;
            needUpdateAnchors = true;
        }

        if(needUpdateAnchors)
        {
            //------ 강제로 배너크기만큼 이벤판넬 위치조정
            if(null != disposableUpdateAnchors)
            {
                disposableUpdateAnchors.Dispose();
                disposableUpdateAnchors = null;
            }

            int updateCount = 0;
            disposableUpdateAnchors = Observable.EveryUpdate().Subscribe(_ =>
            {
                // Each frame, it updates every active UIRect that does not already update its
                // anchors every frame, so layouts follow the new banner offset.
                UIRect[] allWidgets = GameObject.FindObjectsOfType<UIRect>();
                foreach(UIRect uiWidget in allWidgets)
                {
                    if(UIRect.AnchorUpdate.OnUpdate == uiWidget.updateAnchors) continue;
                    if(!uiWidget.gameObject.activeSelf) continue;

                    uiWidget.UpdateAnchors();
                }

                updateCount++;

                // The check runs after the increment, so the refresher works on six frames (counts
                // 1 to 6) and disposes itself on the sixth.
                if(5 < updateCount)
                {
                    disposableUpdateAnchors.Dispose();
                    disposableUpdateAnchors = null;
                }
            });
        }
    }

    /// <summary>
    /// Used during play. Showing needs an existing banner, and both paths also toggle the panel's
    /// GameObject and anchor, with no anchor refresh loop. Hiding acts only while the panel is
    /// active, so repeated hide calls do nothing.
    /// </summary>
    public void ShowBannerAdsInPlaying(bool show)
    {
        if(show)
        {
            if(!this.userData.removeAds && !this.userData.subscription)
            {
                if( bannerCreate )
                {
                    UM_AdManager.ShowBanner(bannerId);

                    panelBanner.gameObject.SetActive(true);
                    Vector3 bannerAdFinalSize = Singleton<AdsRxManager>.Instance.GetBannerDesignSize(320, 50);
                    panelBanner.topAnchor.absolute = (int)bannerAdFinalSize.y;
                }
            }
        }else{
            if( 0 <= bannerId && panelBanner.gameObject.activeSelf )
            {
                UM_AdManager.HideBanner(bannerId);
                panelBanner.gameObject.SetActive(false);
                panelBanner.topAnchor.absolute = 0;
            }
        }
    }    

    //--------------------------------------------

    // --------------------------------------------
    // UM_AdManager에 대한 핸들러 작성
    // This is called on and interstitial ad closed.
    void HandleOnInterstitialClosed()
    {
        Debug.Log("Interstitial Ad was closed");
        // The close callback runs at most once per shown ad; then the next interstitial starts
        // loading at once.
        if(null != onInterstitialAdsClosed)
        {
            onInterstitialAdsClosed();
            onInterstitialAdsClosed = null;
        }

        loadedInterstitialAds = false;
        UM_AdManager.LoadInterstitialAd();
    }

    // This is called when and interstitial ad wasn't able to load.
    void HandleOnInterstitialLoadFail()
    {
        Debug.Log("Interstitial is failed to load");

        loadedInterstitialAds = false;
        // Retries by method name after 10 seconds; ReloadInterstitialAd skips the request if a
        // load has succeeded by then.
        Invoke("ReloadInterstitialAd", 10);
    }

    // Called when and interstitial ad finished loading.
    void HandleOnInterstitialLoaded()
    {
        Debug.Log("Interstitial ad content ready");
        loadedInterstitialAds = true;
    }
    // --------------------------------------------

    /// <summary>
    /// Inits the game center.
    /// 게임센터의 초기화
    /// </summary>
    public void InitGameCenter()
    {
        // The service events are hooked only once. Auto-connect happens only for a user who
        // connected before, because OnPlayerConnected sets connectAndroidGameService.
        if (!initGameCenter)
        {
            initGameCenter = true;

            UM_GameServiceManager.OnPlayerConnected += OnPlayerConnected;
            UM_GameServiceManager.OnPlayerDisconnected += OnPlayerDisconnected;
            UM_GameServiceManager.ActionScoreSubmitted += OnActionScoreSubmitted;
            UM_GameServiceManager.ActionAchievementsInfoLoaded += OnActionAchievementsInfoLoaded;
            UM_GameServiceManager.ActionLeaderboardsInfoLoaded += OnActionLeaderboardsInfoLoaded;
        }

        if(!userData.connectAndroidGameService)
        {
            return;
        }

        if(!UM_GameServiceManager.Instance.IsConnected)
        {
            // UI는 권한요청이 가므로 Debug Build는 Connect를 사용할 수 없다
            UM_GameServiceManager.Instance.Connect();
        }
    }

    /// <summary>
    /// Pending callbacks are cleared first. When already connected, the connect callback runs at
    /// once, and the leaderboard callback also runs at once if info is already loaded; otherwise a
    /// load is requested. When not connected, both callbacks are stored, an indicator is shown and
    /// a connection starts; the indicator closes on disconnect or 0.5 seconds after leaderboard
    /// info arrives.
    /// </summary>
    public void ConnectGameCenter(OnConnectGameCenter onConnectGameCenter, OnLoadedLeaderboardsInfo onLoadedLeaderboardsInfo = null)
    {
        this.onConnectGameCenter = null;
        this.onLoadedLeaderboardsInfo = null;

        if(UM_GameServiceManager.Instance.IsConnected)
        {
            if(null != onConnectGameCenter)
            {
                onConnectGameCenter(true);
            }

            if(isLoadedLeaderboardsInfo)
            {
                if(null != onLoadedLeaderboardsInfo)
                {
                    onLoadedLeaderboardsInfo();
                }
            }
            else
            {
                UM_GameServiceManager.Instance.LoadLeaderboardsInfo();
            }
        }
        else
        {
            this.onConnectGameCenter = onConnectGameCenter;
            this.onLoadedLeaderboardsInfo = onLoadedLeaderboardsInfo;

            indicatorPopupGameCenter = Singleton<PopupManager>.Instance.ShowIndicatorPopup(null);
            UM_GameServiceManager.Instance.Connect();
        }
    }

    /// <summary>
    /// Sumits the leader board scores.
    /// 강제접속이 false지만 언제든 false는 강제접속으로 진행된다는 것을 전제로 개념을 정의한다
    /// </summary>
    public void SumitLeaderBoardScores(bool connectForce, OnCallback onCallback=null)
    {
        // When connected, it submits all boards and reports true. When not connected and forced,
        // it connects and submits once leaderboard info has loaded, then reports true. When not
        // connected and not forced, it returns without calling onCallback.
        if(UM_GameServiceManager.Instance == null)
        {
            return;
        }

        if(!SA.Common.Pattern.Singleton<UM_GameServiceManager>.Instance.IsConnected)
        {
            if(connectForce)
            {
                ConnectGameCenter( 
                    delegate(bool connect)
                    {
                    }, 
                    delegate()
                    {
                        _SumitLeaderBoardScores();
                        if(null != onCallback)
                        {
                            onCallback(true);
                        }
                    });
            }else{
                return;
            }
        }
        else
        {
            _SumitLeaderBoardScores();

            if(null != onCallback)
            {
                onCallback(true);
            }
        }
    }

    /// <summary>
    /// Sumits the leader board scores.
    /// 리더보드를 기록한다 리더보드이름이 null이면 전체 리더보드에 대하여 기록한다
    /// </summary>
    private void _SumitLeaderBoardScores(string leaderboardName=null)
    {
        // Connect may not finish immediately, so connection is checked again below and the method
        // returns if it is still not connected.
        if (!UM_GameServiceManager.Instance.IsConnected)
        {
            // UI는 권한요청이 가므로 Debug Build는 Connect를 사용할 수 없다
            UM_GameServiceManager.Instance.Connect();
        }

        if(UM_GameServiceManager.Instance == null || !UM_GameServiceManager.Instance.IsConnected)
        {
            return;
        }

        // 네트워크 연결 확인
        if(!NetworkReachability.IsNetworkAvailable()) return;

        // LEADERBOARD_BESTSCORE
        if(null == leaderboardName || GameConfig.LEADERBOARD_BESTSCORE == leaderboardName)
        {
            if(0 < userData.bestScore)
            {
                UM_GameServiceManager.Instance.SubmitScore(GameConfig.LEADERBOARD_BESTSCORE, userData.bestScore);
            }
        }

        // LEADERBOARD_EXP
        if(null == leaderboardName || GameConfig.LEADERBOARD_EXP == leaderboardName)
        {
            if(0 < userData.exp)
            {
                // exp is converted through ulong to the long that SubmitScore takes.
                UM_GameServiceManager.Instance.SubmitScore(GameConfig.LEADERBOARD_EXP, (long)(ulong)userData.exp);
            }
        }

        // LEADERBOARD_STAR_COUNT
        if(null == leaderboardName || GameConfig.LEADERBOARD_STAR_COUNT == leaderboardName)
        {
            if(0 < userData.totalStarCount)
            {
                UM_GameServiceManager.Instance.SubmitScore(GameConfig.LEADERBOARD_STAR_COUNT, userData.totalStarCount);
            }
        }

        // LEADERBOARD_LEVEL
        if(null == leaderboardName || GameConfig.LEADERBOARD_LEVEL == leaderboardName)
        {
            if(0 < userData.level)
            {
                UM_GameServiceManager.Instance.SubmitScore(GameConfig.LEADERBOARD_LEVEL, userData.level);
            }
        }

        // LEADERBOARD_PLAY_COUNT
        if(null == leaderboardName || GameConfig.LEADERBOARD_PLAY_COUNT == leaderboardName)
        {
            if(0 < userData.playGameCount)
            {
                UM_GameServiceManager.Instance.SubmitScore(GameConfig.LEADERBOARD_PLAY_COUNT, userData.playGameCount);
            }
        }
    }

    // --------------------------------------------

    // --------------------------------------------
    // UM_GameServiceManager에 대한 핸들러 작성
    private void OnPlayerConnected()
    {
        // Remembered in the save data, so InitGameCenter connects automatically on later launches.
        userData.connectAndroidGameService = true;

        UM_GameServiceManager.Instance.LoadLeaderboardsInfo();

        UM_Player player = UM_GameServiceManager.Instance.Player;

        GK_Player gamePlayer = player.GameCenterPlayer;     // iOS용 겜센터 객체
        GooglePlayerTemplate gPlayer = player.GooglePlayPlayer;     // Android용 구글플레이 객체

        // gameCenterID = "0000000000000000" ~ "9999999999999999" 16비트 문자열 ( 단 제일 앞자리는 '0' ~ '9'가 아니라 'A'이다)
        gameCenterID = "A" + gPlayer.playerId;
        gameCenterNickName = gPlayer.name;

        // The connect callback fires once and is cleared, so a later reconnect does not call it
        // again.
        if(null != onConnectGameCenter)
        {
            onConnectGameCenter(true);
            onConnectGameCenter = null;
        }
    }

    /// <summary>
    /// Reports false to a pending connect request, closes the connecting indicator and drops the
    /// callback.
    /// </summary>
    private void OnPlayerDisconnected()
    {
        if(null != onConnectGameCenter)
        {
            onConnectGameCenter(false);
        }

        if(null != indicatorPopupGameCenter)
        {
            indicatorPopupGameCenter.Close();
            indicatorPopupGameCenter = null;
        }

        onConnectGameCenter = null;
    }

    private void OnActionScoreSubmitted(UM_LeaderboardResult res) 
    {
    }

    private void OnActionAchievementsInfoLoaded(UM_Result result)
    {
    }

    /// <summary>
    /// 겜센터 리더본드의 정보를 읽어들이면 온다.
    /// </summary>
    /// <param name="result">Result.</param>
    private void OnActionLeaderboardsInfoLoaded(UM_Result result)
    {
        // The 0.5 second delay comes before closing the indicator and calling the pending
        // leaderboard callback, which is then cleared; AddTo ties the timer to this GameObject.
        isLoadedLeaderboardsInfo = true;

        Observable.Timer(System.TimeSpan.FromSeconds(0.5f)).Subscribe(_ =>
        {
            if(null != indicatorPopupGameCenter)
            {
                indicatorPopupGameCenter.Close();
                indicatorPopupGameCenter = null;
            }

            if(null != onLoadedLeaderboardsInfo)
            {
                onLoadedLeaderboardsInfo();
                onLoadedLeaderboardsInfo = null;
            }
        })
        .AddTo(this);   // gameObject의 파괴에 맞추어 파기
    }
    // --------------------------------------------









    // --------------------------------------------
    // 재화 보유명령들
    public bool TryPayCoin(ulong coin)
	{
		// Only checks the balance and deducts nothing; PayCoin performs the deduction.
		if(UserDataRP.rpCoin.Value >= coin)
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// A cost of 0 reports false. An affordable cost is deducted from the reactive coin value and
	/// reports true. Otherwise an alert appears, and both answers report false, with Yes also
	/// opening the coin popup, so buying coins never completes this payment.
	/// </summary>
	public void PayCoin(ulong coin, OnCallback onCallback)
	{
        if(0 >= coin)
        {
            if(null != onCallback)
            {
                onCallback(false);
            }
            return;
        }

		if(UserDataRP.rpCoin.Value >= coin)
		{
            UserDataRP.rpCoin.Value -= coin;
            if(null != onCallback)
            {
                onCallback(true);
            }
		}else{
            PopupManager.ButtonData[] buttonDatas = { 
                new PopupManager.ButtonData(Localization.Get("No"), delegate(AlertPopup alertBox) {
                    if(null != onCallback)
                    {
                        onCallback(false);
                    }
                }),
                new PopupManager.ButtonData(Localization.Get("Yes"), delegate(AlertPopup alertBox) {
                    Singleton<PopupManager>.Instance.ShowCoinPopup(null);
                    if(null != onCallback)
                    {
                        onCallback(false);
                    }
                }, "btn_notice-bg03")
            };

            Singleton<PopupManager>.Instance.ShowAlertPopup(null, Localization.Get("alert_msg_not_enough_coin"), buttonDatas);
		}
	}

    public bool TryPayJewel(ulong jewel)
	{
		if(UserDataRP.rpJewel.Value >= jewel)
		{
			return true;
		}

		return false;
	}

    /// <summary>
    /// Works like PayCoin, but Yes reports false before opening the jewel popup, not after.
    /// </summary>
    public void PayJewel(ulong jewel, OnCallback onCallback)
	{
        if(0 >= jewel)
        {
            if(null != onCallback)
            {
                onCallback(false);
            }
            return;
        }

		if(UserDataRP.rpJewel.Value >= jewel)
		{
            UserDataRP.rpJewel.Value -= jewel;
            if(null != onCallback)
            {
                onCallback(true);
            }
		}else{
            PopupManager.ButtonData[] buttonDatas = { 
                new PopupManager.ButtonData(Localization.Get("No"), delegate(AlertPopup alertBox) {
                    if(null != onCallback)
                    {
                        onCallback(false);
                    }
                }),
                new PopupManager.ButtonData(Localization.Get("Yes"), delegate(AlertPopup alertBox) {
                    if(null != onCallback)
                    {
                        onCallback(false);
                    }
                    Singleton<PopupManager>.Instance.ShowJewelPopup(null);
                }, "btn_notice-bg03")
            };

            Singleton<PopupManager>.Instance.ShowAlertPopup(null, Localization.Get("alert_msg_not_enough_jewel"), buttonDatas);
		}
	}

    /// <summary>
    /// Has no zero check, so a cost of 0 succeeds. A shortfall shows an alert whose answers both
    /// report false, with Yes opening the disc popup for parentObject. Otherwise a spinner-less
    /// indicator appears, the discs are deducted at once, and 500 ms later the callback gets true
    /// and the indicator closes.
    /// </summary>
    public void PayDisc(UnityEngine.GameObject parentObject, ulong disc, OnCallback onCallback)
	{
		if(disc > Singleton<GameManager>.Instance.UserDataRP.rpDisc.Value )
		{
            PopupManager.ButtonData[] buttonDatas = { 
                new PopupManager.ButtonData(Localization.Get("No"), delegate(AlertPopup alertBox) {
                    if(null != onCallback)
                    {
                        onCallback(false);
                    }
                }),
                new PopupManager.ButtonData(Localization.Get("Yes"), delegate(AlertPopup alertBox) {
                    Singleton<PopupManager>.Instance.ShowDiscPopup(parentObject);

                    if(null != onCallback)
                    {
                        onCallback(false);
                    }
                }, "btn_notice-bg03")
            };

            Singleton<PopupManager>.Instance.ShowAlertPopup(null, Localization.Get("alert_msg_not_enough_disk_to_play"), buttonDatas);
            return;
        }

        IndicatorPopup indicatorPopup = Singleton<PopupManager>.Instance.ShowIndicatorPopup(parentObject);
        indicatorPopup.SetIndicatorVisiable(false);

        Singleton<GameManager>.Instance.UserDataRP.rpDisc.Value -= disc;

        // 0.5초 딜레이 주고 게임을 진행합니다
        Observable.Timer(System.TimeSpan.FromMilliseconds(500)).Subscribe(_ =>
        {
            if(null != onCallback)
            {
                onCallback(true);
            }

            indicatorPopup.ClosePopup();
        })
        .AddTo(this);
	}

    public void AddUnlockMusicData(MusicData musicData)
    {
        // The id is added only when it is not already listed, so the list holds no duplicates.
        if(0 > userData.listUnlockMusicDataID.FindIndex(data => data == musicData.id))
        {
            userData.listUnlockMusicDataID.Add(musicData.id);
        }
    }

    /// <summary>
    /// Tells IsUnlockMusicData's caller where the music was found.
    /// </summary>
    public enum UnlockType
    {
        NotFound = 0,
        ExistUnlockList = 1,
        ExistSearchList = 2
    };

    /// <summary>
    /// 전제조건은 isUnlockMusicData 이후로 판단된다
    /// </summary>
    /// <returns><c>true</c>, if unlock music data was ised, <c>false</c> otherwise.</returns>
    /// <param name="musicData">Music data.</param>
    public bool IsUnlockMusicData(MusicData musicData, out UnlockType unlockType)
    {
        // It first searches the unlock list by id. Only if that fails, and the music is Custom
        // with custom data, does it match the MusicDataManager search list by md5, skipping
        // entries without custom data. It returns true for a match in either list, and unlockType
        // says which list matched.
        unlockType = UnlockType.NotFound;
        int findIndex = userData.listUnlockMusicDataID.FindIndex(data => data == musicData.id);
        if(0 <= findIndex)
        {
            unlockType = UnlockType.ExistUnlockList;
        }

        if( 0 > findIndex && SourceType.Custom == musicData.sourceType && null != musicData.customMusicData )
        {
            findIndex = Singleton<MusicDataManager>.Instance.ListMusicDataSearch.FindIndex(data => { 
                if( null != data.customMusicData ) { 
                    return data.customMusicData.md5 == musicData.customMusicData.md5; 
                } else {
                    return false; 
                }
            });
            if(0 <= findIndex)
            {
                unlockType = UnlockType.ExistSearchList;
            }
        }

        return ( 0 <= findIndex ) ? true : false;
    }

    public void AddUnlockAvailableMusicData(MusicData musicData)
    {
        // Adds the id only if absent, so repeated calls leave one entry.
        if(0 > userData.listUnlockAvailableMusicDataID.FindIndex(data => data == musicData.id))
        {
            userData.listUnlockAvailableMusicDataID.Add(musicData.id);
        }
    }

    public bool IsUnlockAvailableMusicData(MusicData musicData)
    {
        // FindIndex returns -1 when the id is missing, so the result is true only for a listed id.
        int findIndex = userData.listUnlockAvailableMusicDataID.FindIndex(data => data == musicData.id);
        return ( 0 <= findIndex ) ? true : false;
    }
    // --------------------------------------------
}
