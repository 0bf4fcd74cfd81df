/*
 * Shows one short message at a time. ShowToastMessage destroys any existing toast and instantiates
 * the ToastMessage prefab from Resources under the given parent, or under an object named
 * PanelToast. SetMessage fades the toast in and slides it up over 0.2 seconds. After interval
 * seconds it fades out and destroys itself. A static counter lifts each new toast's draw depth
 * above the previous one.
 */
using System;
using UniRx;
using UnityEngine;

/// <summary>
/// トーストメッセージ
/// </summary>
public class ToastMessage : MonoBehaviour
{
    public UISprite spriteBG;

    public UILabel labelMessage;

    private string message;

    /// <summary>
    /// Rises in every SetMessage and falls only when a fade-out finishes, so a toast destroyed
    /// early is never subtracted. The first toast draws at depths 10 and 11, the next at 20 and 21.
    /// </summary>
    private static int countToastMessageInstance = 0;

    /// <summary>
    /// トーストメッセージ表示
    /// </summary>
    /// <returns>The toast message.</returns>
    /// <param name="message">Message.</param>
    /// <param name="interval">Interval.</param>
    public static ToastMessage ShowToastMessage(string message, float interval = 2f)
    {
        return ToastMessage.ShowToastMessage(null,message,interval);
    }

    /// <summary>
    /// Shows the toast message.
    /// </summary>
    /// <returns>The toast message.</returns>
    /// <param name="parentGameObject">Parent game object.</param>
    /// <param name="message">Message.</param>
    /// <param name="interval">Interval.</param>
    public static ToastMessage ShowToastMessage(GameObject parentGameObject, string message, float interval = 2f)
    {
        // FindObjectOfType returns only active objects, and the old toast is removed at the end of
        // the frame.
        ToastMessage oldToastMessage = UnityEngine.Object.FindObjectOfType<ToastMessage>();
        if (null != oldToastMessage)
        {
            UnityEngine.Object.Destroy(oldToastMessage.gameObject);
        }

        if (null==parentGameObject)
        {
            parentGameObject = GameObject.Find("PanelToast");
        }

        GameObject originalGO = Resources.Load("Prefabs/ToastMessage", typeof(GameObject)) as GameObject;
        GameObject instantiateGO = NGUITools.AddChild(parentGameObject, originalGO);
        ToastMessage toastMessage = instantiateGO.transform.GetComponent<ToastMessage>();
        toastMessage.SetMessage(message, interval);
        toastMessage.gameObject.SetActive(true);

        return toastMessage;
    }


    // Use this for initialization
    void Start()
    {
    }

    public void SetMessage(string message, float interval)
    {
        this.message = message;
        labelMessage.text = this.message;
        countToastMessageInstance++;
        spriteBG.depth = countToastMessageInstance * 10;
        labelMessage.depth = countToastMessageInstance * 10 + 1;

        // The slide distance always comes from PanelToast's height, even when another parent was
        // given.
        UIPanel panelToast = GameObject.Find("PanelToast").GetComponent<UIPanel>();
        float posY = panelToast.height;

        TweenAlpha tweenAlpha = GetComponent<TweenAlpha>();
        tweenAlpha.ResetToBeginning();
        tweenAlpha.from = 0f;
        tweenAlpha.to = 0.9f;
        tweenAlpha.duration = 0.2f;
        tweenAlpha.PlayForward();

        TweenPosition tweenPosition = GetComponent<TweenPosition>();
        tweenPosition.ResetToBeginning();
        // With a panel height of 1280, the toast slides from y -640 to -440.
        tweenPosition.from = new Vector3(0f, -posY / 2f, 0f);
        tweenPosition.to = new Vector3(0f, -posY / 2f + 200f, 0f);
        tweenPosition.duration = 0.2f;
        tweenPosition.PlayForward();

        // Interval fires every interval seconds, and each tick restarts the fade-out. With
        // interval 2, the fade runs from 2.0 to 2.2 seconds and the object is then destroyed.
        // AddTo ends the subscription when this object is destroyed.
        Observable.Interval(TimeSpan.FromSeconds(interval)).Subscribe(v =>
        {
            tweenAlpha = GetComponent<TweenAlpha>();
            tweenAlpha.ResetToBeginning();
            tweenAlpha.from = 0.9f;
            tweenAlpha.to = 0f;
            tweenAlpha.duration = 0.2f;
            tweenAlpha.PlayForward();
            tweenAlpha.SetOnFinished(new EventDelegate(delegate ()
            {
                countToastMessageInstance--;
                Destroy(gameObject);
            }));
        }).AddTo(this);
    }
}
