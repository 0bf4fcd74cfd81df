/*
 * Controls the lobby scene. It exposes itself through a static Instance set in Awake and cleared
 * in OnDestroy. Once GameManager init is broadcast, it links the album and bottom menu widgets to
 * its own handlers. Cell actions from the album are routed to popups, coin and jewel payments,
 * reward ads and MusicDataManager, and the outcome is reported through an optional OnCallback. The
 * panel-switch methods move the UI between lobby, in-game and result states and keep
 * GameManager.Mode in step.
 */
using UnityEngine;
using System.Collections.Generic;

using UniRx;

public class LobbyController : MonoBehaviour {
    public delegate void OnCallback(bool success);

    /// <summary>
    /// Valid only between Awake and OnDestroy; outside that window callers read null.
    /// </summary>
    private static LobbyController instance = null;
    public static LobbyController Instance {
        get { return instance; }
    }

    public AlbumWidget albumWidget;
    public BottomMenuWidget bottomMenuWidget;
    public UIPanel panelUI_Under;
    public UIPanel panelUI;
    public GameObject objectLobby;
    public GameResultPopup gameResultPopup;
    public UIPanel panelGame_Under;
    public UIPanel panelGame;

    private GameController gameController;

    void Awake() {
        instance = this;
    }

	void Start () {
        Singleton<GameManager>.Instance.Mode = GameMode.Lobby;

        InitAdsRx();
    }

    void OnDestroy() {
        instance = null;
    }

    private delegate void OnRewardFinish(bool onRewardSuccess);
    /// <summary>
    /// Only reward-video events carrying this key complete a pending ad unlock; events for other
    /// keys are ignored.
    /// </summary>
    private const string AdsRxKey = "unlock_music";
    private bool finishedRewardVideo = false;
    /// <summary>
    /// Holds at most one pending ad-unlock continuation. It is set just before ShowAds in the
    /// UnlockAds branch, and a newer request replaces an older one.
    /// </summary>
    private OnRewardFinish onRewardFinish = null;
    /// <summary>
    /// Both subscriptions run the pending continuation once and then clear it, so a repeated
    /// success or failure event cannot unlock twice. AddTo ends them when this object is destroyed.
    /// </summary>
    private void InitAdsRx() {
        Singleton<AdsRxManager>.Instance.rpSuccessedRewardVideo
        .Subscribe(v => {
            if(AdsRxKey == v) {
                if (null != onRewardFinish) {
                    onRewardFinish(true);
                    onRewardFinish = null;
                }
            }
        })
        .AddTo(this);

        Singleton<AdsRxManager>.Instance.rpFailedRewardVideo
        .Subscribe(v => {
            if(AdsRxKey == v) {
                if (null != onRewardFinish) {
                    onRewardFinish(false);
                    onRewardFinish = null;
                }
            }
        })
        .AddTo(this);
    }

    /// <summary>
    /// Until this runs, the bottom menu's onSelectedAlbum is null. A tab restored before this
    /// assignment therefore does not reach OnSelectedAlbum.
    /// </summary>
    void OnBroadcastInitGameManager() {
        albumWidget.onActionMusicData = OnActionMusicData;
        bottomMenuWidget.onSelectedAlbum = OnSelectedAlbum;
    }

