/*
 * Drives the pre-game popup for one song. SetArgment resolves the MusicData and starts a preview;
 * the preview's analysis callback enables the tile toggles, refreshes the labels and fetches the
 * player's rank. Start loads the saved toggle, speed and key settings into the controls and starts
 * the spectrum bars. Label refreshes go through UpdateUI, which waits on a short timer and then
 * calls LateUpdateUI; that runs MIDI analysis off the main thread and writes tile counts back on
 * it. Speed and key changes update musicData and MidiController and recompute the difficulty
 * needle and score multiplier, and ClosePopup reports through onStartGame whether a game was
 * started.
 */
using System;
using System.IO;
using UnityEngine;
using UniRx;
using LitJson;

public class GameReadyPopup : TunesPianoBasePopup
{
    public UIWidget widgetBox = null;
    public UIWidget widgetTopAnchor = null;
    public UIWidget widgetBottomAnchor = null;
    public UIWidget widgetBottomAnchorFailed = null;

    public UILabel labelLoadFailed = null;
    public UILabel labelMusicTitle = null;
    public UILabel labelMusicDuration = null;
    public UIInput inputMusicTitle = null;

    public UILabel labelRankValue = null;
    public UILabel labelRankVariance = null;
    public UISprite spriteRankVariance = null;
    public UILabel labelBestScoreValue = null;
    public UILabel labelStarValue = null;
    public UILabel labelSpeedValue = null;

    public UILabel labelTrack = null;
    public UILabel labelBeats = null;
    public UILabel labelBPM = null;
    public UILabel labelKey = null;

    public GameObject objectDifficult = null;
    public GameObject objectNeedle = null;
    public GameObject objectMusicKey = null;
    public UISlider sliderMusicKey = null;
    public UILabel labelSliderMusicKey = null;

    public UIButton buttonRankPopup = null;
    public GameObject toggleOption = null;
    public GameObject toggleOptionIndicator = null;

    public UILabel labelTotalTiles = null;

    public UIToggle toggleLong = null;
    public UIToggle toggleSlide = null;
    public UIToggle toggleDouble = null;
    public UIToggle toggleRepeat = null;
    public UIToggle toggleSpin = null;

    public UILabel labelLongCount = null;
    public UILabel labelSlideCount = null;
    public UILabel labelDoubleCount = null;
    public UILabel labelRepeatCount = null;
    public UILabel labelSpinCount = null;

    public UISlider sliderGameSpeed = null;
    public UIButton buttonGameStart = null;
    public UIButton buttonGameStartSubscription = null;
    public UILabel labelGameSpeed = null;
    public UILabel labelScoreScale1 = null;
    public UILabel labelScoreScale2 = null;

    public UISprite[] spriteSpectrum = null;

    public UIButton buttonFreeDisc = null;
    public UIButton buttonPremium = null;
    public UILabel labelPremiumValue = null;
    public UILabel labelFree7DaysValue = null;

    /// <summary>
    /// Song shown by the popup; set in SetArgment and read by nearly every other method, including
    /// Start, ClosePopup and the slider handlers.
    /// </summary>
    private MusicData musicData = null;
    /// <summary>
    /// Set by ShowCantPlayMusic once the song is rejected; the popup then shows the failed layout
    /// instead of the normal bottom area.
    /// </summary>
    private bool cantPlayMusic = false;
    /// <summary>
    /// Becomes true only in the preview callback. LateUpdateUI returns early until then, because
    /// the MidiController analysis it reads is not ready before that point.
    /// </summary>
    private bool isPlayPreview = false;

    /// <summary>
    /// Receives whether a game was started and the full-option analysis; ClosePopup invokes it
    /// exactly once as the popup closes.
    /// </summary>
    public delegate void OnStartGame(bool startGame, MidiAnalysisInfo midiAnalysisInfo);
    public OnStartGame onStartGame = null;
    /// <summary>
    /// Stays false unless OnGameStart's payment succeeds or OnSubscriptionGameStart runs, so
    /// closing by any other path reports no game start.
    /// </summary>
    private bool gameStartCallbackParam = false;

    /// <summary>
    /// Pending timer that UpdateUI schedules; it is kept so a newer UpdateUI call can cancel it and
    /// only the latest request reaches LateUpdateUI.
    /// </summary>
    private IDisposable disposableLateUpdateUI = null;
    /// <summary>
    /// Analysed single-note spacing in seconds. It is written by the preview callback and by the
    /// background analysis, and it drives the difficulty needle; 0 means no usable value, and
    /// UpdateGameScoreScale then falls back to the game speed.
    /// </summary>
    private float fSingleNoteSecs = 0f;

    private delegate void OnCallback();

    public GameObject objectTutorialGuide = null;

    /// <summary>
    /// Analysis made with every tile type enabled; its counts decide which toggles can be used, and
    /// it is passed to onStartGame on close.
    /// </summary>
    private MidiAnalysisInfo analysisInfoFullOption = null;

    /// <summary>
    /// Per-frame needle animation; it is disposed before a new one starts so that only one
    /// subscription rotates the needle at a time.
    /// </summary>
    private IDisposable disposableDifficult = null;

