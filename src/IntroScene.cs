/*
 * Plays two intro fades while the next scene loads in the background, and activates that scene
 * only when the second fade ends. Loading starts a tenth of a second after Start, with activation
 * held back. A per-frame subscription records load progress in the meantime.
 */
using System;
using UnityEngine;
using UniRx;
using UnityEngine.SceneManagement;

public class IntroScene : MonoBehaviour
{
    AsyncOperation asyncOperation = null;
    /// <summary>
    /// Starts at -0.1 so it differs from any real progress value, and the first frame's reading is
    /// always stored.
    /// </summary>
    float progressAsyncOperation = -0.1f;

    public UITexture textureBI;
    public UITexture textureHeadphone;

    void Start()
    {
        Invoke("Init", 0.1f);
    }

    void Init()
    {
        // With allowSceneActivation false, Unity holds progress at 0.9 and isDone stays false
        // until activation is allowed.
        asyncOperation = SceneManager.LoadSceneAsync(1);
        asyncOperation.allowSceneActivation = false;
        Observable.EveryUpdate().Subscribe((_) =>
        {
            if (false == asyncOperation.isDone && progressAsyncOperation != asyncOperation.progress)
                progressAsyncOperation = asyncOperation.progress;
        }).AddTo(this);
        FadeOutBI();
    }

    void FadeOutBI()
    {
        textureBI.gameObject.SetActive(true);
        TweenScale tweenScale = textureBI.GetComponent<TweenScale>();
        tweenScale.ResetToBeginning();
        tweenScale.PlayForward();
        TweenAlpha tweenAlpha = textureBI.GetComponent<TweenAlpha>();
        tweenAlpha.ResetToBeginning();
        // The headphone fade is chained to the end of textureBI's alpha tween, not its scale
        // tween.
        tweenAlpha.SetOnFinished(new EventDelegate(() => 
        {
            textureBI.gameObject.SetActive(false);
            FadeOutHeadPhone();
        }));
        tweenAlpha.PlayForward();
    }

    void FadeOutHeadPhone()
    {
        textureHeadphone.gameObject.SetActive(true);
        TweenAlpha tweenAlpha = textureHeadphone.GetComponent<TweenAlpha>();
        tweenAlpha.ResetToBeginning();
        tweenAlpha.SetOnFinished(new EventDelegate(() =>
        {
            asyncOperation.allowSceneActivation = true;
        }));
        tweenAlpha.PlayForward();
    }

    void OnLoadLevelProgressUpdate(float progress)
    {
    }
}
