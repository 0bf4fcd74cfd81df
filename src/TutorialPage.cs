/*
 * The page, focus object and fade flag are set from code, not saved. When fadeInAnimate is on,
 * Start replays the TweenAlpha. Close and skip reach the controller only while one exists.
 */
using UnityEngine;

/// <summary>
/// 튜토리얼 한 페이지. 닫기와 건너뛰기는 TutorialController에 알린다.
/// </summary>
public class TutorialPage : MonoBehaviour
{
    [System.NonSerialized] public TutorialController.Page page = TutorialController.Page.Unknown;
    [System.NonSerialized] public GameObject focusObject = null;
    [System.NonSerialized] public bool fadeInAnimate = false;

    void Start()
    {
        if (fadeInAnimate)
        {
            TweenAlpha tweenAlpha = GetComponent<TweenAlpha>();
            if (null != tweenAlpha)
            {
                // Reset first so the fade starts from its beginning value even if the tween
                // already ran.
                tweenAlpha.ResetToBeginning();
                tweenAlpha.PlayForward();
            }
        }
    }

    public void OnClose()
    {
        if (null != TutorialController.Instance)
        {
            TutorialController.Instance.OnCloseTutorialPage(this);
        }
    }

    public void OnSkip()
    {
        if (null != TutorialController.Instance)
        {
            TutorialController.Instance.OnSkipTutorialPage(this);
        }
    }
}