    public override void SetArgment(object objArg0, object objArg1, string strArg, PopupManager.OnCallback onCallback)
    {
        // Local, Server and Custom songs are fetched again by id from MusicDataManager so that the
        // popup edits the managed instance; other sources use the object passed in as it is.
        MusicData musicData = objArg0 as MusicData;
        if(SourceType.Local == musicData.sourceType || SourceType.Server == musicData.sourceType || SourceType.Custom == musicData.sourceType)
        {
            this.musicData = Singleton<MusicDataManager>.Instance.GetMusicData(musicData.id);
        }
        else
        {
            this.musicData = musicData;
        }

        bool cantPlayMusic = false;
        // When no MusicData is found, MusicData.Empty() gives later code an object to read, the
        // failure layout is shown and the preview is never started.
        if(null == this.musicData)
        {
            this.musicData = MusicData.Empty();
            ShowCantPlayMusic("message_less_single_note_sec");
            return;
        }
        else if(null != this.musicData.midiFileInfo &&
           SourceType.Search == this.musicData.sourceType &&
           GameConfig.CONST_LIMIT_MIN_MUSIC_SECONDS > this.musicData.midiFileInfo.fTotalSecs)
        {
            // 검색해서 얻은 음악의 경우 10초 미만이면 사용 못하게
            cantPlayMusic = true;
            ShowCantPlayMusic("message_less10_seconds_cant_used");
            return;
        }

        // The indicator stays up until the rank request finishes at the end of the preview
        // callback, which is the only place that closes it.
        IndicatorPopup indicatorPopup =  Singleton<PopupManager>.Instance.ShowIndicatorPopup(this.gameObject);
        // The callback delivers two analyses: one with all tile options enabled, which drives the
        // toggles, and one with the current settings, which supplies the single-note spacing. A
        // null current analysis leaves fSingleNoteSecs at 0.
        Singleton<MusicDataManager>.Instance.PlayPreview(this.musicData, 0.3f, cantPlayMusic, delegate(MidiAnalysisInfo analysisInfoFullOption, MidiAnalysisInfo analysisInfo)
        {
            this.analysisInfoFullOption = analysisInfoFullOption;

            this.isPlayPreview = true;

            this.fSingleNoteSecs = (null == analysisInfo ? 0f : (float)analysisInfo.fSingleNoteSecs);
            // A spacing shorter than the base popup's appearDuration marks the song unplayable,
            // but the rest of the callback still runs and fills the labels.
            if(this.appearDuration > this.fSingleNoteSecs)
            {
                ShowCantPlayMusic("message_less_single_note_sec");
            }

            // A tile type whose full-option count is 0 gets a locked, greyed toggle; for example,
            // nSpinCnt == 0 disables toggleSpin.
            if(null != analysisInfoFullOption)
            {
                EnableToggle(this.toggleDouble, 0 < analysisInfoFullOption.nDoubleCnt);
                EnableToggle(this.toggleLong, 0 < analysisInfoFullOption.nLongCnt);
                EnableToggle(this.toggleSlide, 0 < analysisInfoFullOption.nSlideCnt);
                EnableToggle(this.toggleRepeat, 0 < analysisInfoFullOption.nRepeatCnt);
                EnableToggle(this.toggleSpin, 0 < analysisInfoFullOption.nSpinCnt);
            }

            UpdateUI(false);


            // A search result gets its file hash filled in here before the rank lookup below sends
            // musicData to the server.
            if(SourceType.Search == this.musicData.sourceType)
            {
                Singleton<MusicDataManager>.Instance.FillMusicFileMd5Hash(this.musicData);
            }

            this.UpdateUserRank(delegate()
            {
                if(null != indicatorPopup)
                {
                    indicatorPopup.ClosePopup();
                }
            });
        });
    }

    public override void Start()
    {
        // Start reads this.musicData, so it depends on SetArgment having already set it.
        base.Start();

        this.toggleLong.value   = Singleton<GameManager>.Instance.UserDataRP.rpEnableLong.Value;
        this.toggleSlide.value  = Singleton<GameManager>.Instance.UserDataRP.rpEnableSlide.Value;
        this.toggleDouble.value = Singleton<GameManager>.Instance.UserDataRP.rpEnableDouble.Value;
        this.toggleRepeat.value = Singleton<GameManager>.Instance.UserDataRP.rpEnableRepeat.Value;
        this.toggleSpin.value   = Singleton<GameManager>.Instance.UserDataRP.rpEnableSpin.Value;

        // 게임 스피드를 슬라이더 값으로 변경
        float fGameSpeedValue = this.musicData.gameSpeed;
        fGameSpeedValue -= 0.5f;
        fGameSpeedValue -= (0.5f < fGameSpeedValue) ? (fGameSpeedValue - 0.5f)/2f : 0f;
        this.sliderGameSpeed.value = fGameSpeedValue;

        this.sliderGameSpeed.onDragFinished = new UIProgressBar.OnDragFinished(this.OnSliderGameSpeedDragFinished);

        if(null != this.sliderMusicKey)
        {
            // Maps a key shift in the range −12..12 onto slider 0..1; for example, −12 → 0, 0 →
            // 0.5 and +12 → 1.
            float fMusicKeyValue = this.musicData.musicKey;
            fMusicKeyValue = (fMusicKeyValue + 12f) / 24f;
            this.sliderMusicKey.value  = fMusicKeyValue;
            this.sliderMusicKey.onDragFinished = new UIProgressBar.OnDragFinished(this.OnSliderMusicKeyDragFinished);
        }

        this.inputMusicTitle.characterLimit = GameConfig.CONST_MAX_LENGTH_DOWNLOAD_MUSIC_TITLE;

        // The score scale is computed before UpdateUI, so the score labels show a value even while
        // the analysis that sets fSingleNoteSecs is still pending.
        this.UpdateGameScoreScale();
        this.UpdateUI(false);

        this.InitAudioOutdata();
        this.CheckTutorial();

        this.checkPremiumMember();
    }

    /// <summary>
    /// Reacts to the stored subscription flag and hides both buttons whenever it turns true.
    /// Nothing here shows them again when the flag turns false.
    /// </summary>
    private void checkPremiumMember()
    {
        // 프리미엄 정기구독 구매 시
        Singleton<GameManager>.Instance.UserDataRP.rpSubscription.Subscribe(v =>
            {
                if (v)
                {
                    this.buttonFreeDisc.gameObject.SetActive(false);
                    this.buttonPremium.gameObject.SetActive(false);
                }
            }
        );
    }