    /// <summary>
    /// Shows at most one tutorial per call: the first album type in this chain whose UserData flag
    /// is still false. The target is looked up by GameObject name, and nothing is shown if
    /// TutorialController.Instance is null. Mania has no tutorial branch.
    /// </summary>
    public void OnSelectedAlbum(AlbumType albumType) {
        albumWidget.SetCurrentAlbum(albumType);

        if(AlbumType.Music == albumType && !Singleton<GameManager>.Instance.UserData.openTutorialRecommand) {
            GameObject target = GameObject.Find("ToggleMusic");
            if(null != TutorialController.Instance) {
                TutorialController.Instance.ShowTutorialPage(null, TutorialController.Page.PageRecommand01, target, true);
            }
        }
        else if(AlbumType.Custom == albumType && !Singleton<GameManager>.Instance.UserData.openTutorialCustom) {
            GameObject target = GameObject.Find("ToggleCustom");
            if(null != TutorialController.Instance) {
                TutorialController.Instance.ShowTutorialPage(null, TutorialController.Page.PageCustom, target, true);
            }
        }
        else if(AlbumType.Recent == albumType && !Singleton<GameManager>.Instance.UserData.openTutorialRecent) {
            GameObject target = GameObject.Find("ToggleRecent");
            if (null != TutorialController.Instance) {
                TutorialController.Instance.ShowTutorialPage(null, TutorialController.Page.PageRecent, target, true);
            }
        }
        else if(AlbumType.Favorite == albumType && !Singleton<GameManager>.Instance.UserData.openTutorialFavorite) {
            GameObject target = GameObject.Find("ToggleFavorite");
            if(null != TutorialController.Instance) {
                TutorialController.Instance.ShowTutorialPage(null, TutorialController.Page.PageFavorite, target, true);
            }
        }
        else if(AlbumType.Search == albumType && !Singleton<GameManager>.Instance.UserData.openTutorialSearch) {
            GameObject target = GameObject.Find("ToggleSearch");
            if(null != TutorialController.Instance) {
                TutorialController.Instance.ShowTutorialPage(null, TutorialController.Page.PageSearch01, target, true);
            }
        }
    }

