/*
 * Boots the main scene. It sets the frame rate and audio, initializes the game singletons, and
 * waits for music data before fading out the splash panel. Once the splash is gone, an
 * unlock-music popup may appear. When that popup closes, or if none appears, a coroutine starts
 * that checks once per second for a moment to offer a rewarded video that doubles rewards. Ad
 * results arrive through AdsRxManager streams and go to the single pending onRewardFinish handler,
 * which the offer's Yes button sets.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UniRx;
using UnityEngine.Assertions;
using UnityEngine.SceneManagement;

public class GameScene : MonoBehaviour
{
    public UIPanel panelSplash;
    public TweenAlpha tweenAlphaSplash;

    private delegate void OnRewardFinish(bool onRewardFinish);
    private bool finishedRewardVideo = false;
    /// <summary>
    /// Holds at most one pending reward handler. The ad result subscriptions call it once and then
    /// clear it, so a later result under the same key finds null and does nothing.
    /// </summary>
    private OnRewardFinish onRewardFinish = null;

    private const string AdsRxKey = "unlock_music";

    private void Awake()
    {
        // The splash is forced visible here so that Start finds it active and plays the intro
        // sound.
        panelSplash.gameObject.SetActive(true);
    }

    // Use this for initialization
    void Start()
    {
		Application.targetFrameRate = 60;
        var config = AudioSettings.GetConfiguration();
        config.dspBufferSize = 16;
        config.numRealVoices = 32;
        config.numVirtualVoices = 64;
        // AudioSettings.Reset applies the changed configuration, including the 16-sample DSP
        // buffer, before the intro sound below is played.
        AudioSettings.Reset(config);
        
        int bufferLength;
        int numBuffers;
        AudioSettings.GetDSPBufferSize(out bufferLength, out numBuffers);

        Singleton<GameManager>.Instance.Init();
        Singleton<MidiPlayer>.Instance.Init();

        if (null != panelSplash && panelSplash.gameObject.activeSelf)
        {
            Singleton<AudioManager>.Instance.PlayEffectSound(AudioManager.RES_TYPE.INTRO);
        }

        Singleton<MusicDataManager>.Instance.Init((bool updateRCMD) =>
        {
            NGUITools.Broadcast("OnBroadcastInitGameManager");
            if (null != panelSplash)
            {
                tweenAlphaSplash.ResetToBeginning();
                // The completion handler is attached before PlayForward so it fires when this fade
                // ends. The splash object is destroyed first, and the popup check runs after it.
                tweenAlphaSplash.SetOnFinished(new EventDelegate(() =>
                {
                    Destroy(panelSplash.gameObject);
                    ShowUnlockMusicPopupIfNeed();
                }));
                tweenAlphaSplash.PlayForward();
            }
            else
            {
                ShowUnlockMusicPopupIfNeed();
            }
        });

        InitAdsRx();
    }

    private void InitAdsRx()
    {
        // Both subscriptions filter on AdsRxKey, so results for ads shown under other keys are
        // ignored. AddTo(this) disposes them when this component's GameObject is destroyed.
        Singleton<AdsRxManager>.Instance.rpSuccessedRewardVideo.Subscribe((string v) =>
        {
            if (v == AdsRxKey)
            {
                if (null != onRewardFinish)
                {
                    onRewardFinish(true);
                    onRewardFinish = null;
                }
            }
        }).AddTo(this);
        
        Singleton<AdsRxManager>.Instance.rpFailedRewardVideo.Subscribe((string v) =>
        {
            if (v == AdsRxKey)
            {
                if (null != onRewardFinish)
                {
                    onRewardFinish(false);
                    onRewardFinish = null;
                }
            }
        }).AddTo(this);
    }

    private void ShowUnlockMusicPopupIfNeed()
    {
        var unlockMusicPopup = Singleton<PopupManager>.Instance.ShowUnlockMusicPopupIfNeed();
        if (null != unlockMusicPopup)
        {
            // The double-reward loop starts only after the unlock popup has closed.
            unlockMusicPopup.onClosedPopup = (basePopup) =>
            {
                StartCoroutine(ShowDoubleRewardAds());
            };
        }
        else
        {
            StartCoroutine(ShowDoubleRewardAds());
        }
    }

    /// <summary>
    /// Offers the double-reward ad at most once per run. The loop ends for good on remove-ads or
    /// subscription, or right after the offer is shown. Any failing check skips the tick. tryCount
    /// grows only on ticks where every check passes, and it resets only when no ad is ready.
    /// Example: six passing ticks take tryCount from 1 to 6, and 5 &lt; 6 shows the offer, so at
    /// least six seconds pass.
    /// </summary>
    private IEnumerator ShowDoubleRewardAds()
    {
        int tryCount = 0;

        while (true)
        {
            yield return new WaitForSeconds(1f);

            if (true == Singleton<GameManager>.Instance.UserData.removeAds || true == Singleton<GameManager>.Instance.UserData.subscription)
                break;

            if (false == Singleton<GameManager>.Instance.UserData.openTutorialRecommand)
                continue;

            if (Singleton<GameManager>.Instance.Mode != GameMode.Lobby)
                continue;

            if (0 < BasePopup.listBasePopup.Count)
                continue;

            if (false == NetworkReachability.IsNetworkAvailable())
                continue;

            if (false == Singleton<AdsRxManager>.Instance.IsRewardVideoReady())
            {
                tryCount = 0;
                continue;
            }
            
            var tutorialPage = FindObjectOfType<TutorialPage>();
            if (null != tutorialPage)
                continue;

            tryCount++;
            if (5 < tryCount)
            {
                Singleton<PopupManager>.Instance.ShowAlertPopup(null, Localization.Get("alert_msg_watch_ads_double_reward"),
                new PopupManager.ButtonData[] {
                        new PopupManager.ButtonData(Localization.Get("No"),
                    (alertBox) => {
                    }, null),
                new PopupManager.ButtonData(Localization.Get("Yes"),
                    (alertBox) => {
                        // Readiness is checked again because it can change while the alert is
                        // open.
                        if (false == Singleton<AdsRxManager>.Instance.IsRewardVideoReady())
                        {
                            Singleton<PopupManager>.Instance.ShowAlertPopup(null, Localization.Get("alert_msg_advertising_not_ready"), null, true);
                        }
                        else
                        {
                            // The handler is stored before ShowAds so the success subscription can
                            // find it. On success it sets ScaleReward to 2 and shows a
                            // three-second toast; on failure it does nothing.
                            onRewardFinish = (bool onRewardSuccess) =>
                            {
                                if (onRewardSuccess)
                                {
                                    Singleton<GameManager>.Instance.ScaleReward = 2f;
                                    ToastMessage.ShowToastMessage(Localization.Get("message_watch_ads_double_reward"), 3f);
                                }
                            };
                            Singleton<AdsRxManager>.Instance.ShowAds(AdsRxKey);
                        }
                    }, "btn_notice-bg03" )}, true);
                break;
            }
        }
    }

    public void OnDetectedObscuredCheating()
    {
        // Each of these three handlers quits the application at once, with no save or message
        // first.
        Application.Quit();
    }

    public void OnDetectedSpeedHack()
    {
        Application.Quit();
    }

    public void OnDetectedTimeCheating()
    {
        Application.Quit();
    }
}