    private void InitAudioOutdata()
    {
        // Without spectrum sprites there is nothing to draw, and no polling is started.
        if(null == this.spriteSpectrum)
        {
            return;
        }

        // clear
        for(int i=0; i<this.spriteSpectrum.Length; i++)
        {
            this.spriteSpectrum[i].height = 0;
        }

        // 256 FFT bins are shared among the bars. fStep = 256 / bar count, capped at 1, so with 16
        // bars each bar i reads bin i; only with more than 256 bars do neighbouring bars share
        // bins.
        float[] spectrum = new float[256];

        float fStep = (float)spectrum.Length / (float)spriteSpectrum.Length;
        fStep = Mathf.Min(1f, fStep);

        // Samples the listener spectrum every 50 ms for as long as this component lives, because
        // AddTo(this) ties the subscription to the popup.
        Observable.Interval(TimeSpan.FromMilliseconds(50f)).Subscribe(v =>
        {
            AudioListener.GetSpectrumData(spectrum, 0, FFTWindow.Rectangular);
            for(int i=0; i<spriteSpectrum.Length; i++)
            {
                // Height is 160 × magnitude, capped at 80, and never drops more than 5 below the
                // previous height. For example, a magnitude of 0.25 gives 40; if the bar was at 60
                // it falls only to 55 this tick.
                int nHeight = (int)(80f * spectrum[(int)(fStep*i)] * 2f);
                nHeight = Math.Min(80, nHeight);
                nHeight = Math.Max(nHeight, spriteSpectrum[i].height - 5);
                spriteSpectrum[i].height = nHeight;
            }
        }).AddTo(this);
    }

    private void CheckTutorial()
    {
        // The guide is shown only while the user data says the game-ready tutorial has not been
        // opened.
        if(false == Singleton<GameManager>.Instance.UserData.openTutorialGameReady)
        {
            if(null != this.objectTutorialGuide)
            {
                this.objectTutorialGuide.SetActive(true);
            }

            // 팝업 Position 움직인이 끝났을 때
            TweenPosition tp = widgetBox.GetComponent<TweenPosition>();
            if(null != tp)
            {
                tp.SetOnFinished(new EventDelegate(() =>
                    {
                        if(null != TutorialController.Instance)
                        {
                            // The guide widget is looked up by name in the scene; the tutorial
                            // page is anchored to whatever this finds.
                            GameObject objectGuideWidget = GameObject.Find("MusicInfoGuideWidget");
                            TutorialController.Instance.ShowTutorialPage(
                                null, TutorialController.Page.PageGameReady01, 
                                objectGuideWidget, false);
                        }
                }));
            }
        }
    }

    public override void ClosePopup()
    {
        // The preview is stopped first, then an edited title is saved, then onStartGame fires; the
        // base close comes last.
        Singleton<MusicDataManager>.Instance.StopPreview(this.musicData);

        // Only a title that differs from the stored one is committed, so leaving the field
        // untouched writes nothing.
        if(musicData.GetTitle() != this.inputMusicTitle.value)
        {
            this.OnSumitInputTitle();
        }

        if(null != this.onStartGame)
        {
            this.onStartGame(this.gameStartCallbackParam, this.analysisInfoFullOption);
        }

        base.ClosePopup();
    }

    public void OnClose()
    {
        this.ClosePopup();
    }

    private void ShowCantPlayMusic(string localizeKey)
    {
        // All the failure-layout changes below depend on these widgets being assigned; only
        // objectMusicKey and labelLoadFailed are checked for null.
        this.cantPlayMusic = true;

        // 높이 조정
        widgetBox.height = 650;

        widgetBottomAnchor.gameObject.SetActive(false);
        widgetBottomAnchorFailed.gameObject.SetActive(true);

        if( null != this.objectMusicKey )
        {
            this.objectMusicKey.gameObject.SetActive(false);
        }

        if(null != this.labelLoadFailed)
        {
            // The message is chosen by setting the localization key on the label rather than its
            // text.
            UILocalize localize = this.labelLoadFailed.GetComponent<UILocalize>();
            localize.key = localizeKey;
        }
    }