    /// <summary>
    /// Handles one action from an album cell. Branches that end with return report to onCallback
    /// themselves: false on cancel, a full slot or a lock, and the payment or ad result otherwise.
    /// The remaining actions fall through to onCallback(true) at the bottom. musicData is null when
    /// cellBase is null.
    /// </summary>
    public void OnActionMusicData(AlbumType albumType, int index, CellBase cellBase, CellBase.Action action, OnCallback onCallback = null) {
        MusicData musicData = (null != cellBase) ? cellBase.GetMusicData() : null;
        // If a GameReadyPopup already exists, this returns at once without calling onCallback, so
        // double taps do not stack popups.
        if (action == CellBase.Action.GameReady) {
            GameReadyPopup popupGameReady = FindObjectOfType<GameReadyPopup>();
            if (null != popupGameReady) {
                return;
            }
            GameReadyPopup gameReadyPopup = Singleton<PopupManager>.Instance.ShowGameReadyPopup(musicData);
            if(null != gameReadyPopup) {
                gameReadyPopup.onClosedPopup = delegate (BasePopup basePopup) {
                    // Refreshes the visible table after the ready popup closes, to show whatever
                    // changed while it was open.
                    albumWidget.UpdateActiveTableView();
                };
            }
        }
        else if(action == CellBase.Action.Like) {
        }
        else if(action == CellBase.Action.FavoriteOn) {
            // A reload is needed only when the Favorite list is the one on screen; other lists
            // show no favorite membership change.
            if(albumWidget.GetCurrentAlbum() == AlbumType.Favorite) {
                albumWidget.ReloadActiveTableView();
            }

            ToastMessage.ShowToastMessage(string.Format(Localization.Get("message_addmusic_favorite"), musicData.GetTitleToastColor()), 2f);
        }
        else if(action == CellBase.Action.FavoriteOff) {
            if(albumWidget.GetCurrentAlbum() == AlbumType.Favorite) {
                albumWidget.ReloadActiveTableView();
            }

            ToastMessage.ShowToastMessage(string.Format(Localization.Get("message_removemusic_favorite"), musicData.GetTitleToastColor()), 2f);
        }
        else if(action == CellBase.Action.Delete) {
            // Deletion is handled for Recent, Favorite and Search only, and each reports false to
            // onCallback after the reload. Other album types fall through to onCallback(true).
            if(AlbumType.Recent == albumType) {
                Singleton<MusicDataManager>.Instance.RemoveRecent(musicData, delegate {
                    albumWidget.ReloadActiveTableView();

                    if(null != onCallback) {
                        onCallback(false);
                    }
                });
                return;
            }
            else if(AlbumType.Favorite == albumType) {
                Singleton<MusicDataManager>.Instance.RemoveFavorite(musicData, delegate () {
                    albumWidget.ReloadActiveTableView();

                    if(null != onCallback) {
                        onCallback(false);
                    }
                });
                return;
            }
            else if(AlbumType.Search == albumType) {
                Singleton<MusicDataManager>.Instance.RemoveSearch(musicData, delegate () {
                    albumWidget.ReloadActiveTableView();

                    if(null != onCallback) {
                        onCallback(false);
                    }
                });
                return;
            }
        }
        else if(action == CellBase.Action.AddSlot) {
            List<MusicData> list = Singleton<MusicDataManager>.Instance.ListMusicDataSearch;
            ulong count = Singleton<GameManager>.Instance.UserDataRP.rpSlotDownload.Value;
            // When the bought slot count is at or over the limit, only an Ok alert is shown, and
            // it reports false.
            if(GameConfig.CONST_MAX_COUNT_DOWNLOAD_SLOT <= count) {
                AlertPopup alertPopup = Singleton<PopupManager>.Instance.ShowAlertPopup(null, Localization.Get("alert_msg_max_slot_count"),  new PopupManager.ButtonData[] {
                    new PopupManager.ButtonData(Localization.Get("Ok"), (AlertPopup alertBox) => {
                        if(null != onCallback) {
                            onCallback(false);
                        }
                    })
                });
                return;
            }

            // The price is formatted with "N0", which adds group separators and no decimals.
            // Nothing is paid until Yes is pressed, and the result of PayJewel is passed to
            // onCallback.
            Singleton<PopupManager>.Instance.ShowAlertPopup(null, string.Format(Localization.Get("alert_msg_pay_jewel_for_add_slot"), GameConfig.CONST_PRICE_DOWNLOAD_SLOT.ToString("N0")), new PopupManager.ButtonData[] {
                new PopupManager.ButtonData(Localization.Get("No"), (AlertPopup alertBox) => {
                    if(null != onCallback) {
                        onCallback(false);
                    }
                }),
                new PopupManager.ButtonData(Localization.Get("Yes"), (AlertPopup alertBox) => {
                    Singleton<GameManager>.Instance.PayJewel(GameConfig.CONST_PRICE_DOWNLOAD_SLOT, delegate(bool success) {
                        if (success) {
                            Singleton<MusicDataManager>.Instance.AddSearchSlot();
                            albumWidget.ReloadActiveTableView();
                        }
                        if(null != onCallback) {
                            onCallback(success);
                        }
                    });
                }, "btn_notice-bg03")
            });
            // Returning here keeps the final onCallback(true) from firing before the user answers
            // the popup.
            return;
        }
        else if(action == CellBase.Action.EmptySlot) {
        }
        else if(action == CellBase.Action.WebSearch) {
            // The search list opens only if the slot check succeeds. The onCallback(true) at the
            // bottom runs whatever the check's outcome.
            Singleton<MusicDataManager>.Instance.CheckSearchSlot(success => {
                if(success) {
                    Singleton<PopupManager>.Instance.ShowSearchListPopup();
                }
            });
        }
        else if(action == CellBase.Action.UnlockCoin) {
            const string localization_key = "alert_msg_pay_coin_for_unlock";
            AlertPopup popupUnlock = Singleton<PopupManager>.Instance.ShowAlertPopup(null, string.Format(Localization.Get(localization_key), musicData.lockCoin.ToString("N0"), musicData.GetTitleAlertColor()), new PopupManager.ButtonData[] {
                new PopupManager.ButtonData(Localization.Get("No"), (AlertPopup alertBox) => {
                    if(null != onCallback) {
                        onCallback(false);
                    }
                }),
                new PopupManager.ButtonData(Localization.Get("Yes"), (AlertPopup alertBox) => {
                    Singleton<GameManager>.Instance.PayCoin(musicData.lockCoin, delegate(bool success) {
                        if(success) {
                            Singleton<GameManager>.Instance.AddUnlockMusicData(musicData);

                            albumWidget.ReloadActiveTableView();

                            Singleton<PopupManager>.Instance.ShowGameReadyPopup(musicData);
                        }
                        if(null != onCallback) {
                            onCallback(success);
                        }
                    });
                }, "btn_notice-bg03")
            });
            IndicatorPopup indicatorPopup = Singleton<PopupManager>.Instance.ShowIndicatorPopup(popupUnlock.gameObject);
            Singleton<MidiController>.Instance.setPlaySpeed(1);
            Singleton<MidiController>.Instance.setKey(0);
            // When the preview finishes loading, the indicator is removed. If the full analysis
            // came back null, the unlock popup is closed too.
            Singleton<MusicDataManager>.Instance.PlayPreview(musicData, 0.3f, false, delegate(MidiAnalysisInfo analysisInfoFullOption, MidiAnalysisInfo analysisInfo) {
                indicatorPopup.ClosePopup();
                if(null == analysisInfoFullOption && null != popupUnlock) {
                    popupUnlock.ClosePopup();
                }
            });
            // Closing the popup by any path stops the preview started above.
            popupUnlock.onClosedPopup = delegate (BasePopup basePopup) {
                Singleton<MusicDataManager>.Instance.StopPreview(musicData);
            };
            return;
        }
        else if(action == CellBase.Action.UnlockJewel) {
            const string localization_key = "alert_msg_pay_jewel_for_unlock";
            AlertPopup popupUnlock = Singleton<PopupManager>.Instance.ShowAlertPopup(null, string.Format(Localization.Get(localization_key), musicData.lockJewel.ToString("N0"), musicData.GetTitleAlertColor()), new PopupManager.ButtonData[] {
                new PopupManager.ButtonData(Localization.Get("No"), (AlertPopup alertBox) => {
                    if(null != onCallback) {
                        onCallback(false);
                    }
                }),
                new PopupManager.ButtonData(Localization.Get("Yes"), (AlertPopup alertBox) => {
                    Singleton<GameManager>.Instance.PayJewel(musicData.lockJewel, delegate(bool success) {
                        if(success) {
                            Singleton<GameManager>.Instance.AddUnlockMusicData(musicData);

                            albumWidget.ReloadActiveTableView();

                            Singleton<PopupManager>.Instance.ShowGameReadyPopup(musicData);
                        }
                        if(null != onCallback) {
                            onCallback(success);
                        }
                    });
                }, "btn_notice-bg03")
            });
            IndicatorPopup indicatorPopup = Singleton<PopupManager>.Instance.ShowIndicatorPopup(popupUnlock.gameObject);
            Singleton<MidiController>.Instance.setPlaySpeed(1);
            Singleton<MidiController>.Instance.setKey(0);
            Singleton<MusicDataManager>.Instance.PlayPreview(musicData, 0.3f, false, delegate(MidiAnalysisInfo analysisInfoFullOption, MidiAnalysisInfo analysisInfo) {
                indicatorPopup.ClosePopup();
                if(null == analysisInfoFullOption && null != popupUnlock) {
                    popupUnlock.ClosePopup();
                }
            });
            popupUnlock.onClosedPopup = delegate (BasePopup basePopup) {
                Singleton<MusicDataManager>.Instance.StopPreview(musicData);
            };
            return;
        }
        else if(action == CellBase.Action.UnlockAds) {
            // Network and ad readiness are checked before the confirmation is shown. Each failure
            // shows an alert and reports false.
            if (false == NetworkReachability.IsNetworkAvailable()) {
                Singleton<PopupManager>.Instance.ShowAlertPopup(this.gameObject, Localization.Get("alert_msg_network_not_available"), null);
                if (null != onCallback) {
                    onCallback(false);
                }
                return;
            }

            if(false == Singleton<AdsRxManager>.Instance.IsRewardVideoReady()) {
                Singleton<PopupManager>.Instance.ShowAlertPopup(this.gameObject, Localization.Get("alert_msg_advertising_not_ready"), null);
                if (null != onCallback) {
                    onCallback(false);
                }
                return;
            }

            const string localization_key = "alert_msg_unlock_music_using_ads";
            var popupUnlock = Singleton<PopupManager>.Instance.ShowAlertPopup(null, string.Format(Localization.Get(localization_key), musicData.GetTitleAlertColor()), new PopupManager.ButtonData[] {
                new PopupManager.ButtonData(Localization.Get("No"), (AlertPopup alertBox) => {
                    if (null != onCallback) {
                        onCallback(false);
                    }
                }),
                new PopupManager.ButtonData(Localization.Get("Yes"), (AlertPopup alertBox) => {
                    // Readiness is checked again because the ad may stop being ready while the
                    // confirmation is open.
                    if (Singleton<AdsRxManager>.Instance.IsRewardVideoReady()) {
                        // The continuation is stored before ShowAds so that the reward events
                        // handled in InitAdsRx can find it.
                        onRewardFinish = delegate (bool onRewardSuccess) {
                            if (onRewardSuccess) {
                                Singleton<GameManager>.Instance.AddUnlockMusicData(musicData);
                                albumWidget.ReloadActiveTableView();
                                Singleton<PopupManager>.Instance.ShowGameReadyPopup(musicData);
                            }
                            if (null != onCallback) {
                                onCallback(onRewardSuccess);
                            }
                        };
                        Singleton<AdsRxManager>.Instance.ShowAds(AdsRxKey);
                    }
                    else {
                        Singleton<PopupManager>.Instance.ShowAlertPopup(this.gameObject, Localization.Get("alert_msg_advertising_not_ready"), null);
                        if (null != onCallback) {
                            onCallback(false);
                        }
                    }
                }, "btn_notice-bg03")
            });
            IndicatorPopup indicatorPopup = Singleton<PopupManager>.Instance.ShowIndicatorPopup(popupUnlock.gameObject);
            Singleton<MidiController>.Instance.setPlaySpeed(1);
            Singleton<MidiController>.Instance.setKey(0);
            Singleton<MusicDataManager>.Instance.PlayPreview(musicData, 0.3f, false, delegate (MidiAnalysisInfo analysisInfoFullOption, MidiAnalysisInfo analysisInfo) {
                indicatorPopup.ClosePopup();
                if (null == analysisInfoFullOption && null != popupUnlock) {
                    popupUnlock.ClosePopup();
                }
            });
            popupUnlock.onClosedPopup = delegate (BasePopup basePopup) {
                Singleton<MusicDataManager>.Instance.StopPreview(musicData);
            };
            return;
        }
        else if(action == CellBase.Action.UnableLockLevel) {
            // A locked level only shows the required level, and Ok reports false.
            string message = string.Format(Localization.Get("alert_msg_not_enough_level"), musicData.lockLevel.ToString());
            AlertPopup popupUnableLockLevel = Singleton<PopupManager>.Instance.ShowAlertPopup(null, message, new PopupManager.ButtonData[] {
                new PopupManager.ButtonData(Localization.Get("Ok"), (AlertPopup alertBox) => {
                    if(null != onCallback) {
                        onCallback(false);
                    }
                }),
            });
            return;
        }

        // Reached by GameReady, Like, EmptySlot, the favorite toggles, WebSearch and Delete on
        // other album types.
        if(null != onCallback) {
            onCallback(true);
        }
    }

