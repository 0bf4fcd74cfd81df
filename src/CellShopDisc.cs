/*
 * Fills a shop row for a disc item and reports taps back to the shop. SetIapItem runs first. It
 * stores the index and item later passed to onSelectedItem, and it sets the visible button,
 * amount, price, icon count and discount badge from that item. EnableRewardVideo recolours only
 * the ad button.
 */
using UnityEngine;

/// 
/// CellShopDisc Behaviour of TunesPiano.
/// 
public class CellShopDisc : CellShopBase
{
    // Variables
    public UIButton buttonAds;
    public UIButton buttonPrice;
    public UILabel labelAmount;
    public UILabel labelPrice;
    public UISprite[] spriteDisc;
    public UISprite spriteDiscountPercent;
    public UILabel labelDiscountPercent;

    // Unity Event function.


    void Start()
    {

    }

    public override void SetIapItem (int cellIndex, IapManager.PurchaseItem item)
    {
        this.cellIndex = cellIndex;
        iapItem = item;

        // The video reward item shows the ad button, and every other item shows the price button.
        if (iapItem.iapKey == IapManager.IAP_VIDEO_REWARD)
        {
            buttonAds.gameObject.SetActive (true);
            buttonPrice.gameObject.SetActive (false);
        }
        else
        {
            buttonAds.gameObject.SetActive (false);
            buttonPrice.gameObject.SetActive (true);
        }

        labelAmount.text = "x " + iapItem.amount.ToString("N0");

        UM_InAppProduct product = UM_InAppPurchaseManager.GetProductById (iapItem.iapKey);

        // Without a store product or localized price, the price label shows the item's price field
        // as "x " plus a grouped number, such as "x 1,500".
        if (null != product && null != product.LocalizedPrice)
        {
            labelPrice.text = product.LocalizedPrice;
        }
        else
        {
            labelPrice.text = "x " + iapItem.price.ToString("N0");
        }

        for (int i = 0; i < spriteDisc.Length; ++i)
        {
            UISprite discSprite = this.spriteDisc [i];

            // Icon count grows with amount ranges: up to 2 shows one icon, 3 to 5 shows two, 6 to
            // 10 shows three, 11 to 20 shows four, and anything larger shows all. For 8, the first
            // two tests fail and (2 + 1) > i activates indices 0 to 2.
            if (2 >= iapItem.amount)
            {
                discSprite.gameObject.SetActive ((0 + 1) > i ? true : false);
            }
            else if (5 >= iapItem.amount)
            {
                discSprite.gameObject.SetActive ((1 + 1) > i ? true : false);
            }
            else if (10 >= iapItem.amount)
            {
                discSprite.gameObject.SetActive ((2 + 1) > i ? true : false);
            }
            else if (20 >= iapItem.amount)
            {
                discSprite.gameObject.SetActive ((3 + 1) > i ? true : false);
            }
            else
            {
                discSprite.gameObject.SetActive (true);
            }
        }

        // The badge appears only for a positive dcPercent, showing for example "15%".
        if (0 < iapItem.dcPercent)
        {
            spriteDiscountPercent.gameObject.SetActive (true);
            labelDiscountPercent.text = item.dcPercent.ToString () + "%";
        }
        else
        {
            spriteDiscountPercent.gameObject.SetActive (false);
        }
    }

    // OnClick event function.
    public override void OnClickItem()
    {
        base.OnClickItem ();

        if (null != onSelectedItem)
        {
            onSelectedItem.Invoke (iapItem);
        }
    }

    public override void EnableRewardVideo(bool enable)
    {
        base.EnableRewardVideo(enable);

        // Enabled uses opaque colours and disabled uses translucent black. Hover copies the
        // default colour either way.
        buttonAds.defaultColor = (enable) ? new Color32(134, 104, 231, 255) : new Color(0, 0, 0, 0.18f);
        buttonAds.hover = buttonAds.defaultColor;
        buttonAds.pressed = (enable) ? new Color32(100, 60, 231, 255) : new Color(0, 0, 0, 0.4f);
    }
}