    private void UpdateUI(bool changeTileOption)
    {
        // Unknown sources show a fallback title when the title is null or empty. Local, Server and
        // Custom sources show their title as it is. Any other source moves the label left and
        // shows the input field so the title can be renamed.
        if(SourceType.Unknown == this.musicData.sourceType)
        {
            this.labelMusicTitle.transform.localPosition = new Vector3(0, 13, 0);

            string title = this.musicData.GetTitle();
            if(null == title || 0 >= title.Length)
            {
                title = "Unknown";
            }
            this.labelMusicTitle.text = title;
            this.inputMusicTitle.value = title;
            this.inputMusicTitle.gameObject.SetActive(false);
        }
        else if(SourceType.Local == this.musicData.sourceType || 
                SourceType.Server == this.musicData.sourceType ||
                SourceType.Custom == this.musicData.sourceType)
        {
            this.labelMusicTitle.transform.localPosition = new Vector3(0, 13, 0);

            string title = this.musicData.GetTitle();
            this.labelMusicTitle.text = title;
            this.inputMusicTitle.value = title;
            this.inputMusicTitle.gameObject.SetActive(false);
        }
        else
        {
            this.labelMusicTitle.transform.localPosition = new Vector3(-35, 13, 0);

            string title = this.musicData.GetTitle();
            this.labelMusicTitle.text = title;
            this.inputMusicTitle.value = title;
            this.inputMusicTitle.gameObject.SetActive(true);
        }

        // The rank text is cleared here; the server rank request fills it in later through
        // UpdateUserRank.
        if(null != this.labelRankValue)
        {
            this.labelRankValue.text = string.Empty;
            this.labelRankVariance.gameObject.SetActive(false);
        }

        // A best score above 0 shows the locally stored score, stars and speed. Otherwise "No
        // Record" is shown and the star and speed labels are hidden. A server rank result can
        // overwrite these values later.
        if(0 < this.musicData.bestScore)
        {
            this.labelBestScoreValue.text = this.musicData.bestScore.ToString("N0");

            this.labelStarValue.gameObject.SetActive(true);
            this.labelStarValue.text = string.Format("x {0}", this.musicData.bestStarCount.ToString());
            this.labelStarValue.overflowWidth = 0;
            this.labelStarValue.maxLineCount = 1;
            this.labelStarValue.overflowMethod = UILabel.Overflow.ResizeFreely;

            this.labelSpeedValue.gameObject.SetActive(true);
            this.labelSpeedValue.text = string.Format("SPEED x {0}", this.musicData.bestScoreGameSpeed.ToString("N2"));
        }
        else
        {
            this.labelBestScoreValue.text = Localization.Get("No Record");

            this.labelStarValue.gameObject.SetActive(false);
            this.labelSpeedValue.gameObject.SetActive(false);
        }

        // 프리미엄 서비스 구독여부에 따라 Button 선택
        bool subscription = Singleton<GameManager>.Instance.UserDataRP.rpSubscription.Value;
        if (!subscription)      // 구독을 하지 않았을 때
        {
            buttonGameStart.gameObject.SetActive(true);
            buttonGameStartSubscription.gameObject.SetActive(false);

            // 프리미엄 서비스 무료 혜택을 사용했는지 여부 확인
            bool use = Singleton<GameManager>.Instance.UserDataRP.rpUseFreeTrial.Value;
            // Whether the free trial has been used decides if the extra line is shown and where
            // the premium label sits: y 15 with the line shown, y 0 without it.
            if (use)
            {
                // 이미 사용한 경우
                this.labelFree7DaysValue.gameObject.SetActive(true);
                this.labelPremiumValue.transform.localPosition = new Vector3(-48, 15, 0);
            }
            else 
            {
                // 무료 혜택을 사용하지 안했을 때
                this.labelFree7DaysValue.gameObject.SetActive(false);
                this.labelPremiumValue.transform.localPosition = new Vector3(-48, 0, 0);
            }
        }
        else                    // 구독을 하였을 때
        {
            buttonGameStart.gameObject.SetActive(false);
            buttonGameStartSubscription.gameObject.SetActive(true);
        }


        // Cancelling any pending timer means several quick UpdateUI calls lead to a single
        // LateUpdateUI. That call uses the changeTileOption value of the most recent request.
        if(null != this.disposableLateUpdateUI)
        {
            this.disposableLateUpdateUI.Dispose();
            this.disposableLateUpdateUI = null;
        }

        this.disposableLateUpdateUI = Observable.Timer(TimeSpan.FromSeconds(0.1f)).Subscribe(_ =>
        {
            this.LateUpdateUI(changeTileOption);
            this.disposableLateUpdateUI = null;
        });
    }

    private void EnableToggle(UIToggle toggle, bool enable)
    {
        // Turning off the collider is what blocks taps on the toggle; the rest only changes its
        // look. The toggle must have children named Checkmark, Background and LabelText.
        BoxCollider boxCollider = toggle.GetComponent<BoxCollider>();
        if(null != boxCollider)
        {
            boxCollider.enabled = enable;
        }

        UISprite spriteCheckmark = toggle.transform.Find("Checkmark").GetComponent<UISprite>();
        spriteCheckmark.enabled = enable;

        UISprite spriteBackground = toggle.transform.Find("Background").GetComponent<UISprite>();
        spriteBackground.color = (enable ? new Color(0.72f, 0.93f, 1f, 1f) : new Color(0.5f, 0.5f, 0.5f, 1f));

        UILabel labelText = toggle.transform.Find("LabelText").GetComponent<UILabel>();
        labelText.color = (enable ? Color.white : new Color(0.67f, 0.67f, 0.67f, 1f));
    }