    public void OnClickUserInfo() {
        Singleton<PopupManager>.Instance.ShowUserInfoPopup();
    }

    public void OnClickJewel() {
        Singleton<PopupManager>.Instance.ShowJewelPopup();
    }

    public void OnClickCoin() {
        Singleton<PopupManager>.Instance.ShowCoinPopup();
    }

    public void OnClickDisc() {
        Singleton<PopupManager>.Instance.ShowDiscPopup();
    }

    public void OnClickSetting() {
        Singleton<PopupManager>.Instance.ShowSettingPopup();
    }

    public void OnClickLeaderboard() {
        // The leaderboard UI opens after submission whatever success value comes back.
        Singleton<GameManager>.Instance.SumitLeaderBoardScores(true, success => {
            SA.Common.Pattern.Singleton<UM_GameServiceManager>.Instance.ShowLeaderBoardsUI();
        });


    }

    public void OnClickAchevement() {
        Singleton<PopupManager>.Instance.ShowAchievementPopup();
    }

    public void ActiveLobbyUI() {
        panelUI_Under.gameObject.SetActive(true);
        panelUI.gameObject.SetActive(true);
        panelGame_Under.gameObject.SetActive(false);
        panelGame.gameObject.SetActive(false);
        objectLobby.SetActive(true);
        Singleton<GameManager>.Instance.Mode = GameMode.Lobby;
    }

