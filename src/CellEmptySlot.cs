/*
 * A cell for an empty slot: a click raises onSelectedItem through the base class, then reports
 * Action.EmptySlot with the cell index through onAction.
 */
using UnityEngine;

public class CellEmptySlot : CellBase
{
    public UISprite spriteEmptySlot;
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

        if (null != onAction)
        {
            onAction(cellIndex, this, Action.EmptySlot);
        }
    }

    public override BoxCollider GetBoxCollider()
    {
        // Returns null when no empty-slot sprite is assigned.
        if (null == spriteEmptySlot)
        {
            return null;
        }

        return spriteEmptySlot.GetComponent<BoxCollider>();
    }
}
