/*
 * Builds NGUI popups from prefabs under Resources and keeps a first-in, first-out queue so that
 * queued popups appear one at a time. A queued request goes through PushPopupQueue into
 * listPopupItem. The head of the queue is built at once only when no TunesPianoBasePopup is active
 * in the scene; otherwise the next request is built when a popup's onClosedPopup fires
 * OnClosePopupQueue. Calls with forceCreate skip the list and build immediately. The other Show
 * methods load a prefab, add it under a parent ("PanelPopup" by default) and pass their data in;
 * all but ShowIndicatorPopup hook the same close handler, so closing them also advances the queue.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class PopupManager : Singleton<PopupManager> {
	/// <summary>
	/// Carried through PushPopupItem to SetArgment; ShowGameReadyPopup also uses one as the
	/// continuation that queues the ready popup after a download.
	/// </summary>
	public delegate void OnCallback();
	public delegate void ButtonClickEvent(AlertPopup alertBox);

	/// <summary>
	/// Caches prefabs loaded by InstantiationPopupQueue, keyed by the full Resources path such as
	/// "Prefabs/SettingPopup", so each queued path is loaded once; the direct Show methods call
	/// Resources.Load themselves and bypass this cache.
	/// </summary>
	private Dictionary<String, GameObject> prefabDictionary = new Dictionary<String, GameObject>();

	/// <summary>
	/// Pending popup requests in arrival order, where index 0 is built next. Items are removed as
	/// they are built, so a request made with forceCreate never enters this list.
	/// </summary>
	public List<PushPopupItem> listPopupItem = new List<PushPopupItem>();

	public PopupManager() {
	}

	/// <summary>
	/// Holds one popup request until it is built: the prefab path, the parent (null means the "UI
	/// Root" object), and the arguments handed unchanged to SetArgment.
	/// </summary>
	public class PushPopupItem {
		public String popupPrefabName;
		public GameObject parentObject;
		public System.Object objectArg0;
		public System.Object objectArg1;
		public String strArg;
		public OnCallback onCallback;

		public PushPopupItem(String popupPrefabName, GameObject parentObject = null, System.Object objectArg0 = null, System.Object objectArg1 = null, String strArg = null, OnCallback onCallback = null) {
			this.popupPrefabName = popupPrefabName;
			this.parentObject = parentObject;
			this.objectArg0 = objectArg0;
			this.objectArg1 = objectArg1;
			this.strArg = strArg;
			this.onCallback = onCallback;
		}
	}

	public class ButtonData {
		public String buttonTitle;
		public ButtonClickEvent onButtonClickEvent;
		public String bgSpriteName;

		/// <summary>
		/// Copies field by field, so the click delegate instance is shared with other, not
		/// duplicated.
		/// </summary>
		public ButtonData(ButtonData other) {
			this.buttonTitle = other.buttonTitle;
			this.onButtonClickEvent = other.onButtonClickEvent;
			this.bgSpriteName = other.bgSpriteName;
		}

		public ButtonData(String title, ButtonClickEvent onEvent = null, String bgSpriteName = null) {
			this.buttonTitle = title;
			this.onButtonClickEvent = onEvent;
			this.bgSpriteName = bgSpriteName;
		}
	}

	public void Init() {
	}

	private void Start() {
	}

	private void OnEnable() {
	}

	private void OnDisable() {
	}

	/// <summary>
	/// True when any queued request has exactly this prefab path, compared as an ordinal string on
	/// the full path including the "Prefabs/" prefix.
	/// </summary>
	private bool IsExistPopupInQueue(String popupPrefabName) {
		int nIndex = this.listPopupItem.FindIndex((PushPopupItem data) => { return (data.popupPrefabName == popupPrefabName); });
		return (-1 == nIndex) ? false : true;
	}

	/// <summary>
	/// With forceCreate false, the request is appended to the queue and null is returned, even when
	/// the popup was built during this call. With forceCreate true, the request never touches the
	/// queue and the new popup is returned.
	/// </summary>
	private TunesPianoBasePopup PushPopupQueue(String popupPrefabName, GameObject parentObject = null, System.Object objectArg0 = null, System.Object objectArg1 = null, String strArg = null, OnCallback onCallback = null, bool forceCreate = false) {
		PushPopupItem popupItem = new PushPopupItem(popupPrefabName, parentObject, objectArg0, objectArg1, strArg, onCallback);
		if (false == forceCreate) {
			this.listPopupItem.Add(popupItem);
			// FindObjectsOfType only returns active objects, so an inactive popup left in the
			// scene does not hold the queue back; any active one does, and the request then waits
			// for a close.
			TunesPianoBasePopup[] listPopup = GameObject.FindObjectsOfType<TunesPianoBasePopup>();
			if (null == listPopup || 0 >= listPopup.Length) {
				this.InstantiationPopupQueue();
			}
			return null;
		}
		return InstantiationPopupQueue(popupItem);
	}

	/// <summary>
	/// Dequeues the oldest request and builds it. An empty queue returns null, which is how
	/// OnClosePopupQueue stops when nothing is waiting.
	/// </summary>
	private TunesPianoBasePopup InstantiationPopupQueue() {
		if (0 >= this.listPopupItem.Count) {
			return null;
		}
		PushPopupItem popupItem = this.listPopupItem[0];
		this.listPopupItem.Remove(popupItem);
		return this.InstantiationPopupQueue(popupItem);
	}

	private TunesPianoBasePopup InstantiationPopupQueue(PushPopupItem popupItem) {
		if (popupItem == null) {
			return null;
		}
		// A null parent falls back to the scene object named "UI Root", not to the "PanelPopup"
		// object that the Show methods pass.
		GameObject goParent = (null == popupItem.parentObject) ? GameObject.Find("UI Root") : popupItem.parentObject;

		GameObject goProfabPopup = null;
		// Whatever Resources.Load returned for this path is stored and reused on later requests
		// for the same path.
		if (this.prefabDictionary.ContainsKey(popupItem.popupPrefabName)) {
			goProfabPopup = this.prefabDictionary[popupItem.popupPrefabName];
		} else {
			goProfabPopup = Resources.Load(popupItem.popupPrefabName, typeof(GameObject)) as GameObject;
			this.prefabDictionary[popupItem.popupPrefabName] = goProfabPopup;
		}
		TunesPianoBasePopup basePopup = NGUITools.AddChild(goParent, goProfabPopup).transform.GetComponent<TunesPianoBasePopup>();
		// The stored arguments reach the popup before it is activated, so its own setup can read
		// them.
		basePopup.SetArgment(popupItem.objectArg0, popupItem.objectArg1, popupItem.strArg, popupItem.onCallback);
		// Assignment replaces any handler the prefab had; each close of this popup dequeues
		// exactly one more request.
		basePopup.onClosedPopup = OnClosePopupQueue;
			basePopup.gameObject.SetActive(true);
		return basePopup;
	}

	/// <summary>
	/// Ignores which popup closed. Any popup wired to this handler pulls the next queued request,
	/// including forced and direct popups, regardless of what else is still open.
	/// </summary>
	private void OnClosePopupQueue(BasePopup basePopup) {
		this.InstantiationPopupQueue();
	}

	/// <summary>
	/// Builds an alert at once, outside the queue, loading the prefab on every call. A caller may
	/// replace onClosedPopup afterwards, as RankListPopup does, and then closing the alert no
	/// longer advances the queue.
	/// </summary>
	public AlertPopup ShowAlertPopup(GameObject parent, String message, ButtonData[] buttonData = null, bool useDarkBackground = true) {
		GameObject goParentObject = (null == parent) ? GameObject.Find("PanelPopup") : parent;

		GameObject goProfabPopup = Resources.Load("Prefabs/AlertPopup", typeof(GameObject)) as GameObject;
		AlertPopup alertPopup = NGUITools.AddChild(goParentObject, goProfabPopup).transform.GetComponent<AlertPopup>();
		alertPopup.setData(message, buttonData, useDarkBackground);
		alertPopup.onClosedPopup = OnClosePopupQueue;
		return alertPopup;
	}

	/// <summary>
	/// Null or empty names are ignored. Otherwise the name gets the "Prefabs/" prefix and is
	/// queued, so the popup may appear only after earlier queued popups close.
	/// </summary>
	public void ShowPopup(String popupName) {
		if (null == popupName || 0 >= popupName.Length) {
			return;
		}
		GameObject goParentObject = GameObject.Find("PanelPopup");
		this.PushPopupQueue("Prefabs/" + popupName, goParentObject);
	}

	public UserInfoPopup ShowUserInfoPopup(GameObject parentObject = null) {
		if (null == parentObject) {
			parentObject = GameObject.Find("PanelPopup");
		}

		// Only the scene named exactly "MainForIOS" selects the iOS prefab. Both results are cast
		// with as, which yields null if the prefab's popup component is not a UserInfoPopup.
		bool nowIOSScene = (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "MainForIOS") ? true : false;
		if (false == nowIOSScene) {
			return this.PushPopupQueue("Prefabs/UserInfoPopup", parentObject, forceCreate: true) as UserInfoPopup;
		} else {
			return this.PushPopupQueue("Prefabs/UserInfoPopupForIOS", parentObject, forceCreate: true) as UserInfoPopup;
		}
	}

	public JewelPopup ShowJewelPopup(GameObject parentObject = null) {
		if (null == parentObject) {
			parentObject = GameObject.Find("PanelPopup");
		}

		return this.PushPopupQueue("Prefabs/JewelPopup", parentObject, forceCreate: true) as JewelPopup;
	}

	public CoinPopup ShowCoinPopup(GameObject parentObject = null) {
		if (null == parentObject) {
			parentObject = GameObject.Find("PanelPopup");
		}

		return this.PushPopupQueue("Prefabs/CoinPopup", parentObject, forceCreate: true) as CoinPopup;
	}

	public DiscPopup ShowDiscPopup(GameObject parentObject = null) {
		if (null == parentObject) {
			parentObject = GameObject.Find("PanelPopup");
		}

		return this.PushPopupQueue("Prefabs/DiscPopup", parentObject, forceCreate: true) as DiscPopup;
	}

	public SubscriptionInfoPopup ShowSubscriptionInfoPopup(GameObject parentObject = null) {
		if (null == parentObject) {
			parentObject = GameObject.Find("PanelPopup");
		}

		return this.PushPopupQueue("Prefabs/SubscriptionInfoPopup", parentObject, forceCreate: true) as SubscriptionInfoPopup;
	}

	public void ShowMusicInfoPopup() {
		GameObject goParentObject = GameObject.Find("PanelPopup");
		this.PushPopupQueue("Prefabs/MusicInfoPopup", goParentObject);
	}

	/// <summary>
	/// Returns the ready popup only when the MIDI file is already usable. Otherwise it queues a
	/// download popup and returns null, and the ready popup is queued later from that popup's
	/// callback.
	/// </summary>
	public GameReadyPopup ShowGameReadyPopup(MusicData musicData, OnCallback onCallback = null) {
		GameObject goParentObject = GameObject.Find("PanelPopup");

		bool needDownloadMidiFile = false;
		string prefabGameReadyPopup = "Prefabs/GameReadyPopup";
		if (null == musicData.path || 0 >= musicData.path.Length) {
			needDownloadMidiFile = true;
		} else {
			bool isAssetScheme = (musicData.path.StartsWith("Asset://") || musicData.path.StartsWith("asset://"));
			if (false == isAssetScheme) {
				if (File.Exists(musicData.GetSafedPath()) == false) {
					needDownloadMidiFile = true;
				}
			}
		}

		if (needDownloadMidiFile) {
			// The callback checks the file again, so a download that did not produce it ends here
			// without a popup. On success the ready popup is queued rather than forced and keeps
			// the caller's onCallback.
			this.PushPopupQueue("Prefabs/MidiDownloadPopup", goParentObject, musicData, onCallback: () => {
				if (File.Exists(musicData.GetSafedPath()) == false) {
					return;
				}
				this.PushPopupQueue(prefabGameReadyPopup, goParentObject, musicData, onCallback: onCallback);
			});
			return null;
		} else {
			// The file is already in place, so the ready popup is forced and returned to the
			// caller directly.
			return this.PushPopupQueue(prefabGameReadyPopup, goParentObject, musicData, onCallback: onCallback, forceCreate: true) as GameReadyPopup;
		}
	}

	public void ShowSettingPopup() {
		GameObject goParentObject = GameObject.Find("PanelPopup");
		this.PushPopupQueue("Prefabs/SettingPopup", goParentObject);
	}

	public void ShowAchievementPopup() {
		GameObject goParentObject = GameObject.Find("PanelPopup");
		this.PushPopupQueue("Prefabs/AchievementPopup", goParentObject);
	}

	public void ShowSearchListPopup() {
		GameObject goParentObject = GameObject.Find("PanelPopup");
		this.PushPopupQueue("Prefabs/SearchListPopup", goParentObject);
	}

	public SearchWebPopup ShowSearchWebPopup(GameObject parentGameObject, SearchSiteData searchSiteData) {
		if (null == parentGameObject) {
			parentGameObject = GameObject.Find("PanelPopup");
		}

		GameObject goProfabPopup = Resources.Load("Prefabs/SearchWebPopup", typeof(GameObject)) as GameObject;
		SearchWebPopup searchWebPopup = NGUITools.AddChild(parentGameObject, goProfabPopup).transform.GetComponent<SearchWebPopup>();
		searchWebPopup.SetSearchSiteData(searchSiteData);
		searchWebPopup.onClosedPopup = OnClosePopupQueue;
		searchWebPopup.gameObject.SetActive(true);
		return searchWebPopup;
	}

	public IndicatorPopup ShowIndicatorPopup(GameObject parentGameObject) {
		if (null == parentGameObject) {
			parentGameObject = GameObject.Find("PanelPopup");
		}

		GameObject goProfabPopup = Resources.Load("Prefabs/IndicatorPopup", typeof(GameObject)) as GameObject;
		IndicatorPopup indicatorPopup = NGUITools.AddChild(parentGameObject, goProfabPopup).transform.GetComponent<IndicatorPopup>();
		// No close handler is set here, so closing the indicator does not advance the popup queue.
		indicatorPopup.gameObject.SetActive(true);
		return indicatorPopup;
	}

	public void ShowGameResultPopup(GameObject parentGameObject, ResultData resultData) {
		if (null == parentGameObject) {
			parentGameObject = GameObject.Find("PanelPopup");
		}
		GameObject goProfabPopup = null;
		goProfabPopup = Resources.Load("Prefabs/GameResultPopup", typeof(GameObject)) as GameObject;
		GameResultPopup gameResultPopup = NGUITools.AddChild(parentGameObject, goProfabPopup).transform.GetComponent<GameResultPopup>();
		gameResultPopup.SetResultData(resultData);
		gameResultPopup.onClosedPopup = OnClosePopupQueue;
		gameResultPopup.gameObject.SetActive(true);
	}

	public GiftBoxPopup ShowGiftBoxPopup(GameObject parentGameObject, ResultData resultData) {
		if (null == parentGameObject) {
			parentGameObject = GameObject.Find("PanelPopup");
		}

		GameObject goProfabPopup = Resources.Load("Prefabs/GiftBoxPopup", typeof(GameObject)) as GameObject;
		GiftBoxPopup giftBoxPopup = NGUITools.AddChild(parentGameObject, goProfabPopup).transform.GetComponent<GiftBoxPopup>();
		giftBoxPopup.SetResultData(resultData);
		giftBoxPopup.onClosedPopup = OnClosePopupQueue;
		giftBoxPopup.gameObject.SetActive(true);
		return giftBoxPopup;
	}

	public LevelupPopup ShowLevelupPopup(GameObject parentGameObject, ResultData resultData) {
		if (null == parentGameObject) {
			parentGameObject = GameObject.Find("PanelPopup");
		}
		GameObject goProfabPopup = null;
		goProfabPopup = Resources.Load("Prefabs/LevelupPopup", typeof(GameObject)) as GameObject;

		LevelupPopup levelupPopup = NGUITools.AddChild(parentGameObject, goProfabPopup).transform.GetComponent<LevelupPopup>();
		levelupPopup.SetResultData(resultData);
		levelupPopup.onClosedPopup = OnClosePopupQueue;
		levelupPopup.gameObject.SetActive(true);
		return levelupPopup;
	}

	public UnlockMusicPopup ShowUnlockMusicPopup(GameObject parentGameObject, ResultData resultData) {
		if (null == parentGameObject) {
			parentGameObject = GameObject.Find("PanelPopup");
		}

		GameObject goProfabPopup = Resources.Load("Prefabs/UnlockMusicPopup", typeof(GameObject)) as GameObject;
		UnlockMusicPopup unlockMusicPopup = NGUITools.AddChild(parentGameObject, goProfabPopup).transform.GetComponent<UnlockMusicPopup>();
		// Shows exactly the songs carried in resultData.ListUnlockMusic, with no level check.
		unlockMusicPopup.SetUnlockMusic(resultData.ListUnlockMusic);
		unlockMusicPopup.onClosedPopup = OnClosePopupQueue;
		unlockMusicPopup.gameObject.SetActive(true);
		return unlockMusicPopup;
	}

	/// <summary>
	/// Works in one of two modes, chosen by whether the user's unlock-available list is empty: an
	/// empty list is seeded silently and nothing is shown; otherwise, songs newly within the user's
	/// level are shown.
	/// </summary>
	public UnlockMusicPopup ShowUnlockMusicPopupIfNeed(GameObject parentGameObject = null) {
		List<MusicData> listMusicData = new List<MusicData>();
		listMusicData.AddRange(Singleton<MusicDataManager>.Instance.ListMusicDataBasic);
		listMusicData.AddRange(Singleton<MusicDataManager>.Instance.ListMusicDataMania);

		// 일단 유저가 구매처리하지 못한 곡이 없는지 확인부터 하자....
		int countAvailable = Singleton<GameManager>.Instance.UserData.listUnlockAvailableMusicDataID.Count;
		if (0 >= countAvailable) {
			// 해금되는 곡이 있는지 확인하고 없으면 모두 구매처리한다....
			for (int i = 0; i < listMusicData.Count; i++) {
				MusicData musicData = listMusicData[i];
				// Every song at or below the user's level is marked unlock-available, and one with
				// no jewel, coin or ads lock is also unlocked outright. For example, at level 5 a
				// lockLevel 3 song costing coins is only marked available.
				if (Singleton<GameManager>.Instance.UserData.level >= musicData.lockLevel) {
					if (0 >= musicData.lockJewel && 0 >= musicData.lockCoin && false == musicData.lockAds) {
						Singleton<GameManager>.Instance.AddUnlockMusicData(musicData);
					}
					Singleton<GameManager>.Instance.AddUnlockAvailableMusicData(musicData);
				}
			}
			// Null here means no popup was shown, even though the user's unlock state may have
			// changed.
			return null;
		}

		List<MusicData> listAvailableMusicData = new List<MusicData>();

		for (int i = 0; i < listMusicData.Count; i++) {
			MusicData musicData = listMusicData[i];
			// Songs already marked available are skipped, so only songs that came newly within
			// level are listed. For example, after rising from level 4 to 6, an unmarked song with
			// lockLevel 6 appears.
			if (true == Singleton<GameManager>.Instance.IsUnlockAvailableMusicData(musicData)) {
				continue;
			}
			if (Singleton<GameManager>.Instance.UserData.level >= musicData.lockLevel) {
				listAvailableMusicData.Add(musicData);
			}
		}
		if (0 >= listAvailableMusicData.Count) {
			return null;
		}

		if (null == parentGameObject) {
			parentGameObject = GameObject.Find("PanelPopup");
		}
		GameObject goProfabPopup = Resources.Load("Prefabs/UnlockMusicPopup", typeof(GameObject)) as GameObject;
		UnlockMusicPopup unlockMusicPopup = NGUITools.AddChild(parentGameObject, goProfabPopup).transform.GetComponent<UnlockMusicPopup>();
		unlockMusicPopup.SetLocalizeTitleKey("message_new_music");
		unlockMusicPopup.SetUnlockMusic(listAvailableMusicData);
		unlockMusicPopup.onClosedPopup = OnClosePopupQueue;
		unlockMusicPopup.gameObject.SetActive(true);
		return unlockMusicPopup;
	}

	public ContinueGamePopup ShowContinueGamePopup(GameObject parentGameObject, int starStep, double playTimeMidi, double nextStarStepTime, bool showNextStarStepTime, double fCurSpeedRate, ContinueGamePopup.OnContinue onContinue) {
		if (null == parentGameObject) {
			parentGameObject = GameObject.Find("PanelPopup");
		}
		
		// showNextStarStepTime false picks ContinueGame1Popup and true picks ContinueGame2Popup;
		// nextStarStepTime is passed to SetContinueInfo in both cases.
		string strProfabPopup = (false == showNextStarStepTime) ? "Prefabs/ContinueGame1Popup" : "Prefabs/ContinueGame2Popup";
		GameObject goProfabPopup = Resources.Load(strProfabPopup, typeof(GameObject)) as GameObject;
		ContinueGamePopup continueGamePopup = NGUITools.AddChild(parentGameObject, goProfabPopup).transform.GetComponent<ContinueGamePopup>();
		continueGamePopup.SetContinueInfo(starStep, playTimeMidi, nextStarStepTime, fCurSpeedRate);
		continueGamePopup.onClosedPopup = OnClosePopupQueue;
		continueGamePopup.onContinue = onContinue;
		continueGamePopup.gameObject.SetActive(true);
		return continueGamePopup;
	}

	public RankListPopup ShowRankListPopup(GameObject parentObject, MusicData musicData) {
		if (null == parentObject) {
			parentObject = GameObject.Find("PanelPopup");
		}
		// The popup is built at once on the forced path. musicData assigned right after creation
		// is in time because Unity calls the popup's Start later, before its first frame update,
		// and Start reads musicData.
		RankListPopup ret = this.PushPopupQueue("Prefabs/RankListPopup", parentObject, forceCreate: true) as RankListPopup;
		ret.musicData = musicData;
		return ret;
	}
}
