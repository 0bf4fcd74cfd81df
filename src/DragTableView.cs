using UnityEngine;

/// <summary>
/// TableView의 셀에서 UIDragScrollView 대신 쓰인다. 셀이 재사용될 때 TableView가 mScroll을 비운다.
/// </summary>
public class DragTableView : MonoBehaviour
{
    public UIScrollView scrollView = null;
    [System.NonSerialized] public UIScrollView mScroll = null;

    void OnEnable()
    {
        if (null == scrollView)
        {
            scrollView = NGUITools.FindInParents<UIScrollView>(gameObject);
        }
        mScroll = scrollView;
    }
}
