/*
 * Shows the end-of-song result screen: it counts up the score, shows stars, best score, server
 * rank and bonus coins, and folds the play into the saved user stats. Start calls Init, which
 * needs resultData to be set first through SetResultData. Init queues reward popups (gift box,
 * level-up, unlocked music) in listOnReward, and each popup's close callback calls ShowReward
 * again until the queue is empty. PostProcReward then saves user data and may ask for a store
 * review. When the score count-up ends, a shuffled pair of ribbon buttons slides in, offering
 * purchase, favorite, reward video or subscription.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using SA.Common.Pattern;
using System;
using System.Collections.Generic;
using System.Net;
using UniRx;
using UnityEngine;


/// <summary>
/// Popup behaviour whose UI references are assigned in the scene; SetResultData must run before
/// Start, because Init reads resultData straight away.
/// </summary>
public class GameResultPopup : TunesPianoBasePopup
{
    public UILabel labelTitle;
    public GameObject objectStars;
    public UISprite[] spriteStar;
    /// <summary>
    /// Lit star sprites; ShowResultInfo enables the entries whose index is below UnlockStar, so 3
    /// stars lights indices 0 to 2.
    /// </summary>
    public UISprite[] spriteStarOn;
    /// <summary>
    /// Holds the "xN" star label that replaces the sprite row when more than five stars were
    /// earned.
    /// </summary>
    public GameObject objectStarsNum;
    public UILabel labelStarsNum;
    public UILabel labelScore;
    /// <summary>
    /// Counts the score up; its completion callback drives the ribbon buttons, the retry buttons,
    /// the bottom bar slide and the new-best badge.
    /// </summary>
    public DigitLabelAnimator labelAnimatorScore;
    public UILabel labelBestScore;
    public UIWidget widgetNewBestBadge;

    /// <summary>
    /// Timer subscription that spawns bonus coins; the timer callback disposes it once the planned
    /// coin count reaches zero.
    /// </summary>
    IDisposable disposableBonusCoin;

    public GameObject objectRank;
    public UILabel labelRankValue;
    public UILabel labelRankVariance;
    public UISprite spriteRankVariance;

    public UIButton buttonFirstPurchase;
    public UIButton buttonAddFavorite;
    public UIButton buttonVideoReward;
    public UIButton buttonSubscriptionGuide1;
    public UIButton buttonSubscriptionGuide2;
    public UIButton ButtonContinuePlayReward;
    public UILabel labelContinuePlayReward;
    public UILabel labelContinuePlayRewardCoinAmount;
    public GameObject anchorBottomButtons;
    public UIButton buttonGotoLobby;
    public UIButton buttonRetry;
    public UIButton buttonRetry2;
    public UIButton buttonReplay;
    public UIButton buttonShare;
    /// <summary>
    /// Given through SetResultData and read by nearly every method here, so it must not be null
    /// when Start runs.
    /// </summary>
    ResultData resultData;

    bool finishedRewardVideo;
    /// <summary>
    /// Read when the score count-up ends to choose between the single retry button and the retry2
    /// plus replay pair.
    /// </summary>
    bool isEnableReplay;

    /// <summary>
    /// Reward steps run first-in first-out; Init adds them in the order gift box, level-up,
    /// unlocked music.
    /// </summary>
    List<OnReward> listOnReward = new List<OnReward>();

    delegate void OnReward();

    /// <summary>
    /// Init runs before the ad subscriptions and the permission handler are set up; OnClose removes
    /// the handler again.
    /// </summary>
    public override void Start()
    {
        base.Start();

        Init();

        InitAdsRx();

        PermissionsManager.ActionPermissionsRequestCompleted += HandleActionPermissionsRequestCompleted;
    }

    protected override void OnEnable()
    {
        base.OnEnable();

    }

    /// <summary>
    /// Stops effect sounds such as the new-best jingle when the popup is hidden; the null check
    /// covers the case where the AudioManager instance is absent.
    /// </summary>
    protected override void OnDisable()
    {
        base.OnDisable();

        if (null != Singleton<AudioManager>.Instance)
        {
            Singleton<AudioManager>.Instance.StopEffectSound();
        }
    }

    void Init()
    {
        // Everything starts hidden; ShowResultInfo and the count-up callback reveal parts later.
        objectStars.SetActive(false);
        objectStarsNum.SetActive(true);
        objectRank.SetActive(false);
        widgetNewBestBadge.gameObject.SetActive(false);
        labelBestScore.gameObject.SetActive(false);
        buttonFirstPurchase.gameObject.SetActive(false);
        buttonAddFavorite.gameObject.SetActive(false);
        buttonVideoReward.gameObject.SetActive(false);
        buttonSubscriptionGuide1.gameObject.SetActive(false);
        buttonSubscriptionGuide2.gameObject.SetActive(false);
        ButtonContinuePlayReward.gameObject.SetActive(false);
        anchorBottomButtons.SetActive(false);



        labelTitle.text = resultData.musicData.GetTitle();

        GameObject panelPopup = GameObject.Find("PanelPopup");
        // Without a PanelPopup object, Init stops here, which also skips the experience gain, the
        // reward queue, the score display and the rank request.
        if (null == panelPopup)
            return;

        UIWidget widget = this.GetComponent<UIWidget>();
        widget.SetAnchor(panelPopup.transform);
        widget.leftAnchor.absolute = 0;
        widget.rightAnchor.absolute = 0;
        // Stretches the popup over PanelPopup, with the top edge inset by 100 units.
        widget.topAnchor.absolute = -100;
        widget.bottomAnchor.absolute = 0;

        // active result UI on the lobby
        LobbyController.Instance.ActiveResultUI();

        // result
        Singleton<GameManager>.Instance.UserDataRP.rpExp.Value += resultData.IncExp;

        // Order of these checks fixes the order in which the reward popups appear.
        if (0 < resultData.TakeGiftbox)
        {
            listOnReward.Add(new OnReward(OnRewardGiftbox));
        }

        if (0 < resultData.IncLevel)
        {
            listOnReward.Add(new OnReward(OnRewardLevelUp));
        }

        if (0 < resultData.ListUnlockMusic.Count)
        {
            listOnReward.Add(new OnReward(OnRewardUnlockMusic));
        }

        // Runs before the score display so the ad-shown flag can already be set when the ribbon
        // buttons are built.
        TryShowInterstitialAds();

        ShowResultInfo();

        // With rewards pending, the chain of ShowReward calls ends in PostProcReward(1.0f);
        // without any, post-processing runs at once with 3.
        if (0 < listOnReward.Count)
        {
            ShowReward();
        }
        else
        {
            PostProcReward(3);
        }

        // Stops MIDI playback of the finished song before the score is sent for ranking.
        Singleton<MidiController>.Instance.stop();
        RequestScoreGetRank();
    }

    void InitAdsRx()
    {
        // Filters on AdsRxKey so reward videos started from other screens grant nothing here; a
        // success adds one jewel and rebuilds the ribbon. AddTo ties each subscription's lifetime
        // to this GameObject.
        AdsRxManager.Instance.rpSuccessedRewardVideo.Subscribe(v =>
        {
            if (v == AdsRxKey)
            {
                Singleton<GameManager>.Instance.UserDataRP.rpJewel.Value += 1;
                UpdateUI_RibbonButton();
            }
        }).AddTo(this);

        // A failed video still rebuilds the ribbon, which turns the video button back on if
        // another ad is ready.
        AdsRxManager.Instance.rpFailedRewardVideo.Subscribe(v =>
        {
            if (v == AdsRxKey)
            {
                UpdateUI_RibbonButton();
            }
        }).AddTo(this);
    }

    /// <summary>
    /// Sends the score anonymously or with the game center identity; only the second path returns a
    /// best rank and a flag code to keep.
    /// </summary>
    void RequestScoreGetRank()
    {
        bool connectGameCenter = Singleton<GameManager>.Instance.IsConnectGameCenter;
        if (false == connectGameCenter)
        {
            Singleton<ServerApiManager>.Instance.SendScoreNotUseGamecenter(
                gameObject,
                resultData,
                (bool bSuccessed, HttpStatusCode httpStatusCode, long myRankNo, long allRankCount) =>
                {
                    if (bSuccessed)
                    {
                        // No best rank is known on the anonymous path, so -1 is passed.
                        UpdateRank(myRankNo, allRankCount, -1);
                    }
                }
            );
        }
        else
        {
            // Converts the speed multiplier to an integer percentage, e.g. 1.25f gives 125;
            // rounding absorbs float error such as 114.9999 for 1.15f.
            int gameSpeed = (int)Math.Round(resultData.musicData.gameSpeed * 100.0f);
            Singleton<ServerApiManager>.Instance.SendScore(
                gameObject,
                resultData,
                Singleton<GameManager>.Instance.GameCenterID,
                Singleton<GameManager>.Instance.GameCenterNickName,
                gameSpeed,
                false, //loser
                Singleton<GameManager>.Instance.UserData.flagCode,
                (bool bSuccessed, HttpStatusCode httpStatusCode, string flagCode, long myRankNo, long allRankCount, long myBestRankNo) =>
                {
                    if (bSuccessed)
                    {
                        Singleton<GameManager>.Instance.UserData.flagCode = flagCode;
                        Singleton<GameManager>.Instance.SaveUserData();
                        // UpdateRank reads the stored lastPlayRank before the next line overwrites
                        // it, so the change shown is against the previous best rank.
                        UpdateRank(myRankNo, allRankCount, myBestRankNo);

                        // 이전 랭킹정보를 전역 데이터에 저장. 랭킹표시에서 변화량을 표시하기 위함.
                        resultData.musicData.lastPlayRank = myBestRankNo;

                        MusicData musicData = Singleton<MusicDataManager>.Instance.GetMusicData(resultData.musicData.id);
                        Singleton<GameManager>.Instance.SaveUserData();
                    }
                }
            );
        }
    }

    /// <summary>
    /// Last rank change: positive means the rank number fell, that is, the player moved up.
    /// </summary>
    long diffRank = 0;
    long myBestRankNo = 0;
    /// <summary>
    /// Fills the rank row as "rank / total", with the total in a grey NGUI colour tag that [-]
    /// closes, plus a coloured change arrow.
    /// </summary>
    void UpdateRank(long myRankNo, long allRankCount, long myBestRankNo)
    {
        // #43029.
        labelRankValue.text = String.Format("{0}[D0D0D0] / {1}[-]", myRankNo.ToString("N0"), allRankCount.ToString("N0"));

        // 이전 랭킹에 대한 현재 랭킹 차이.
        resultData.musicData.lastPlayRank = Math.Min(resultData.musicData.lastPlayRank, allRankCount);
        // Example: previous rank 100 and new rank 120 give -20, shown red with the down icon; with
        // no previous rank, 1,000 players and rank 250 give +750 in green.
        if (0 < resultData.musicData.lastPlayRank)
        {
            diffRank = resultData.musicData.lastPlayRank - myRankNo;
        }
        else
        {
            diffRank = allRankCount - myRankNo;
        }

        if (0 == diffRank)
        {
            // 처음이거나 이전랭킹이 없거나 변화가 없다.
            labelRankVariance.gameObject.SetActive(false);
        }
        else
        {
            // #43060.
            labelRankVariance.gameObject.SetActive(true);
            // The arrow sprite must carry a TweenPosition; the from and to points set which way it
            // moves for each direction.
            TweenPosition tween = spriteRankVariance.GetComponent<TweenPosition>();
            if (0 > diffRank)
            {
                // 내려갔다. 빨강.
                labelRankVariance.text = diffRank.ToString("N0");
                labelRankVariance.color = new Color32(242, 125, 127, 255);    // f27d7f
                spriteRankVariance.spriteName = "icon_down_imag";
                tween.from = new Vector3(-21, -5, 0);
                tween.to = new Vector3(-21, 5, 0);
            }
            else
            {
                // 올라갔다. 녹색.
                labelRankVariance.text = "+" + diffRank.ToString("N0");
                labelRankVariance.color = new Color32(86, 209, 116, 255);    // 56d174
                spriteRankVariance.spriteName = "icon_up_imag";
                tween.from = new Vector3(-21, 5, 0);
                tween.to = new Vector3(-21, -5, 0);
            }
        }
        // The rank row is shown even when no change label is.
        objectRank.SetActive(true);
    }

    // Update is called once per frame
    protected override void Update()
    {
        // Back key only acts when this popup is the topmost one in listBasePopup. CancelInvoke
        // first means repeated presses leave one pending lobby transition, fired after
        // appearDuration.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            int popupCount = listBasePopup.Count;
            if (0 < popupCount && this == listBasePopup[popupCount - 1])
            {
                this.CancelInvoke("OnClickGotoLobby");
                this.Invoke("OnClickGotoLobby", this.appearDuration);
            }
        }
    }

    public void SetResultData(ResultData resultData)
    {
        this.resultData = resultData;
    }

    /// <summary>
    /// Pauses the music while GameManager may show an interstitial for this result; the closed
    /// callback resumes it. The shown callback sets the flag that UpdateUI_RibbonButton reads.
    /// </summary>
    public void TryShowInterstitialAds()
    {
        Singleton<GameManager>.Instance.ShowInterstitialAds(resultData,
        () =>
        {
            // adShown
            shownInterstitialAds = true;
        },
        () =>
        {
            // closed
            Singleton<GameManager>.Instance.ResumeBGM();
        });

        Singleton<GameManager>.Instance.PauseBGM();
    }

    public override void ClosePopup()
    {
        base.ClosePopup();
    }

    /// <summary>
    /// Every exit path (lobby, retry that starts a game) closes through here, so the permission
    /// handler is always removed before the popup closes.
    /// </summary>
    public void OnClose()
    {
        PermissionsManager.ActionPermissionsRequestCompleted -= HandleActionPermissionsRequestCompleted;

        ClosePopup();
    }

    void ShowResultInfo()
    {

        // More than five stars switches to the numeric form, e.g. 7 shows "x7"; otherwise the
        // sprite row lights one sprite per star.
        if (5 < resultData.UnlockStar && null != objectStarsNum)
        {
            objectStars.SetActive(false);
            objectStarsNum.SetActive(true);
            labelStarsNum.text = "x" + resultData.UnlockStar.ToString();
        }
        else
        {
            objectStars.SetActive(true);
            objectStarsNum.SetActive(false);

            for (int i = 0; i < spriteStarOn.Length; i++)
            {
                spriteStarOn[i].enabled = i < resultData.UnlockStar;
            }
        }

        widgetNewBestBadge.gameObject.SetActive(false);
        labelBestScore.gameObject.SetActive(false);

        anchorBottomButtons.SetActive(false);


        labelAnimatorScore.ResetValue();
        // Everything in this callback runs only after the count-up ends, later than the
        // synchronous code below it.
        labelAnimatorScore.SetValue(resultData.Score, () =>
        {
            UpdateUI_RibbonButton();

            // Without replay only retry is shown; with replay and a retry2 button, retry2 and a
            // disabled replay button take its place.
            if (false == isEnableReplay)
            {
                buttonRetry.gameObject.SetActive(true);

                if (null != buttonRetry2)
                {
                    buttonRetry2.gameObject.SetActive(false);
                    buttonReplay.gameObject.SetActive(false);
                }
            }
            else if (null != buttonRetry2)
            {
                // 사라지는 걸 강조하기 위해 먼저 retry2 를 보이고 retry를 가린다.
                buttonRetry.gameObject.SetActive(false);
                buttonRetry2.gameObject.SetActive(true);
                buttonReplay.gameObject.SetActive(true);
                buttonReplay.isEnabled = false;
            }
            else
            {
                buttonRetry.gameObject.SetActive(true);
            }


            anchorBottomButtons.SetActive(true);

            // Slides the bottom bar in. When it stops and no reward popups are still queued, the
            // first-play guide alert may appear, so it never stacks with a reward popup.
            TweenPosition tweenHeader = anchorBottomButtons.GetComponent<TweenPosition>();
            if (null != tweenHeader)
            {

                tweenHeader.ResetToBeginning();
                tweenHeader.SetOnFinished(new EventDelegate(() =>
                {
                    if (0 >= listOnReward.Count)
                    {
                        ShowGameGuideAlertBoxIfNeed();
                    }
                }));
                tweenHeader.PlayForward();
            }
            // The best score is only raised here, after the count-up. The check further down
            // therefore still sees the old best: with a best of 8000 and a score of 9000, that
            // check hides the best label, and this one later shows the badge and stores 9000.
            if (resultData.musicData.bestScore < resultData.Score)
            {
                resultData.musicData.bestScore = resultData.Score;
                resultData.musicData.bestScoreGameSpeed = resultData.musicData.gameSpeed;

                widgetNewBestBadge.gameObject.SetActive(true);
                Singleton<AudioManager>.Instance.PlayEffectSound(AudioManager.RES_TYPE.NEW_BEST, 1, 1);
            }
        });

        if (true == resultData.PlayedBonusTime)
            resultData.musicData.playedBonusTime = true;

        // Adds only the new stars to the total: a previous best of 1 and 3 stars now add 2.
        if (resultData.musicData.bestStarCount < resultData.UnlockStar)
        {
            int incStarCount = Math.Max(0, (resultData.UnlockStar - resultData.musicData.bestStarCount));
            Singleton<GameManager>.Instance.UserData.totalStarCount += incStarCount;
            resultData.musicData.bestStarCount = resultData.UnlockStar;

            Singleton<MusicDataManager>.Instance.UpdatePerfectStarCount();
        }

        if (resultData.musicData.bestScore < resultData.Score)
        {
            labelBestScore.gameObject.SetActive(false);
        }
        else
        {
            // A best of zero means no earlier score, so no best label is shown.
            if (0 < resultData.musicData.bestScore)
            {
                labelBestScore.gameObject.SetActive(true);
                labelBestScore.text = Localization.Get("Best Score") + " " + resultData.musicData.bestScore.ToString("N0");
            }
        }

        // Spreads the coin effect over about 500 ms of 50 ms ticks. Example: 200 coins at scale 1
        // give a unit of 20 and 10 ticks; 5 coins give a unit that clamps to 1 and 5 ticks.
        if (0 < resultData.BonusCoin)
        {
            float interval = 50f;
            ulong bonusCoinTemp = (ulong)(resultData.BonusCoin * Singleton<GameManager>.Instance.ScaleReward);
            ulong incUnit = (ulong)(bonusCoinTemp / (500.0f / interval));
            incUnit = Math.Max(1, incUnit);

            int count = Math.Max(1, (int)(bonusCoinTemp / incUnit));
            disposableBonusCoin = Observable.Interval(TimeSpan.FromMilliseconds(interval)).Subscribe(v =>
            {
                // Every tick before the last passes 0 and the last passes the whole amount, so the
                // coin total is handed over once.
                TopWidget.Instance.MakeBonusCoin(labelAnimatorScore.transform, new Vector3(UnityEngine.Random.Range(-200, 200), UnityEngine.Random.Range(-200, 50), 0), 1 < count ? 0 : (int)(bonusCoinTemp));
                count--;
                if (0 >= count)
                {
                    // The subscription disposes itself from inside its own callback once the last
                    // coin is spawned.
                    disposableBonusCoin.Dispose();
                    disposableBonusCoin = null;
                }
            }).AddTo(this);

        }


        // Counted before the guide check runs after the bottom-bar slide, so a first play reaches
        // that check with playCount 1.
        resultData.musicData.playCount++;
        if (Singleton<GameManager>.Instance.UserDataRP.rpBestScore.Value < resultData.Score)
        {
            Singleton<GameManager>.Instance.UserDataRP.rpBestScore.Value = resultData.Score;
        }
        Singleton<GameManager>.Instance.UserDataRP.rpPlayGameCount.Value++;
        Singleton<GameManager>.Instance.UserDataRP.rpTakeGiftboxCount.Value += resultData.TakeGiftbox;
        Singleton<GameManager>.Instance.UserDataRP.rpCumulativeScore.Value += resultData.Score;
    }

    void EnableReplayButton(double seconds)
    {
        Observable.Timer(TimeSpan.FromSeconds(seconds)).Subscribe(_ =>
        {
        }).AddTo(this);
    }

    /// <summary>
    /// Shows a one-time guide after a short first play (PlayTime under 20) with fast single notes
    /// (under 0.25 s). The user-data flag is set before the alert opens, so it appears once per
    /// saved profile.
    /// </summary>
    void ShowGameGuideAlertBoxIfNeed()
    {
        if (null == resultData ||
            null == resultData.musicData ||
            null == resultData.analysisInfo)
        {
            return;
        }

        if (20 > resultData.PlayTime &&
            0.25 > resultData.analysisInfo.fSingleNoteSecs &&
            1 >= resultData.musicData.playCount &&
            false == Singleton<GameManager>.Instance.UserData.openGameResultAlertGuide)
        {
            Singleton<GameManager>.Instance.UserData.openGameResultAlertGuide = true;
            Singleton<PopupManager>.Instance.ShowAlertPopup(gameObject, Localization.Get("alert_msg_game_result_guide01"), null, true);
        }
    }

    /// <summary>
    /// Set when an interstitial is shown, and cleared by the next ribbon rebuild that uses it.
    /// </summary>
    bool shownInterstitialAds;

    /// <summary>
    /// Rebuilds the ribbon: hides all its buttons, gathers the ones that apply, shuffles them and
    /// slides in at most two. Returns early if any of the first three buttons is missing.
    /// </summary>
    void UpdateUI_RibbonButton()
    {
        if (null == buttonFirstPurchase || null == buttonAddFavorite || null == buttonVideoReward)
            return;

        buttonFirstPurchase.gameObject.SetActive(false);
        buttonAddFavorite.gameObject.SetActive(false);
        buttonVideoReward.gameObject.SetActive(false);
        buttonSubscriptionGuide1.gameObject.SetActive(false);
        buttonSubscriptionGuide2.gameObject.SetActive(false);
        ButtonContinuePlayReward.gameObject.SetActive(false);

        List<UIButton> listButton = new List<UIButton>();

        // 첫구매 유무
        if (0 >= Singleton<GameManager>.Instance.UserDataRP.rpPurchaseJewelCount.Value &&
            !Singleton<GameManager>.Instance.UserDataRP.rpSubscription.Value)
        {
            listButton.Add(buttonFirstPurchase);
        }

        // 광고 준비
        if (Singleton<AdsRxManager>.Instance.IsRewardVideoReady())
        {
            // Re-enables the video button, which OnClickVideoReward disables while an ad plays.
            buttonVideoReward.isEnabled = true;
            listButton.Add(buttonVideoReward);
        }

        // 즐겨찾기
        if (!resultData.musicData.GetFavorite())
        {
            listButton.Add(buttonAddFavorite);
        }

        if (!Singleton<GameManager>.Instance.UserData.subscription)
        {
            listButton.Add(buttonSubscriptionGuide1);
        }

        listButton = Util.ShuffleList<UIButton>(listButton);

        // 이미 인터레스티얼 광고가 이전에 실행되었다면 구독광고를 리스트에서 삭제하고
        // 두번째 슬롯에 사용에 사용한다.
        if (shownInterstitialAds)
        {
            listButton.RemoveAll(data =>
            {
                return data == buttonSubscriptionGuide1;
            }
            );
            shownInterstitialAds = false;
            listButton.Insert(0, buttonSubscriptionGuide2);
        }

        // 2개 출력된다.
        for (int i = 0; i < Math.Min(2, listButton.Count); ++i)
        {
            UIButton button = listButton[i];
            button.gameObject.SetActive(true);
            TweenPosition tweenPos = button.GetComponent<TweenPosition>();
            tweenPos.ResetToBeginning();
            tweenPos.from = new Vector3(-720, 46 - (i * (92)), 0);
            tweenPos.to = new Vector3(0, 46 - (i * (92)), 0);
            tweenPos.duration = 0.3f;
            tweenPos.delay = i * this.appearDuration;
            tweenPos.PlayForward();
        }
    }

    /// <summary>
    /// Rebuilds the ribbon after the jewel popup closes, so the first-purchase button goes once a
    /// purchase exists.
    /// </summary>
    public void OnClickFirstPurchase()
    {
        JewelPopup jewelPopup = Singleton<PopupManager>.Instance.ShowJewelPopup(gameObject);
        jewelPopup.onClosedPopup = (basePopup) =>
        {
            UpdateUI_RibbonButton();
        };
    }

    public void OnClickAddFavorite()
    {
        resultData.musicData.SetFavorite(true);
        UpdateUI_RibbonButton();
    }

    /// <summary>
    /// Checks the network first; the button is disabled while the ad plays and comes back when
    /// InitAdsRx's success or failure handler rebuilds the ribbon.
    /// </summary>
    public void OnClickVideoReward()
    {
        if (false == NetworkReachability.IsNetworkAvailable())
        {
            Singleton<PopupManager>.Instance.ShowAlertPopup(gameObject, Localization.Get("alert_msg_network_not_available"), null, true);                     // @lang 4.1.0
            return;
        }

        if (Singleton<AdsRxManager>.Instance.IsRewardVideoReady())
        {
            buttonVideoReward.isEnabled = false;
            AdsRxManager.Instance.ShowAds(AdsRxKey);
        }
        else
        {
            Singleton<PopupManager>.Instance.ShowAlertPopup(gameObject, Localization.Get("alert_msg_advertising_not_ready"), null, true);
        }
    }

    /// <summary>
    /// Opens the same jewel popup as first purchase and refreshes the ribbon on close.
    /// </summary>
    public void OnClickSubscriptionGuide()
    {
        JewelPopup jewelPopup = Singleton<PopupManager>.Instance.ShowJewelPopup(gameObject);
        jewelPopup.onClosedPopup = (basePopup) =>
        {
            UpdateUI_RibbonButton();
        };
    }

    /// <summary>
    /// Tag that links ShowAds calls to the success and failure notifications filtered in InitAdsRx.
    /// </summary>
    const string AdsRxKey = "result_game_take_jewel";

    // show ranking
    public void OnClickRankListPopup()
    {
        // if not connect to the game center, then send result.
        if (false == Singleton<GameManager>.Instance.IsConnectGameCenter)
        {
            // If the connection or the score submission fails, no ranking popup opens.
            Singleton<GameManager>.Instance.ConnectGameCenter(
                (connect) =>
                {
                    if (connect && true == Singleton<GameManager>.Instance.IsConnectGameCenter)
                    {
                        int gameSpeed = (int)Math.Round(resultData.musicData.gameSpeed * 100.0f);
                        Singleton<ServerApiManager>.Instance.SendScore(
                            gameObject,
                            resultData,
                            Singleton<GameManager>.Instance.GameCenterID,
                            Singleton<GameManager>.Instance.GameCenterNickName,
                            gameSpeed,
                            false, //loser
                            Singleton<GameManager>.Instance.UserData.flagCode,
                            (bool bSuccessed, HttpStatusCode httpStatusCode, string flagCode, long myRankNo, long allRankCount, long myBestRankNo) =>
                            {
                                if (bSuccessed)
                                {
                                    // 이전 랭킹정보를 전역 데이터에 저장. 랭킹표시에서 변화량을 표시하기 위함.
                                    Singleton<GameManager>.Instance.UserData.flagCode = flagCode;
                                    resultData.musicData.lastPlayRank = myBestRankNo;
                                    Singleton<GameManager>.Instance.SaveUserData();

                                    // Calling itself again now takes the connected branch and
                                    // opens the ranking list.
                                    OnClickRankListPopup();
                                }
                            }
                        );

                    }
                }
            );
        }
        else
        {
            Singleton<PopupManager>.Instance.ShowRankListPopup(gameObject, resultData.musicData);
        }
    }

    /// <summary>
    /// Disabling the button stops repeated taps. Fades out over 0.2 s, switches the lobby UI,
    /// closes this popup, then fades back in; a TransitionTexture must exist in the scene.
    /// </summary>
    public void OnClickGotoLobby()
    {
        if (null != buttonGotoLobby)
            buttonGotoLobby.enabled = false;

        var transition = FindObjectOfType<TransitionTexture>();
        transition.ShowTransition(0.2f, () =>
        {
            LobbyController.Instance.ActiveLobbyUI();

            OnClose();
            transition.HideTransition(0.2f, null);
        });
    }

    /// <summary>
    /// Retry buttons stay disabled while the ready popup is open; they come back if the player
    /// cancels, and the popup closes only once a game starts.
    /// </summary>
    public void OnClickRetryGame()
    {
        if (null != buttonRetry)
            buttonRetry.enabled = false;
        if (null != buttonRetry2)
            buttonRetry2.enabled = false;

        var gameReadyPopup = Singleton<PopupManager>.Instance.ShowGameReadyPopup(resultData.musicData, null);
        if (null != gameReadyPopup)
        {
            gameReadyPopup.onStartGame = (startGame, midiAnalysisInfo) =>
            {
                if (startGame)
                {
                    OnClose();
                }
                else
                {
                    if (null != buttonRetry)
                        buttonRetry.enabled = true;
                    if (null != buttonRetry2)
                        buttonRetry2.enabled = true;
                }
            };
        }
    }

    public void OnClickReplay()
    {
    }

    /// <summary>
    /// Screenshot kept for sharing; only the Android share callback destroys it.
    /// </summary>
    Texture2D captureTexture2D;
    /// <summary>
    /// Without storage permission, the button is disabled and a request is made;
    /// HandleActionPermissionsRequestCompleted calls this method again once it is granted.
    /// </summary>
    public void OnClickShareResult()
    {
        bool isGranted = PermissionsManager.IsPermissionGranted(AN_Permission.WRITE_EXTERNAL_STORAGE);
        if (false == isGranted)
        {
            buttonShare.isEnabled = false;
            Singleton<PermissionsManager>.Instance.RequestPermissions(
                AN_Permission.WRITE_EXTERNAL_STORAGE
                );
            return;
        }

        // capture
        captureTexture2D = Util.TakeScreenShot(Camera.main);

        if (RuntimePlatform.Android == Application.platform)
        {
            buttonShare.isEnabled = false;
            // Closes any indicator left from an earlier share before opening a new one.
            if (null != indicatorPopupShare)
            {
                indicatorPopupShare.Close();
                indicatorPopupShare = null;
            }
            indicatorPopupShare = Singleton<PopupManager>.Instance.ShowIndicatorPopup(gameObject);
            // Subscribed before the intent starts; the callback removes itself so repeated shares
            // do not stack handlers.
            AndroidSocialGate.OnShareIntentCallback += OnShareIntentCallbackForAndroid;
            AndroidSocialGate.StartShareIntent(
                Localization.Get("Brag"),
                Localization.Get("message_share_game_result_screen"),
                captureTexture2D,
                ""
            );
        }
        else if (RuntimePlatform.IPhonePlayer == Application.platform)
        {
            buttonShare.isEnabled = false;
            if (null != indicatorPopupShare)
            {
                indicatorPopupShare.Close();
                indicatorPopupShare = null;
            }
            indicatorPopupShare = Singleton<PopupManager>.Instance.ShowIndicatorPopup(gameObject);

            UM_ShareUtility.ShareMedia(
                Localization.Get("Brag"),
                Localization.Get("message_share_game_result_screen"),
                captureTexture2D
            );
            // No share result is awaited on iOS; after one second the button and indicator are
            // restored.
            Observable.Timer(TimeSpan.FromSeconds(1)).Subscribe(_ =>
            {
                buttonShare.isEnabled = true;
                if (null != indicatorPopupShare)
                {
                    indicatorPopupShare.Close();
                    indicatorPopupShare = null;
                }
            }).AddTo(this);
        }

    }

    IndicatorPopup indicatorPopupShare;

    /// <summary>
    /// Fires for any permission result while the popup is open: it re-enables the share button,
    /// checks storage permission again, and either shows a toast or retries the share.
    /// </summary>
    void HandleActionPermissionsRequestCompleted(AN_GrantPermissionsResult res)
    {
        buttonShare.isEnabled = true;
        foreach (KeyValuePair<AN_Permission, AN_PermissionState> pair in res.RequestedPermissionsState)
        {
        }

        bool isGranted = PermissionsManager.IsPermissionGranted(AN_Permission.WRITE_EXTERNAL_STORAGE);
        if (false == isGranted)
        {
            ToastMessage.ShowToastMessage(Localization.Get("message_need_permission_storage_share"), 2);
            return;
        }

        OnClickShareResult();
    }

    /// <summary>
    /// Ends an Android share: closes the indicator, unsubscribes, re-enables the button and frees
    /// the screenshot texture.
    /// </summary>
    void OnShareIntentCallbackForAndroid(bool posted, string rawData)
    {
        if (null != indicatorPopupShare)
        {
            indicatorPopupShare.Close();
            indicatorPopupShare = null;
        }
        AndroidSocialGate.OnShareIntentCallback -= OnShareIntentCallbackForAndroid;
        buttonShare.isEnabled = true;

        if (null != captureTexture2D)
        {
            Destroy(captureTexture2D);
            captureTexture2D = null;
        }
    }


    /// <summary>
    /// Removes the step before running it, so the ShowReward call made from that popup's close
    /// callback sees the next step and the chain ends in PostProcReward.
    /// </summary>
    void ShowReward()
    {
        if (0 < listOnReward.Count)
        {
            OnReward onReward = listOnReward[0];
            listOnReward.Remove(onReward);

            // Invoke anc After The onReward do ShowRewaer() again.
            onReward();
        }
        else
        {
            PostProcReward(1.0f);
        }
    }

    /// <summary>
    /// Offers a store review after a level-up to a level that is a multiple of 3 (level 6 yes,
    /// level 7 no) when no review was given; Yes marks the review as done and grants 10 discs. Then
    /// it saves and submits leaderboard scores.
    /// </summary>
    void PostProcReward(float timeReplayButtonTime)
    {
        EnableReplayButton(timeReplayButtonTime);

        if (!Singleton<GameManager>.Instance.UserData.doAppReview &&
            0 < resultData.IncLevel)
        {
            if (0 == Singleton<GameManager>.Instance.UserData.level % 3)
            {
                Singleton<PopupManager>.Instance.ShowAlertPopup(null, Localization.Get("alert_msg_notice_review_in_store"),
                new PopupManager.ButtonData[] {
                        new PopupManager.ButtonData(Localization.Get("No"),	//@lang 4.0
                                                    (alertBox) =>
                                                    {
                                                    },
                                                    null),
                        new PopupManager.ButtonData(Localization.Get("Yes"),	//@lang 4.0
                                                    (alertBox) =>
                                                    {
                                                        string strAppURL = string.Format("market://details?id={0}", "com.veldaza.tunespiano");
                                                        Application.OpenURL(strAppURL);

                                                        Singleton<GameManager>.Instance.UserData.doAppReview = true;
                                                        Singleton<GameManager>.Instance.UserDataRP.rpDisc.Value += 10ul;
                                                    },
                                                    "btn_notice-bg03")
                }, true);
            }
        }


        Singleton<GameManager>.Instance.SaveUserData();

        // 점수 차트 갱신을 위한 score 전송
        Singleton<GameManager>.Instance.SumitLeaderBoardScores(false, null);
    }

    // ==== 보상 획득 ==== //
    void OnRewardGiftbox()
    {
        // Closing each reward popup moves the chain to the next reward.
        var giftBoxPopup = Singleton<PopupManager>.Instance.ShowGiftBoxPopup(gameObject, resultData);
        giftBoxPopup.onClosedPopup = (basePopup) =>
        {
            ShowReward();
        };
    }

    void OnRewardLevelUp()
    {
        var levelupPopup = Singleton<PopupManager>.Instance.ShowLevelupPopup(gameObject, resultData);
        levelupPopup.onClosedPopup = (basePopup) =>
        {
            ShowReward();
        };
    }

    void OnRewardUnlockMusic()
    {
        var popup = Singleton<PopupManager>.Instance.ShowUnlockMusicPopup(gameObject, resultData);
        popup.onClosedPopup = (basePopup) =>
        {
            // ShowReward runs first so the remaining rewards and the post-processing still happen;
            // then unlock or play actions leave for the lobby.
            ShowReward();
            if (popup.CloseAction == CellBase.Action.GameReady ||
            popup.CloseAction == CellBase.Action.UnlockCoin ||
            popup.CloseAction == CellBase.Action.UnlockJewel ||
            popup.CloseAction == CellBase.Action.UnlockAds)
            {
                OnClickGotoLobby();
            }
        };
    }
}
