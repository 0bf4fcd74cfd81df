using System.Collections.Generic;
using UnityEngine;
using UniRx;

/// <summary>
/// 팝업 베이스.
/// 보이는 팝업은 listBasePopup에 들어가며 마지막이 최상위 팝업이다.
/// ClosePopup은 숨긴 뒤 onClosedPopup을 부르고 객체를 파괴한다 (비활성 팝업도 닫을 수 있다). 리스트에서는 파괴될 때 빠진다.
/// </summary>
public class BasePopup : MonoBehaviour
{
    public static List<BasePopup> listBasePopup = new List<BasePopup>();

    public delegate void OnClosedPopup(BasePopup basePopup);
    public OnClosedPopup onClosedPopup = null;

    // 팝업이 나타나는 시간 (초)
    public float appearDuration = 0.1f;

    protected UISprite spriteBG = null;

    public virtual void Awake()
    {
    }

    public virtual void Start()
    {
    }

    protected virtual void Update()
    {
    }

    protected virtual void OnEnable()
    {
        listBasePopup.Remove(this);
        listBasePopup.Add(this);
    }

    protected virtual void OnDisable()
    {
        listBasePopup.Remove(this);
    }

    /// <summary>
    /// 부모 패널보다 위에 그려지도록 깊이를 맞춘다.
    /// </summary>
    protected void AdjustPanelDepth()
    {
        UIPanel panel = GetComponent<UIPanel>();
        UIPanel panelParent = (null != transform.parent) ? NGUITools.FindInParents<UIPanel>(transform.parent.gameObject) : null;
        if (null != panel && null != panelParent && panel.depth <= panelParent.depth)
        {
            panel.depth = panelParent.depth + 1;
        }
    }

    public virtual void SetArgment(object objArg0, object objArg1, string strArg, PopupManager.OnCallback onCallback)
    {
    }

    public virtual void ClosePopup()
    {
        int index = listBasePopup.IndexOf(this);
        listBasePopup.Remove(this);

        // 닫히는 팝업은 바로 숨긴다 (큐에 있던 다음 팝업이 바로 뜰 수 있도록)
        gameObject.SetActive(false);

        // 파괴되는 프레임 끝까지는 열린 팝업으로 센다 (닫은 백키가 종료 질문까지 띄우지 않도록)
        if (0 <= index)
        {
            listBasePopup.Insert(index, this);
            Disposable.Create(() => listBasePopup.Remove(this)).AddTo(gameObject);
        }

        if (null != onClosedPopup)
        {
            OnClosedPopup callback = onClosedPopup;
            onClosedPopup = null;
            callback(this);
        }

        Destroy(gameObject);
    }
}