    private void LateUpdateUI(bool changeTileOption)
    {
        // An active indicator means an analysis is already running, so a second one is not started
        // while the options are hidden.
        if(this.toggleOptionIndicator.activeSelf ||
           null == this.musicData)
        {
            return;
        }

        // 음악 분석 완료 되었는지 플래그 체크
        if(false == this.isPlayPreview)
        {
            return;
        }

        // midiFileInfo에 음악 길이 적용
        this.LateUpdateUI_MidiFileInfo();
            
        {
            // The stream is only checked for availability here and closed once the analysis
            // finishes; a null stream skips the analysis entirely.
            Stream stream = Singleton<MusicDataManager>.Instance.GetMusicDataStream(this.musicData);
            if(null == stream)
            {
                return;
            }

            MidiAnalysisInfo analysisInfo = null;
            MidiController midiController = Singleton<MidiController>.Instance;
        
            // Hiding the options and showing the indicator also acts as the busy flag that the
            // guard at the top of this method checks.
            this.toggleOption.SetActive(false);
            this.toggleOptionIndicator.SetActive(true);
            // Runs on a background thread. With changeTileOption the MIDI is analysed again using
            // the current toggles. Without it, the latest result is only read. A failed new
            // analysis leaves analysisInfo null.
            IObservable<UniRx.Unit> stateAnalysis = Observable.Start(()=>
            {
                if(changeTileOption)
                {
                    if(midiController.analysis(toggleDouble.value, toggleLong.value, toggleSlide.value, toggleRepeat.value, toggleSpin.value))
                    {
                        analysisInfo = midiController.getAnalysisInfo();
                        this.fSingleNoteSecs = (float)analysisInfo.fSingleNoteSecs;
                    }
                }
                else
                {
                    analysisInfo = midiController.getAnalysisInfo();
                    this.fSingleNoteSecs = (float)analysisInfo.fSingleNoteSecs;
                }
            });

            // Results are applied on the main thread. A null analysis skips only the count labels;
            // the stream is still closed and the options are restored either way.
            Observable.WhenAll(stateAnalysis).ObserveOnMainThread().Subscribe(_ =>
            {
                if(null != analysisInfo)
                {
                    // 개수 갱신
                    this.labelLongCount.text    = "LONG\n"   + analysisInfo.nLongCnt.ToString();
                    this.labelSlideCount.text   = "SLIDE\n"  + analysisInfo.nSlideCnt.ToString();
                    this.labelDoubleCount.text  = "DOUBLE\n" + analysisInfo.nDoubleCnt.ToString();
                    this.labelRepeatCount.text  = "REPEAT\n" + analysisInfo.nRepeatCnt.ToString();
                    this.labelSpinCount.text    = "SPIN\n"   + analysisInfo.nSpinCnt.ToString();

                    if(null != this.labelTotalTiles)
                    {
                        this.labelTotalTiles.text = "TILES : " + analysisInfo.nTotalCnt.ToString("N0");
                    }
                }

                stream.Close();

                this.toggleOption.SetActive(true);
                // The scale tween is reset before it plays, so the options pop in again each time
                // an analysis finishes.
                TweenScale tweenScale = this.toggleOption.GetComponent<TweenScale>();
                tweenScale.ResetToBeginning();
                tweenScale.PlayForward();
                this.toggleOptionIndicator.SetActive(false);

                this.LateUpdateUI_MidiFileInfo();

                // Recomputes the needle and score scale with the fSingleNoteSecs the background
                // analysis just wrote.
                this.UpdateGameScoreScale();
            }).AddTo(this);
        }
    }

    private void LateUpdateUI_MidiFileInfo()
    {
        // Nothing is updated when the song has no MIDI file info.
        MidiFileInfo midiFileInfo = this.musicData.midiFileInfo;
        if(null != midiFileInfo)
        {
            // 음악 길이
            this.labelMusicDuration.text = string.Format("({0})", Util.SecondToTimeString((int)midiFileInfo.fTotalSecs));

            // 트랙
            this.labelTrack.text = midiFileInfo.nTracks.ToString();

            // 비트
            string strBeatChange = string.Empty;
            // An nBeatCnt above 1 means the time signature changes, so a localized note is added
            // after the first signature.
            if(1 < midiFileInfo.nBeatCnt)
            {
                strBeatChange = string.Format("({0})", Localization.Get("Change beat"));
            }
            this.labelBeats.text = midiFileInfo.nBeat1.ToString() + "/" + midiFileInfo.nBeat2.ToString() + strBeatChange;

            // BPM
            if(midiFileInfo.nBPMMin == midiFileInfo.nBPMMax)
            {
                this.labelBPM.text = midiFileInfo.nBPM.ToString();
            }
            else
            {
                this.labelBPM.text = midiFileInfo.nBPM.ToString() + "(" + 
                                     midiFileInfo.nBPMMin.ToString() + "~" + midiFileInfo.nBPMMax.ToString() + ")";
            }

            // Key
            if(null != this.labelKey)
            {
                string strKey = Singleton<MidiController>.Instance.getKeyString();
                // Flats and sharps in the key name become superscript label markup; for example,
                // Eb becomes E[sup]♭[/sup].
                strKey = strKey.Replace("b", "[sup]♭[/sup]");
                strKey = strKey.Replace("#", "[sup]♯[/sup]");

                this.labelKey.text = strKey + " " + (midiFileInfo.bMajor ? Localization.Get("MajorKey"): Localization.Get("MinorKey"));
            }
        }
    }


