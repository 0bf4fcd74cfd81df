/*
 * Shows one coin pack. SetIapItem shows the ad button for the video reward item or the price
 * button otherwise, and writes the amount, price and discount. Larger packs show more coin
 * sprites. A tap hands the item to onSelectedItem, and EnableRewardVideo recolors the ad button.
 */
using UnityEngine;

public class CellShopCoin : CellShopBase
{
	public UIButton	buttonAds;
	public UIButton	buttonPrice;
	public UILabel	labelAmount;
	public UILabel	labelPrice;
	public UISprite[] spriteCoin;
	public UISprite		spriteDiscountPercent;
	public UILabel		labelDiscountPercent;

	// Use this for initialization
	void Start ()
	{
	
	}

	override public void SetIapItem(int cellIndex, IapManager.PurchaseItem item)
	{
		this.cellIndex = cellIndex;
		iapItem = item;

		if(iapItem.iapKey == IapManager.IAP_VIDEO_REWARD)
		{
			buttonAds.gameObject.SetActive(true);
			buttonPrice.gameObject.SetActive(false);
		}
		else
		{
			buttonAds.gameObject.SetActive(false);
			buttonPrice.gameObject.SetActive(true);
		}

		labelAmount.text = "x " + iapItem.amount.ToString("N0");
		// The store's localized price is used when the product and its price are known; otherwise
		// the item's own price is shown.
		UM_InAppProduct iapProduct = UM_InAppPurchaseManager.GetProductById(iapItem.iapKey);
		if(null != iapProduct && null != iapProduct.LocalizedPrice)
		{
			labelPrice.text = iapProduct.LocalizedPrice;
		}
		else
		{
			labelPrice.text = "x " + iapItem.price.ToString("N0");
		}

		// Pack size sets how many coin sprites show: one up to 1000 coins, two up to 11000, three
		// up to 130000, and all above that. A 5000-coin pack shows two.
		for(int i = 0; i < spriteCoin.Length; i++)
		{
			UISprite	coinSprite = spriteCoin[i];
			if(iapItem.amount <= 1000)
			{
				coinSprite.gameObject.SetActive( (1 > i) ? true : false);
			}
			else if(iapItem.amount <= 11000)
			{
				coinSprite.gameObject.SetActive( (2 > i) ? true : false);
			}
			else if(iapItem.amount <= 130000)
			{
				coinSprite.gameObject.SetActive( (3 > i) ? true : false);
			}
			else
			{
				coinSprite.gameObject.SetActive(true);
			}
		}

		// DiscountPercent set
		if(iapItem.dcPercent > 0)
		{
			spriteDiscountPercent.gameObject.SetActive(true);
			labelDiscountPercent.text = item.dcPercent.ToString() + "%";
		}
		else
		{
			spriteDiscountPercent.gameObject.SetActive(false);
		}
	}

	override public void OnClickItem()
	{
		base.OnClickItem();

		if(null != onSelectedItem)
		{
			onSelectedItem.Invoke(iapItem);
		}
	}

	override public void EnableRewardVideo(bool enable)
	{
		base.EnableRewardVideo(enable);

		// An enabled ad button gets a solid color and a disabled one a translucent black. Hover
		// copies the normal color, so hovering changes nothing.
		buttonAds.defaultColor = (enable) ? (Color)new Color32(134, 104, 231, 255) : new Color(0.0f, 0.0f, 0.0f, 0.18f);
		buttonAds.hover = buttonAds.defaultColor;
		buttonAds.pressed = (enable) ? (Color)new Color32(100, 60, 231, 255) : new Color(0.0f, 0.0f, 0.0f, 0.4f);
	}
}
