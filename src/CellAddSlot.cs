/*
 * A cell for adding a slot: a click raises onSelectedItem through the base class, then reports
 * Action.AddSlot with the cell index through onAction.
 */
using UnityEngine;

public class CellAddSlot : CellBase
{
    public UISprite spriteAddSlot;
    public UILabel labelAddSlot;

    protected override void Start()
    {
        base.Start();
    }

    public override void UpdateUI()
    {
        base.UpdateUI();
    }

    public override void OnClickCell()
    {
        base.OnClickCell();

        if(null != onAction)
        {
            onAction(cellIndex, this, Action.AddSlot);
        }
    }

    public override BoxCollider GetBoxCollider()
    {
        // Returns null when no add-slot sprite is assigned.
        if(null == spriteAddSlot)
        {
            return null;
        }

        return spriteAddSlot.GetComponent<BoxCollider>();
    }
}