    private void UpdateGameScoreScale()
    {
        float fGameSpeed = musicData.gameSpeed;
        float fGameScale = 1f;
        if(0f < this.fSingleNoteSecs &&
           null != this.objectNeedle)
        {
            if(null != this.disposableDifficult)
            {
                this.disposableDifficult.Dispose();
                this.disposableDifficult = null;
            }

            // 게이지 바늘의 최소/최대 값
            const float fMinNoteSecs = GameConfig.CONST_GAME_DIFFICULT_MIN_PRINT_SPEED;
            const float fMaxNoteSecs = GameConfig.CONST_GAME_DIFFICULT_MAX_PRINT_SPEED;
            const float fMidValue = fMaxNoteSecs - fMinNoteSecs;

            // Single-note spacing divided by game speed, clamped to the printable range; a higher
            // speed shortens the spacing and raises the difficulty.
            float fNoteSecValue = Mathf.Min(fMaxNoteSecs, Mathf.Max(fMinNoteSecs, this.fSingleNoteSecs / fGameSpeed));

            // 게이지 바늘 설정
            float prevSliderValue = (objectNeedle.transform.rotation.eulerAngles.z -360f) % 360f;
            // Maps the clamped spacing to 1 at the minimum and 0 at the maximum, then cubes it, so
            // most of the needle's swing happens near the short-spacing end; for example, 0.8
            // cubed is 0.512.
            float targetSliderValue = 1f - ((fNoteSecValue-fMinNoteSecs) / fMidValue);
            targetSliderValue = Mathf.Pow(targetSliderValue, 3);

            float interval = 0.15f;
            float timeSum = 0;

            // Moves the needle from the previous angle to target × −180 degrees over 0.15 s. On
            // the last frame, timeSum is clamped to the interval so the needle lands exactly on
            // the target before the subscription disposes itself.
            disposableDifficult = Observable.EveryUpdate().Subscribe(_ =>
            {
                timeSum += Time.deltaTime;
                if (timeSum >= interval)
                {
                    timeSum = interval;
                    disposableDifficult.Dispose ();
                    disposableDifficult = null;
                }
                    
                float progress = timeSum / interval;
                float zAngle = Mathf.Lerp(prevSliderValue, (targetSliderValue * -180), progress);
                Vector3 rotationVector = new Vector3(0,0,zAngle);
                objectNeedle.transform.rotation = Quaternion.Euler( rotationVector );
            });

            // Uses the same curve as the speed slider: 0.5 + t + max(0, t − 0.5). This gives 0.5
            // at t = 0, 1.0 at t = 0.5 and 2.0 at t = 1; t = 0.512 gives 1.024.
            fGameScale = 0.5f+targetSliderValue + Mathf.Max(0f, targetSliderValue - 0.5f);

            // 1/20 으로 반올림
            fGameScale = Mathf.Round(fGameScale * 20f) / 20f;
        }
        else
        {
            // Without an analysed spacing or a needle object, the score multiplier simply equals
            // the game speed.
            fGameScale = fGameSpeed;
        }

        // The chosen multiplier is stored in the user's reactive settings, and both score labels
        // show it with two decimals.
        Singleton<GameManager>.Instance.UserDataRP.rpGameDifficult.Value = fGameScale;

        if(null != this.labelScoreScale1)
        {
            this.labelScoreScale1.text = "SCORE x " + fGameScale.ToString("N2");
            this.labelScoreScale2.text = this.labelScoreScale1.text;
        }
    }

    private void UpdateUserRank(OnCallback onCallback)
    {
        // 게임센터에 연동하지 않은 상태로 최초 곡 선택시
        string deviceKey;
        // The Game Center ID is sent when connected; otherwise a fixed key string goes with the
        // request.
        if (Singleton<GameManager>.Instance.IsConnectGameCenter)
        {
            deviceKey = Singleton<GameManager>.Instance.GameCenterID;
        }
        else
        {
            deviceKey = "A";
        }

        // 내 랭킹 조회
        Singleton<ServerApiManager>.Instance.SendGetMyRanking(this.gameObject, musicData, deviceKey, 
            delegate(bool bSuccessed, System.Net.HttpStatusCode httpStatusCode, string skey, long myRankNo, long allRankCount, RankScore myRankScore)
        {
            // The rank display is updated before the caller's callback runs, which in SetArgment
            // closes the loading indicator.
            this.UpdateUserRank(bSuccessed, httpStatusCode, myRankNo, allRankCount, myRankScore);
            if(null != onCallback)
            {
                onCallback();
            }
        });
    }

    private void UpdateUserRank(bool existRankInfo, System.Net.HttpStatusCode httpStatusCode, long myRankNo, long allRankCount, RankScore myRankScore)
    {
        if(existRankInfo)
        {
            // A rank of 0 or below is shown as "-", for example "- / 1,234".
            this.labelRankValue.text = string.Format("{0} / {1}", (0L < myRankNo ? myRankNo.ToString("N0") : "-"), allRankCount.ToString("N0"));
        
            // 순위 변화량 표시 ( 지난 랭킹 - 이번 랭킹)
            long changeRank = 0;

            // 한번도 플레이하지 않았거니 글로벌 리더보드에 순위가 업을 경우 순위 변화량 Text는 비활성화
            this.musicData.lastPlayRank = Math.Min(this.musicData.lastPlayRank, allRankCount);
            if(0 < this.musicData.lastPlayRank && 0 < myRankNo)
            {
                changeRank = this.musicData.lastPlayRank - myRankNo;
            }

            if(0 == changeRank)
            {
                this.labelRankVariance.gameObject.SetActive(false);
            }
            else
            {
                this.labelRankVariance.gameObject.SetActive(true);

                // A negative change means the rank number grew; N0 formatting keeps the minus
                // sign, and the label turns red with the down icon.
                if(0 > changeRank)
                {
                    this.labelRankVariance.text = changeRank.ToString("N0");
                    this.labelRankVariance.color = new Color32(242, 125, 127, 255);

                    this.spriteRankVariance.spriteName = "icon_down_imag";
                }
                else
                {
                    this.labelRankVariance.text = "+" + changeRank.ToString("N0");
                    this.labelRankVariance.color = new Color32(86, 209, 116, 255);

                    this.spriteRankVariance.spriteName = "icon_up_imag";
                }
            }

            // Server best-score data replaces the local values. speedPercent is divided by 100, so
            // 150 shows as SPEED x 1.50.
            if(null != myRankScore)
            {
                this.labelBestScoreValue.text = (0 < myRankScore.score ? myRankScore.score.ToString("N0") : Localization.Get("No Record"));
                this.labelStarValue.text = string.Format("x {0}", myRankScore.starCount.ToString());

                this.labelStarValue.overflowWidth = 0;
                this.labelStarValue.maxLineCount = 1;
                this.labelStarValue.overflowMethod = UILabel.Overflow.ResizeFreely;

                this.labelSpeedValue.text = string.Format("SPEED x {0}", (myRankScore.speedPercent / 100f).ToString("N2"));
            }
        }
        else if(null != this.labelRankValue)
        {
            this.labelRankValue.text = "-";
        }
    }


    public void OnSumitInputTitle()
    {
        this.musicData.SetTitle(this.inputMusicTitle.value);
    }

