/*
 * Fills one shop row for a diamond purchase item and reports taps back to the shop. SetIapItem has
 * to run first. It stores the index and item that OnClickItem later hands to onSelectedItem, and
 * it sets every visual from that item: the ad or price button, the amount text, the store price,
 * how many diamond icons show and the discount badge. EnableRewardVideo only recolours the ad
 * button.
 */
using UnityEngine;

/// 
/// CellShopDiamond Behaviour of TunesPiano.
/// 
public class CellShopDiamond : CellShopBase
{
    // Variables
    public UIButton buttonAds;
    public UIButton buttonPrice;
    public UILabel labelAmount;
    public UILabel labelPrice;
    /// <summary>
    /// Icons are shown from index 0 upward according to pack size, and the rest of the array is
    /// hidden for the known amounts.
    /// </summary>
    public UISprite[] spriteDiamond;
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

        // The video reward item gets the ad button, and every other item gets the price button.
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

        // 2X for FirstPurchase.
        if (0 >= Singleton<GameManager>.Instance.UserData.purchaseJewelCount && (iapItem.iapKey != IapManager.IAP_VIDEO_REWARD))
        {
            // The doubled amount text appears only while the user's recorded diamond purchase
            // count is zero or below, and never for the video reward item.
            labelAmount.text = "[606060FF]x " + iapItem.amount.ToString ("N0") + " [ff0000]x 2";
        }
        else
        {
            labelAmount.text = "[606060FF]x " + iapItem.amount.ToString ("N0");
        }

        UM_InAppProduct product = UM_InAppPurchaseManager.GetProductById (iapItem.iapKey);

        // Falls back to the item's own price text when the store has no product or no localized
        // price.
        if (null != product && null != product.LocalizedPrice)
        {
            labelPrice.text = product.LocalizedPrice;
        }
        else
        {
            labelPrice.text = iapItem.iapPrice;		
        }

        // Known amounts map to icon counts: 1 shows one icon, 10 shows two, 55 shows three and 120
        // shows four. Any other amount shows all of them. For 55, indices 0 to 2 pass the (2 + 1)
        // > i test, so three icons are active.
        for (int i = 0; i < spriteDiamond.Length; ++i)
        {
            UISprite diamondSprite = this.spriteDiamond [i];

            if (1 == iapItem.amount)
            {
                diamondSprite.gameObject.SetActive ((0 + 1) > i ? true : false);
            }
            else if (10 == iapItem.amount)
            {
                diamondSprite.gameObject.SetActive ((1 + 1) > i ? true : false);
            }
            else if (55 == iapItem.amount)
            {
                diamondSprite.gameObject.SetActive ((2 + 1) > i ? true : false);
            }
            else if (120== iapItem.amount)
            {
                diamondSprite.gameObject.SetActive ((3 + 1) > i ? true : false);
            }
            else
            {
                diamondSprite.gameObject.SetActive (true);
            }
        }

        // A positive dcPercent, such as 30, shows the badge with "30%". Zero or below hides the
        // badge.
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

        // Hover copies the default colour, so hovering causes no visible change. A disabled button
        // turns translucent black.
        buttonAds.defaultColor = (enable) ? new Color32(134, 104, 231, 255) : new Color(0, 0, 0, 0.18f);
        buttonAds.hover = buttonAds.defaultColor;
        buttonAds.pressed = (enable) ? new Color32(100, 60, 231, 255) : new Color(0, 0, 0, 0.4f);
    }
}
