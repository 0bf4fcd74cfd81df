/*
 * Base for shop cells. The virtual setup and click methods do nothing here, and EnableRewardVideo
 * only records the flag for subclasses.
 */
using UnityEngine;

public class CellShopBase : MonoBehaviour
{
	public delegate void OnSelectedItem(IapManager.PurchaseItem item);
	public OnSelectedItem onSelectedItem;
	protected int cellIndex = -1;
	protected IapManager.PurchaseItem	iapItem;
	protected bool						enableRewardVideo = false;

	public virtual void SetIapItem(int cellIndex, IapManager.PurchaseItem item)
	{
	}

	public virtual void EnableRewardVideo(bool enable)
	{
		enableRewardVideo = enable;
	}

	public virtual void OnClickItem()
	{
	}
}
