/*
 * A serializable holder for a table view's scroll position, which defaults to zero.
 */
using System;

/// 
/// Save TableView.
/// 
[Serializable]
public class SaveTableView
{
    public float scrollPos;

    public SaveTableView()
    {
        scrollPos = 0f;
    }

    public SaveTableView(float scrollPos)
    {
        this.scrollPos = scrollPos;
    }
}