    public void OnChangeInputTitle()
    {
    }

    public void OnValueChangeMusicKey(UISlider slide)
    {
        // Converts the slider back to a whole-semitone shift in −12..12; for example, slider 0.6
        // gives 14.4 − 12 = 2.4, which rounds to 2. The shift is applied to both musicData and
        // MidiController.
        float fOrgValue = slide.value * 24f - 12f;
        fOrgValue = Mathf.Round(fOrgValue);
        this.labelSliderMusicKey.text = fOrgValue.ToString();
        this.musicData.musicKey = (int)fOrgValue;

        Singleton<MidiController>.Instance.setKey(this.musicData.musicKey);

        // Key
        if(null != this.labelKey && null != this.musicData.midiFileInfo)
        {
            string strKey = Singleton<MidiController>.Instance.getKeyString();
            strKey = strKey.Replace("b", "[sup]♭[/sup]");
            strKey = strKey.Replace("#", "[sup]♯[/sup]");
            this.labelKey.text = strKey + " " + (this.musicData.midiFileInfo.bMajor ? Localization.Get("MajorKey"): Localization.Get("MinorKey"));
        }
    }

    private void OnSliderMusicKeyDragFinished()
    {
        // Snaps the slider to the rounded key in the label; for example, "2" gives (2 + 12)/24 ≈
        // 0.583.
        float value = float.Parse(this.labelSliderMusicKey.text);
        float fConvertValue = (value + 12f) / 24f;
        this.sliderMusicKey.value = fConvertValue;
    }

    public void OnValueChangeGameSpeed(UISlider slide)
    {
        // 슬라이더 절반 이후 구간은 2배로
        float fOrgValue = 0.5f + slide.value + Mathf.Max(0f, slide.value - 0.5f);

        // 1/20 으로 반올림
        fOrgValue = Mathf.Round(fOrgValue * 20f) / 20f;
        this.labelGameSpeed.text = fOrgValue.ToString("N2");
        this.musicData.gameSpeed = fOrgValue;

        this.UpdateGameScoreScale();

        // The rounded speed is passed to MidiController, so the preview plays at the chosen rate.
        Singleton<MidiController>.Instance.setPlaySpeed(this.musicData.gameSpeed);
    }

    private void OnSliderGameSpeedDragFinished()
    {
        // Snaps the slider to the rounded speed shown in the label, inverting the doubled upper
        // half; for example, "1.50" gives 1.0 and then 0.5 + 0.5/2 = 0.75.
        float value = float.Parse(this.labelGameSpeed.text);
        float fConvertValue = value - 0.5f;
        if(0.5f < fConvertValue)
        {
            // 2배 구간의 실제값에 따른 슬라이드 값 계산
            fConvertValue = 0.5f + Mathf.Max(0f, fConvertValue - 0.5f) / 2f;
        }
        this.sliderGameSpeed.value = fConvertValue;

        this.UpdateGameScoreScale();
    }

    public void OnToggleTileOption(UIToggle toggle)
    {
        // Each branch saves the toggle only when it differs from the stored setting, so a call
        // with an unchanged value does nothing. Switching a type off also shows a toast.
        bool bChange = false;
        if(toggle == toggleLong)
        {
            if(Singleton<GameManager>.Instance.UserDataRP.rpEnableLong.Value != toggleLong.value)
            {
                Singleton<GameManager>.Instance.UserDataRP.rpEnableLong.Value = toggleLong.value;
                bChange = true;

                if(false == toggle.value)
                {
                    // 롱타일 OFF 되었습니다.
                    ToastMessage.ShowToastMessage(Localization.Get("message_off_option_long_tile"), 2.0f);
                }
            }
        }
        else if(toggle == toggleSlide)
        {
            if(Singleton<GameManager>.Instance.UserDataRP.rpEnableSlide.Value != toggleSlide.value)
            {
                Singleton<GameManager>.Instance.UserDataRP.rpEnableSlide.Value = toggleSlide.value;
                bChange = true;

                if(false == toggle.value)
                {
                    // 슬라이드 타일 OFF 되었습니다.
                    ToastMessage.ShowToastMessage(Localization.Get("message_off_option_slide_tile"), 2.0f);
                }
            }
        }
        else if(toggle == toggleDouble)
        {
            if(Singleton<GameManager>.Instance.UserDataRP.rpEnableDouble.Value != toggleDouble.value)
            {
                Singleton<GameManager>.Instance.UserDataRP.rpEnableDouble.Value = toggleDouble.value;
                bChange = true;

                if(false == toggle.value)
                {
                    // 더블 타일 OFF 되었습니다.
                    ToastMessage.ShowToastMessage(Localization.Get("message_off_option_double_tile"), 2.0f);
                }
            }
        }
        else if(toggle == toggleRepeat)
        {
            if(Singleton<GameManager>.Instance.UserDataRP.rpEnableRepeat.Value != toggleRepeat.value)
            {
                Singleton<GameManager>.Instance.UserDataRP.rpEnableRepeat.Value = toggleRepeat.value;
                bChange = true;

                if(false == toggle.value)
                {
                    // 리피트 타일 OFF 되었습니다.
                    ToastMessage.ShowToastMessage(Localization.Get("message_off_option_repeat_tile"), 2.0f);
                }
            }
        }
        else if(toggle == toggleSpin)
        {
            if(Singleton<GameManager>.Instance.UserDataRP.rpEnableSpin.Value != toggleSpin.value)
            {
                Singleton<GameManager>.Instance.UserDataRP.rpEnableSpin.Value = toggleSpin.value;
                bChange = true;

                if(false == toggle.value)
                {
                    // 스핀 타일 OFF 되었습니다.
                    ToastMessage.ShowToastMessage(Localization.Get("message_off_option_spin_tile"), 2.0f);
                }
            }
        }

        // Only a real change triggers a new analysis, which runs through UpdateUI with
        // changeTileOption true.
        if(bChange)
        {
            UpdateUI(bChange);
        }
    }