    /// <summary>
    /// Shows the game panels over a hidden lobby. The active flag decides whether panelUI stays
    /// visible, and Mode is left unchanged.
    /// </summary>
    public void ActiveContinueUI(bool active) {
        panelUI_Under.gameObject.SetActive(false);
        panelUI.gameObject.SetActive(active);
        panelGame_Under.gameObject.SetActive(true);
        panelGame.gameObject.SetActive(true);
        objectLobby.SetActive(false);
    }

    /// <summary>
    /// Shows the UI panels with the lobby object hidden and sets Mode to Result.
    /// </summary>
    public void ActiveResultUI() {
        panelUI_Under.gameObject.SetActive(true);
        panelUI.gameObject.SetActive(true);
        panelGame_Under.gameObject.SetActive(false);
        panelGame.gameObject.SetActive(false);
        objectLobby.SetActive(false);
        Singleton<GameManager>.Instance.Mode = GameMode.Result;
    }

    /// <summary>
    /// Instantiates the GameWidget prefab from Resources under panelGame and keeps its
    /// GameController. ShowResult destroys that instance, so each PlayGame should be followed by a
    /// ShowResult.
    /// </summary>
    public void PlayGame(MusicData musicData) {
        panelUI_Under.gameObject.SetActive(false);
        panelUI.gameObject.SetActive(false);
        panelGame_Under.gameObject.SetActive(true);
        panelGame.gameObject.SetActive(true);

        GameObject gameResourceWidget = null;
        gameResourceWidget = Resources.Load("Prefabs/GameWidget", typeof(GameObject)) as GameObject;
        gameController = NGUITools.AddChild(panelGame.gameObject, gameResourceWidget).transform.GetComponent<GameController>();
        gameController.SetMusicData(musicData);

        gameController.gameObject.SetActive(true);

        Singleton<GameManager>.Instance.Mode = GameMode.InGame;

        Singleton<GameManager>.Instance.ShowBannerAds(false, false);
    }

    public void ShowResult(ResultData resultData) {
        // Banner ads are called with true here and false in PlayGame.
        Singleton<GameManager>.Instance.ShowBannerAds(true, false);

        if(null != gameController) {
            Destroy(gameController.gameObject);
            gameController = null;
        }

        // Only results that carry music data are added to the Recent list.
        if(null != resultData.musicData) {
            Singleton<MusicDataManager>.Instance.AddRecent(resultData.musicData);
        }

        Singleton<PopupManager>.Instance.ShowGameResultPopup(null, resultData);
    }

    public void OnClickTestButton() {
        // Flips the reactive subscription flag, so its subscribers see each change.
        Singleton<GameManager>.Instance.UserDataRP.rpSubscription.Value = !Singleton<GameManager>.Instance.UserDataRP.rpSubscription.Value;
    }

    public void UpdateCustomList() {
        albumWidget.UpdateCustomList();
    }

    public void UpdateSearchList() {
        albumWidget.UpdateSearchList();
    }
}
