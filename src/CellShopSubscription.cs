/*
 * Shows the subscription offer in a shop row: the store or fallback price, and a localized title
 * whose key depends on the user's free-trial flag. A tap on the row passes the stored item to
 * onSelectedItem. The more-info handler opens an info popup over whichever shop popup it finds.
 */
using UnityEngine;

/// 
/// CellShopSubscription Behaviour of TunesPiano.
/// 
public class CellShopSubscription : CellShopBase
{
    // Variables
    public UILabel labelTitle;
    public UILabel labelPrice;
    public UIButton buttonMoreInfo;

    // Unity Event function.


    void Start()
    {
        // The more-info button starts hidden, and nothing in this class shows it again.
        buttonMoreInfo.gameObject.SetActive (false);
    }

    public override void SetIapItem (int cellIndex, IapManager.PurchaseItem item)
    {
        this.cellIndex = cellIndex;
        iapItem = item;

        UM_InAppProduct product = UM_InAppPurchaseManager.GetProductById (iapItem.iapKey);

        if (null != product && null != product.LocalizedPrice)
        {
            labelPrice.text = product.LocalizedPrice;
        }
        else
        {
            labelPrice.text = iapItem.iapPrice;
        }

        string localeKey = "Premium Monthly Subscription";

        // When the free-trial flag is set, the alternate title key ending in " free" is used.
        bool useFreeTrial = Singleton<GameManager>.Instance.UserDataRP.rpUseFreeTrial.Value;
        if (true == useFreeTrial)
        {
            localeKey = "Premium Monthly Subscription free";
        }

        labelTitle.text = Localization.Get (localeKey);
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

    public void OnClickMoreInfo()
    {
        // Searches for an open popup in the order JewelPopup, CoinPopup, DiscPopup and uses the
        // first one found as the parent. If none is found, null is passed.
        TunesPianoBasePopup parentPopup = FindObjectOfType<JewelPopup> ();

        if (null == parentPopup)
        {
            parentPopup = FindObjectOfType<CoinPopup> ();
        }

        if (null == parentPopup)
        {
            parentPopup = FindObjectOfType<DiscPopup> ();
        }

        Singleton<PopupManager>.Instance.ShowSubscriptionInfoPopup ((null != parentPopup) ? parentPopup.gameObject : null);
    }
}