    private const string AdsRxKey = "coin_free_charge_take_coin";

    private void InitAdsRx()
    {
        // Each call adds new subscriptions, which stay alive until the popup is destroyed.
        // Handlers react only to this popup's ad key.
        Singleton<AdsRxManager>.Instance.rpChangeStateRewardVideo.Subscribe(v =>
            {
                // 상태가 바뀔 때 호출 됨
            }
        ).AddTo(this);

        Singleton<AdsRxManager>.Instance.rpSuccessedRewardVideo.Subscribe(v =>
            {
                // A completed reward adds 2 discs and restarts the preview music that OnFreeCharge
                // stopped.
                if(AdsRxKey == v)
                {
                    // 디스크 증가 유저 데이터 반영
                    Singleton<GameManager>.Instance.UserDataRP.rpDisc.Value += 2;
                
                    // 음악 다시 재생
                    Singleton<MidiController>.Instance.playAllRepeat();
                }
            }
        ).AddTo(this);

        Singleton<AdsRxManager>.Instance.rpFailedRewardVideo.Subscribe(v =>
            {
                // 음악 다시 재생
                if(AdsRxKey == v)
                {
                    Singleton<MidiController>.Instance.playAllRepeat();
                }
            }
        ).AddTo(this);
    }

    public void OnFreeCharge()
    {
        // 네트워크에 접속되어 있지 않을 경우.
        if(false == NetworkReachability.IsNetworkAvailable())
        {
            Singleton<PopupManager>.Instance.ShowAlertPopup(this.gameObject, Localization.Get("alert_msg_network_not_available"), null, true);
            return;
        }
        
        // Ads 보상 비디오 광고에 대한 객체 플로우 이벤트 핸들러 등록
        if(Singleton<AdsRxManager>.Instance.IsRewardVideoReady())
        {
            this.InitAdsRx();

            // The music is stopped only when the ad actually starts showing; the reward and
            // failure handlers then restart it.
            if(Singleton<AdsRxManager>.Instance.ShowAds(AdsRxKey))
            {
                // 게임 플레이 음악 일시 중지
                Singleton<MidiController>.Instance.stop();
            }
        }
        else
        {
            // 광고 불러오기 실패
            Singleton<PopupManager>.Instance.ShowAlertPopup(this.gameObject, Localization.Get("alert_msg_advertising_not_ready"), null, true);
        }
    }

    public void OnPremiumService()
    {
        // The preview is stopped while the disc popup is open and restarted from its close
        // callback.
        Singleton<MidiController>.Instance.stop();

        DiscPopup discPopup = Singleton<PopupManager>.Instance.ShowDiscPopup(this.gameObject);

        discPopup.onClosedPopup = new BasePopup.OnClosedPopup(delegate(BasePopup basePopup){

            // 음악 다시 재생
            Singleton<MidiController>.Instance.playAllRepeat();

        });
    }

    public void OnGameStart()
    {
        // Disabling the button blocks a second tap while the payment of one disc is pending; it is
        // enabled again only if the payment fails.
        this.buttonGameStart.isEnabled = false;

        // disc 1개 소모
        Singleton<GameManager>.Instance.PayDisc(this.gameObject, 1, (success)=>
        {
            if(success)
            {
                this.gameStartCallbackParam = true;

                TransitionTexture transitionTexture = MonoBehaviour.FindObjectOfType<TransitionTexture>();
                // The game is started and this popup closed behind a 0.2 s transition.
                // gameStartCallbackParam is already true, so onStartGame reports the start.
                transitionTexture.ShowTransition(0.2f, delegate()
                {
                    LobbyController.Instance.PlayGame(this.musicData);
                    this.OnClose();

                    transitionTexture.HideTransition(0.2f, null);
                });
            }
            else
            {
                this.buttonGameStart.isEnabled = true;
            }
        });
    }
    
    public void OnSubscriptionGameStart()
    {
        // Subscribers start right away, with no disc payment and no transition.
        this.gameStartCallbackParam = true;

        LobbyController.Instance.PlayGame(this.musicData);
        this.OnClose();
    }

    public void OnClickLoadFailedOk()
    {
        this.OnClose();
    }

    public void OnClickRankListPopup()
    {
        if(Singleton<GameManager>.Instance.IsConnectGameCenter)
        {
            Singleton<PopupManager>.Instance.ShowRankListPopup(this.gameObject, this.musicData);
        }
        else
        {
            // The button stays disabled while the Game Center connection is attempted. After a
            // successful connect the rank list opens, and its rank callback refreshes this popup's
            // rank display.
            this.buttonRankPopup.isEnabled = false;
            Singleton<GameManager>.Instance.ConnectGameCenter(delegate(bool connect)
            {
                this.buttonRankPopup.isEnabled = true;
                if(connect && Singleton<GameManager>.Instance.IsConnectGameCenter)
                {
                    this.buttonRankPopup.SetState(UIButtonColor.State.Normal, true);
                    RankListPopup rankListPopup = Singleton<PopupManager>.Instance.ShowRankListPopup(this.gameObject, this.musicData);
                    rankListPopup.onReceiveUserRankInfo = delegate(bool existRankInfo, System.Net.HttpStatusCode httpStatusCode, long myRankNo, long allRankCount, RankScore myRankScore)
                    {
                        this.UpdateUserRank(existRankInfo, httpStatusCode, myRankNo, allRankCount, myRankScore);
                    };
                }
            }, null);
        }
    }
}
