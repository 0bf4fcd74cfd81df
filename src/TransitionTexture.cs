/*
 * Drives a shader value named _EffectAmount on a UITexture over time to show or hide a screen
 * cover. Show raises it from 0 to 1 and enables the texture and the collider. Hide lowers it from
 * 1 to 0 and disables both at the end. The captured variant covers the screen with a screenshot at
 * 1, calls the callback, then eases down to 0 and destroys the screenshot. Each runs as an
 * EveryUpdate subscription kept in a field, and the old subscription is disposed before a new one
 * starts. Show and the captured variant share that field and timer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UniRx;
using UnityEngine;

public class TransitionTexture : MonoBehaviour
{
    public delegate void OnFinishTransition();

    /// <summary>
    /// シェーダーが差し込まれているNGUIのUITexture
    /// </summary>
    public UITexture textureTarget;

    /// <summary>
    /// 当たり判定
    /// </summary>
    public BoxCollider boxCollider;

    /// <summary>
    /// Show and captured-show share this handle, so starting either one disposes the other's
    /// running subscription.
    /// </summary>
    private IDisposable disposableShowTransition = null;

    private IDisposable disposableHideTransition = null;

    private float timeShowTransition;
    private float timeHideTransition;

    // Use this for initialization
    void Start()
    {
        if (null == textureTarget)
        {
            textureTarget = GetComponentInChildren<UITexture>();
        }

        if (null == boxCollider)
        {
            boxCollider = GetComponent<BoxCollider>();
        }
    }

    /// <summary>
    /// 画面を開くトランジション
    /// </summary>
    public void ShowTransition(float interval, OnFinishTransition onFinishTransition)
    {
        if (null == textureTarget || null == boxCollider)
        {
            return;
        }

        if (null != disposableShowTransition)
        {
            disposableShowTransition.Dispose();
            disposableShowTransition = null;
        }

        // a hide still running would hide the cover when it ends
        if (null != disposableHideTransition)
        {
            disposableHideTransition.Dispose();
            disposableHideTransition = null;
        }

        this.timeShowTransition = 0;

        textureTarget.enabled = true;

        boxCollider.enabled = true;

        this.disposableShowTransition = Observable.EveryUpdate().Subscribe(_ =>
            {
                this.timeShowTransition += Time.deltaTime;

                // The amount is elapsed time divided by interval, capped at 1. For interval 0.5,
                // after 0.2 seconds it is 0.4. With an interval of 0, any positive elapsed time
                // gives 1 on the first frame.
                float effectAmount = Mathf.Min(1f, this.timeShowTransition / interval);

                if (null != textureTarget)
                {
                    // Exceptions from the material or panel are discarded, so the timer still
                    // reaches its end.
                    try
                    {
                        if (null != textureTarget.material)
                        {
                            textureTarget.material.SetFloat("_EffectAmount", effectAmount);
                        }
                        if (null != textureTarget.panel)
                        {
                            textureTarget.panel.RebuildAllDrawCalls();
                        }
                    }
                    catch (Exception) {}
                }

                // The subscription disposes itself before the callback runs, so the callback may
                // start another transition.
                if (1f <= effectAmount)
                {
                    this.disposableShowTransition.Dispose();
                    this.disposableShowTransition = null;

                    if (null != onFinishTransition)
                    {
                        
                        onFinishTransition();

                    }
                }
            });
    }

    /// <summary>
    /// 画面を閉じるトランジション
    /// </summary>
    public void HideTransition(float interval, OnFinishTransition onFinishTransition)
    {
        if (null == textureTarget)
        {
            return;
        }

        if (null != disposableHideTransition)
        {
            disposableHideTransition.Dispose();
            disposableHideTransition = null;
        }

        this.timeHideTransition = 0;

        this.disposableHideTransition = Observable.EveryUpdate().Subscribe(_ =>
            {
                // Any exception, including one thrown by onFinishTransition, is discarded.
                try
                {
                    this.timeHideTransition += Time.deltaTime;

                    float effectAmount = Mathf.Min(1f, this.timeHideTransition / interval);

                    if (null != textureTarget.material)
                    {
                        // Inverted ramp: 0.2 seconds into a 0.5 interval, the shader receives 0.6.
                        textureTarget.material.SetFloat("_EffectAmount", (1f - effectAmount));
                    }
                    if (null != textureTarget.panel)
                    {
                        textureTarget.panel.RebuildAllDrawCalls();
                    }
                    if (1f <= effectAmount)
                    {
                        this.disposableHideTransition.Dispose();
                        this.disposableHideTransition = null;

                        textureTarget.enabled = false;
                        boxCollider.enabled = false;

                        if (null != onFinishTransition)
                        {
                            onFinishTransition();
                        }
                    }
                }
                catch (Exception) {}
            });
    }

    /// <summary>
    /// 画面を開くトランジション（スクリーンショットのテクスチャを使う）
    /// </summary>
    public void ShowCapturedTransition(float interval, OnFinishTransition onFinishTransition)
    {
        if (null == textureTarget)
        {
            return;
        }

        // The coroutine disposes any running show subscription. The timer counts only from its
        // final stage, not during its waits.
        this.timeShowTransition = 0;

        if (null != disposableHideTransition)
        {
            disposableHideTransition.Dispose();
            disposableHideTransition = null;
        }

        textureTarget.enabled = true;

        boxCollider.enabled = true;

        textureTarget.mainTexture = Util.TakeScreenShot(Camera.main);

        StartCoroutine(InternalShowCapturedTransition(interval, onFinishTransition));
    }

     /// <summary>
    /// Internals the show captured transition.
    /// </summary>
    /// <returns>The show captured transition.</returns>
    /// <param name="interval">Interval.</param>
    /// <param name="onFinishTransition">On finish transition.</param>
    private IEnumerator InternalShowCapturedTransition(float interval, OnFinishTransition onFinishTransition)
    {
        if (null != this.disposableShowTransition)
        {
            this.disposableShowTransition.Dispose();
            this.disposableShowTransition = null;
        }

        // Order: a short wait, a full cover with the screenshot, the callback, another short wait,
        // then the ease-out.
        yield return new WaitForSeconds(0.01f);

        textureTarget.material.SetFloat("_EffectAmount", 1);
        textureTarget.panel.RebuildAllDrawCalls();
        
        if (null != onFinishTransition)
        {
            onFinishTransition();
        }

        yield return new WaitForSeconds(0.01f);

        this.disposableShowTransition = Observable.EveryUpdate().Subscribe(_ =>
            {
                this.timeShowTransition += Time.deltaTime;

                float effectAmount = Mathf.Min(1f, this.timeShowTransition / interval);

                 // cos(amount * pi / 2) falls from 1 to 0: about 0.71 halfway through, slow at
                 // first and faster near the end.
                 textureTarget.material.SetFloat("_EffectAmount", Mathf.Cos(effectAmount * Mathf.PI / 2));
                 textureTarget.panel.RebuildAllDrawCalls();

                if (1f <= effectAmount)
                {
                    this.disposableShowTransition.Dispose();
                    this.disposableShowTransition = null;

                     // The screenshot texture is destroyed and the reference cleared once the
                     // ease-out ends.
                     Destroy(textureTarget.mainTexture);
                     textureTarget.mainTexture = null;

                    textureTarget.enabled = false;
                    boxCollider.enabled = false;
                }
            }); 
    }
}
