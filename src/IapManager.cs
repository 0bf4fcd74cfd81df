/*
 * Keeps the in-app purchase catalog and connects the store plugin to the player's saved data. The
 * constructor builds fixed base lists of diamond, coin and disc offers, plus remove-ads and
 * restore entries. UpdateListItem copies these into the public lists, and Init must have filled
 * them before any key lookup. Init registers the store callbacks and connects; on connection,
 * localized prices are copied onto catalog items and remove-ads and subscription ownership are
 * re-synced. Purchase stores a PurchaseInfo per product key, and the finish handlers take it back
 * out, update user data and call the result callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class IapManager: Singleton<IapManager>
{
    public enum  IAP_TYPE
    {
        DIAMOND,
        COIN,
        DISC,
        SUBCRIPTION,
        REMOVE_ADS,
        RESTORE
    }

    /// <summary>
    /// One catalog entry. iapPrice starts as a fixed string and is replaced by the store's
    /// localized price once the billing service connects. amount is what OnPurchaseFinished and
    /// CheckPurchased add up per type.
    /// </summary>
    public class PurchaseItem
    {
        public IAP_TYPE type;
        public string iapKey;
        public ulong amount;
        public int dcPercent;
        public string iapPrice;
        public int price;

        public PurchaseItem(IAP_TYPE type, string iapKey, ulong amount, int dcPercent, string iapPrice, int price)
        {
            this.type = type;
            this.iapKey = iapKey;
            this.amount = amount;
            this.dcPercent = dcPercent;
            this.iapPrice = iapPrice;
            this.price = price;
        }
    }

    /// <summary>
    /// Pending state for one purchase in flight: the optional indicator to hide and the optional
    /// callback that receives the outcome.
    /// </summary>
    public class PurchaseInfo
    {
        public PurchaseItem purchaseItem = null;
        public OnPurchaseResult onPurchaseResult = null;
        public GameObject objectIndicator = null;

        public PurchaseInfo(PurchaseItem purchaseItem, GameObject objectIndicator, OnPurchaseResult onPurchaseResult)
        {
            this.purchaseItem = purchaseItem;
            this.onPurchaseResult = onPurchaseResult;
            this.objectIndicator = objectIndicator;
        }
    }

    /// <summary>
    /// Receives the product key and whether the purchase or restore counts as successful.
    /// </summary>
    public delegate void OnPurchaseResult(string iapKey, bool success);

    public const string IAP_VIDEO_REWARD = "reward.video.diamond1";
    public const string IAP_DIAMOND_10 = "iap.tunespiano.diamond10";
    public const string IAP_DIAMOND_55 = "iap.tunespiano.diamond55";
    public const string IAP_DIAMOND_120 = "iap.tunespiano.diamond120";
    public const string IAP_REMOVE_ADS = "iap.tunespiano.rmads";
    public const string IAP_PREMIUM_SUBSCRIPTION = "iap.tunespiano.premium_1m";
    public const string IAP_RESTORE = "restore";
    public const string IAP_NULL = "";

    /// <summary>
    /// Base lists are built once in the constructor and never changed; the public lists below are
    /// rebuilt copies. List copying is shallow, so both share the same PurchaseItem objects, and a
    /// price localized through one is seen through the other.
    /// </summary>
    List<PurchaseItem> listItemsDiamondBase;
    List<PurchaseItem> listItemsCoinBase;
    List<PurchaseItem> listItemsDiscBase;
    PurchaseItem purchaseItemRemoveAds;
    PurchaseItem purchaseItemRestoreAds;
    List<PurchaseItem> listDiamondItems = null;
    List<PurchaseItem> listCoinItems = null;
    List<PurchaseItem> listDiscItems = null;
    /// <summary>
    /// Keyed by product key, so only one pending purchase per key can exist at a time.
    /// </summary>
    Dictionary<string, PurchaseInfo> dicPurchaseInfo = null;
    public List<PurchaseItem> ListDiamondItems
    {
        get { return listDiamondItems; }
    }
    public List<PurchaseItem> ListCoinItems
    {
        get { return listCoinItems; }
    }
    public List<PurchaseItem> ListDiscItems
    {
        get { return listDiscItems; }
    }

    public PurchaseItem RemoveAdsItems
    {
        get { return purchaseItemRemoveAds; }
    }

    public PurchaseItem RestoreAdsItems
    {
        get { return purchaseItemRestoreAds; }
    }

    public IapManager()
    {
        //prdouct 
        List<PurchaseItem> list0 = new List<PurchaseItem>();
        // Each of the three lists opens with a premium subscription entry under the same key.
        // These are separate objects with different amounts.
        list0.Add(new PurchaseItem(IAP_TYPE.SUBCRIPTION, IAP_PREMIUM_SUBSCRIPTION, 0, 0, "USD2.99", 3));
        list0.Add(new PurchaseItem(IAP_TYPE.DIAMOND, IAP_VIDEO_REWARD, 1, 0, "0", 0));
        list0.Add(new PurchaseItem(IAP_TYPE.DIAMOND, IAP_DIAMOND_10, 10, 0, "USD0.99", 1));
        list0.Add(new PurchaseItem(IAP_TYPE.DIAMOND, IAP_DIAMOND_55, 55, 10, "USD4.99", 5));
        list0.Add(new PurchaseItem(IAP_TYPE.DIAMOND, IAP_DIAMOND_120, 120, 20, "USD9.99", 10));
        listItemsDiamondBase = list0;

        list0 = new List<PurchaseItem>();
        list0.Add(new PurchaseItem(IAP_TYPE.SUBCRIPTION , IAP_PREMIUM_SUBSCRIPTION, 1500, 50, "USD2.99", 3));
        list0.Add(new PurchaseItem(IAP_TYPE.COIN, IAP_VIDEO_REWARD, 700, 0, string.Empty, 0));
        // Coin and disc offers other than the video reward have an empty key. For example,
        // GetPurchaseItem(string.Empty) returns this 1000-coin entry, the first empty key in
        // search order.
        list0.Add(new PurchaseItem(IAP_TYPE.COIN, string.Empty, 1000, 0, string.Empty, 1));
        list0.Add(new PurchaseItem(IAP_TYPE.COIN, string.Empty, 11000, 10, string.Empty, 10));
        list0.Add(new PurchaseItem(IAP_TYPE.COIN, string.Empty, 130000, 30, string.Empty, 100));
        listItemsCoinBase = list0;

        list0 = new List<PurchaseItem>();
        list0.Add(new PurchaseItem(IAP_TYPE.SUBCRIPTION , IAP_PREMIUM_SUBSCRIPTION, 1500, 50, "USD2.99", 3));
        list0.Add(new PurchaseItem(IAP_TYPE.DISC, IAP_VIDEO_REWARD, 2, 0, string.Empty, 0));
        list0.Add(new PurchaseItem(IAP_TYPE.DISC, string.Empty, 5, 0, string.Empty, 2000));
        list0.Add(new PurchaseItem(IAP_TYPE.DISC, string.Empty, 10, 0, string.Empty, 3600));
        list0.Add(new PurchaseItem(IAP_TYPE.DISC, string.Empty, 20, 0, string.Empty, 6400));
        listItemsDiscBase = list0;

        purchaseItemRemoveAds = new PurchaseItem(IAP_TYPE.REMOVE_ADS, IAP_REMOVE_ADS, 0, 0, "USD1.99", 2);
        purchaseItemRestoreAds = new PurchaseItem(IAP_TYPE.RESTORE, IAP_RESTORE, 0, 0, string.Empty, 0);
        dicPurchaseInfo = new Dictionary<string, PurchaseInfo>();
    }

    void Start()
    {
    }


    /// <summary>
    /// Must run before GetPurchaseItem or the list properties are used, because UpdateListItem here
    /// is what first fills the public lists. Handlers are attached before Connect so the connection
    /// result reaches OnConnectFinished.
    /// </summary>
    public void Init()
    {
        UM_InAppPurchaseManager.Client.OnPurchaseFinished += OnPurchaseFinished;
        UM_InAppPurchaseManager.Client.OnRestoreFinished += OnRestoreFinished;

        AndroidInAppPurchaseManager.ActionProductConsumed += OnProductConsumed;
        AndroidInAppPurchaseManager.ActionRetrieveProducsFinished += OnRetrieveProducsFinished;

        UM_InAppPurchaseManager.Client.OnServiceConnected += OnConnectFinished;
        UM_InAppPurchaseManager.Client.Connect();
        UpdateListItem();
    }

    /// <summary>
    /// Searches the diamond, coin and disc lists in that order, then remove-ads and restore, and
    /// returns the first match or null. For keys in several lists the diamond list wins:
    /// IAP_VIDEO_REWARD resolves to 1 diamond, and IAP_PREMIUM_SUBSCRIPTION to the diamond-list
    /// entry with amount 0.
    /// </summary>
    PurchaseItem GetPurchaseItem(string iapKey)
    {
        int index0 = listDiamondItems.FindIndex((PurchaseItem data) =>
        {
            return data.iapKey == iapKey;
        });
        if (0 <= index0)
            return listDiamondItems[index0];

        index0 = listCoinItems.FindIndex((PurchaseItem data) =>
        {
            return data.iapKey == iapKey;
        });
        if (0 <= index0)
            return listCoinItems[index0];

        index0 = listDiscItems.FindIndex((PurchaseItem data) =>
        {
            return data.iapKey == iapKey;
        });
        if (0 <= index0)
            return listDiscItems[index0];

        if (purchaseItemRemoveAds.iapKey == iapKey)
            return purchaseItemRemoveAds;

        if (purchaseItemRestoreAds.iapKey == iapKey)
            return purchaseItemRestoreAds;

        return null;
    }

    /// <summary>
    /// Asks the Android billing client for product details; on success, OnRetrieveProducsFinished
    /// runs CheckPurchased.
    /// </summary>
    public void RetrieveProduct()
    {
        AndroidInAppPurchaseManager.Client.RetrieveProducDetails();
    }

    /// <summary>
    /// Reads owned Google purchases from the billing inventory. A first pass sums granted amounts
    /// per currency type. For a subscription it stores the expiry as purchase time plus one month;
    /// store time is in milliseconds, so it is divided by 1000 before conversion from a Unix
    /// timestamp. One alert follows for each nonzero total, formatted with N0, so 11000 shows as
    /// 11,000 in an English culture. A second pass consumes only diamond, coin and disc SKUs, so
    /// subscription and remove-ads purchases stay owned.
    /// </summary>
    public void CheckPurchased()
    {
        if (!UM_InAppPurchaseManager.Client.IsConnected)
            return;

        var inventory = AndroidInAppPurchaseManager.Client.Inventory;
        List<GooglePurchaseTemplate> listGooglePurchaseInfo = inventory.Purchases;
        int countGooglePurchaseInfo = listGooglePurchaseInfo.Count; 
        if (0 == countGooglePurchaseInfo) return;

        ulong purchaseJewelAmount = 0;
        ulong purchaseCoinAmount = 0;
        ulong purchaseDiscAmount = 0;
        for (int i = 0; i < countGooglePurchaseInfo; ++i)
        {
            GooglePurchaseTemplate iapJoinInfo = listGooglePurchaseInfo[i];
            PurchaseItem iapItem = GetPurchaseItem(iapJoinInfo.SKU);
            if (null != iapItem)
            {
                if (iapItem.type == IAP_TYPE.DIAMOND)
                {
                    purchaseJewelAmount += iapItem.amount;
                }
                else if (iapItem.type == IAP_TYPE.COIN)
                {
                    purchaseCoinAmount += iapItem.amount;
                }
                else if (iapItem.type == IAP_TYPE.DISC)
                {
                    purchaseDiscAmount += iapItem.amount;
                }

                if (iapItem.type == IAP_TYPE.SUBCRIPTION)
                {
                    var dateTimeSelected = Util.ConvertFromUnixTimestamp(iapJoinInfo.Time / 1000);
                    var date = Util.LocalDateString(dateTimeSelected);
                    var selectedDate = dateTimeSelected.AddMonths(1);
                    Singleton<GameManager>.Instance.UserData.dateTimeSubscription = selectedDate;
                }
            }
        }
        if(0 < purchaseJewelAmount)
        {
            Singleton<PopupManager>.Instance.ShowAlertPopup(null, string.Format(Localization.Get("alert_purchased_diamond"), purchaseJewelAmount.ToString("N0")),
              new PopupManager.ButtonData[] { new PopupManager.ButtonData(Localization.Get("Ok"), null, null) }, true);
        }
        if (0 < purchaseCoinAmount)
        {
            Singleton<PopupManager>.Instance.ShowAlertPopup(null, string.Format(Localization.Get("alert_purchased_coin"), purchaseCoinAmount.ToString("N0")),
              new PopupManager.ButtonData[] { new PopupManager.ButtonData(Localization.Get("Ok"), null, null) }, true);
        }
        if (0 < purchaseDiscAmount)
        {
            Singleton<PopupManager>.Instance.ShowAlertPopup(null, string.Format(Localization.Get("alert_purchased_disc"), purchaseDiscAmount.ToString("N0")),
              new PopupManager.ButtonData[] { new PopupManager.ButtonData(Localization.Get("Ok"), null, null) }, true);
        }

        for (int i = 0; i < countGooglePurchaseInfo; ++i)
        {
            GooglePurchaseTemplate iapJoinInfo = listGooglePurchaseInfo[i];
            PurchaseItem iapItem = GetPurchaseItem(iapJoinInfo.SKU);
            if (null != iapItem)
            {
                if (iapItem.type == IAP_TYPE.DIAMOND || iapItem.type == IAP_TYPE.COIN || iapItem.type == IAP_TYPE.DISC)
                    AndroidInAppPurchaseManager.Client.Consume(iapJoinInfo.SKU);
            }
        }
    }

    /// <summary>
    /// Rebuilds the public lists as fresh copies of the base lists. The remove-ads filter touches
    /// only the diamond list, and only while the saved remove-ads flag is set.
    /// </summary>
    void UpdateListItem()
    {
        listDiamondItems = new List<PurchaseItem>(listItemsDiamondBase);
        if(true == Singleton<GameManager>.Instance.UserDataRP.rpRemoveAds.Value)
            listDiamondItems.RemoveAll((PurchaseItem obj) =>
            {
                return obj.type == IAP_TYPE.REMOVE_ADS;
            });
        listCoinItems = new List<PurchaseItem>(listItemsCoinBase);
        listDiscItems = new List<PurchaseItem>(listItemsDiscBase);
    }

    /// <summary>
    /// Records the pending purchase before any store call so the finish handler can find it.
    /// Dictionary.Add throws if the same key is already pending, for example on a second request
    /// before the first result arrives. If remove-ads is already owned and a callback was given,
    /// success is reported at once and the store is not contacted. With a null callback, the store
    /// purchase goes ahead.
    /// </summary>
    public void Purchase(PurchaseItem purchaseItemItem, GameObject objectIndicator, OnPurchaseResult onPurchaseResult)
    {
        dicPurchaseInfo.Add(purchaseItemItem.iapKey, new PurchaseInfo(purchaseItemItem, objectIndicator, onPurchaseResult));
        if (null != objectIndicator)
            objectIndicator.SetActive(true);

        if(purchaseItemItem.type == IAP_TYPE.REMOVE_ADS)
        {
            if(true == IsPurchasedRemoveAds())
            {
                if(null != onPurchaseResult)
                {
                    dicPurchaseInfo.Remove(purchaseItemItem.iapKey);
                    onPurchaseResult(purchaseItemItem.iapKey, true);
                    return;
                }
            }
        }

        // Restore, subscription and ordinary products go to three different store calls. Restore
        // results come back through OnRestoreFinished under the key IAP_RESTORE.
        if(purchaseItemItem.type == IAP_TYPE.RESTORE)
            UM_InAppPurchaseManager.Client.RestorePurchases();
        else if(purchaseItemItem.type == IAP_TYPE.SUBCRIPTION)
            UM_InAppPurchaseManager.Client.Subscribe(purchaseItemItem.iapKey);
        else
            UM_InAppPurchaseManager.Client.Purchase(purchaseItemItem.iapKey);
    }

    /// <summary>
    /// Asks the store whether remove-ads is owned. The first time it is seen owned while the saved
    /// flag is false, it sets and saves the flag, hides the banner and rebuilds the lists; later
    /// calls only return true.
    /// </summary>
    public bool IsPurchasedRemoveAds()
    {
        if (UM_InAppPurchaseManager.Client.IsProductPurchased(IapManager.IAP_REMOVE_ADS))
        {
            if (false == Singleton<GameManager>.Instance.UserDataRP.rpRemoveAds.Value)
            {
                Singleton<GameManager>.Instance.UserDataRP.rpRemoveAds.Value = true;
                Singleton<GameManager>.Instance.SaveUserData();
                Singleton<GameManager>.Instance.ShowBannerAds(false, true);
                
                UpdateListItem();
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Syncs the subscription flag with store ownership. If the store no longer reports the
    /// subscription but the flag is still true, the expiry alert is shown before the flag is
    /// cleared, so it appears once per lapse.
    /// </summary>
    public void CheckPurchasedSubscription()
    {
        if (UM_InAppPurchaseManager.Client.IsProductPurchased(IapManager.IAP_PREMIUM_SUBSCRIPTION))
        {
            Singleton<GameManager>.Instance.UserDataRP.rpSubscription.Value = true;

            UpdateListItem();
        }
        else
        {
            if (Singleton<GameManager>.Instance.UserDataRP.rpSubscription.Value)
            {
                Singleton<PopupManager>.Instance.ShowAlertPopup(null, Localization.Get("alert_expired_subscription"),
                    new PopupManager.ButtonData[] { new PopupManager.ButtonData(Localization.Get("Ok"), null, null) }, true);
            }
            Singleton<GameManager>.Instance.UserDataRP.rpSubscription.Value = false;
        }
    }

    /// <summary>
    /// Unsubscribes itself first, so it handles one connection result per subscription. On success,
    /// each store product copies its localized price onto the first catalog item GetPurchaseItem
    /// finds for its id. Remove-ads and subscription ownership are then re-synced.
    /// </summary>
    void OnConnectFinished(UM_BillingConnectionResult result)
    {
        UM_InAppPurchaseManager.Client.OnServiceConnected -= OnConnectFinished;

        if (result.isSuccess)
        {
            foreach(UM_InAppProduct item in UM_InAppPurchaseManager.InAppProducts)
            {
                PurchaseItem purchaseItem = GetPurchaseItem(item.id);
                if(null != purchaseItem)
                {
                    purchaseItem.iapPrice = item.LocalizedPrice;
                }
            }

            IsPurchasedRemoveAds();
            CheckPurchasedSubscription();
        }
    }

    /// <summary>
    /// Takes the pending entry for the product out of the dictionary and hides its indicator,
    /// whether or not the purchase succeeded. A result with no pending entry still updates user
    /// data but calls no callback.
    /// </summary>
    void OnPurchaseFinished(UM_PurchaseResult result)
    {
        if (null == result.product)
            return;

        PurchaseInfo purchaseInfo = null;
        if (dicPurchaseInfo.ContainsKey(result.product.id))
        {
            purchaseInfo = dicPurchaseInfo[result.product.id];
            dicPurchaseInfo.Remove(result.product.id);
    
            if (null != purchaseInfo.objectIndicator)
                purchaseInfo.objectIndicator.SetActive(false);
        }

        if (result.isSuccess)
        {
            if (null != result.product)
            {
                if (null != result.Google_PurchaseInfo)
                {
                    string orderId = result.Google_PurchaseInfo.OrderId;

                    // When Google purchase info is present, an order id that does not start with
                    // this prefix makes the result count as a failure, and nothing is granted.
                    if (false == orderId.StartsWith("GPA.3"))
                    {
                        if (null != purchaseInfo && null != purchaseInfo.onPurchaseResult)
                            purchaseInfo.onPurchaseResult(result.product.id, false);
                        return;
                    }
                }

                if (result.product.id == IAP_REMOVE_ADS)
                {
                    Singleton<GameManager>.Instance.UserDataRP.rpRemoveAds.Value = true;
                    Singleton<GameManager>.Instance.SaveUserData();
                    Singleton<GameManager>.Instance.ShowBannerAds(false, true);
                }

                PurchaseItem purchaseItem = GetPurchaseItem(result.product.id);
                // Diamonds are doubled only while rpPurchaseJewelCount is still 0: a first 55 pack
                // adds 110, a later one adds 55. The count goes up in both cases.
                if (purchaseItem.type == IAP_TYPE.DIAMOND)
                {
                    if (0 < Singleton<GameManager>.Instance.UserDataRP.rpPurchaseJewelCount.Value)
                    {
                        //최초 구매 후 2배 미적용
                        Singleton<GameManager>.Instance.UserDataRP.rpJewel.Value += (ulong)purchaseItem.amount;
                    }
                    else
                    {
                        //최초 구매 시 2배
                        Singleton<GameManager>.Instance.UserDataRP.rpJewel.Value += ((ulong)purchaseItem.amount * 2);
                    }
                    Singleton<GameManager>.Instance.UserDataRP.rpPurchaseJewelCount.Value++;
                }
                else if (purchaseItem.type == IAP_TYPE.SUBCRIPTION)
                {
                    Singleton<GameManager>.Instance.UserDataRP.rpSubscription.Value = true;
                }

                // Lists are rebuilt before the callback runs, so the caller sees the updated
                // remove-ads state.
                UpdateListItem();
                if (null != purchaseInfo && null != purchaseInfo.onPurchaseResult)
                    purchaseInfo.onPurchaseResult(purchaseItem.iapKey, true);
            }
        }
        else
        {
            PurchaseItem purchaseItem = GetPurchaseItem(result.product.id);
            // For remove-ads only, a failure with response code 7 is handled as a success. The
            // flag is set and saved if needed, and the callback receives true.
            if (result.product.id == IAP_REMOVE_ADS && 7 ==  result.ResponceCode)
            {
                if (false == Singleton<GameManager>.Instance.UserDataRP.rpRemoveAds.Value)
                {
                    Singleton<GameManager>.Instance.UserDataRP.rpRemoveAds.Value = true;
                    Singleton<GameManager>.Instance.SaveUserData();
                    Singleton<GameManager>.Instance.ShowBannerAds(false, true);
                }

                UpdateListItem();
                if (null != purchaseInfo)
                {
                    if (null != purchaseInfo.onPurchaseResult)
                        purchaseInfo.onPurchaseResult(purchaseItem.iapKey, true);
                }
                return;
            }
            if (null != purchaseInfo && null != purchaseInfo.onPurchaseResult)
                purchaseInfo.onPurchaseResult(purchaseItem.iapKey, false);
        }
    }

    /// <summary>
    /// Restore results are matched to the pending entry stored under IAP_RESTORE. On success,
    /// remove-ads and subscription ownership are read back from the store before the callback
    /// reports true.
    /// </summary>
    void OnRestoreFinished(UM_BaseResult result)
    {
        PurchaseInfo purchaseInfo = null;
        if (dicPurchaseInfo.ContainsKey(IAP_RESTORE))
        {
            purchaseInfo = dicPurchaseInfo[IAP_RESTORE];
            dicPurchaseInfo.Remove(IAP_RESTORE);

            if (null != purchaseInfo.objectIndicator)
                purchaseInfo.objectIndicator.SetActive(false);
        }

        if (result.IsSucceeded)
        {
            IsPurchasedRemoveAds();
            CheckPurchasedSubscription();
            if(null != purchaseInfo && null != purchaseInfo.onPurchaseResult)
                purchaseInfo.onPurchaseResult(IAP_RESTORE, true);
        }
        else
        {
            if (null != purchaseInfo && null != purchaseInfo.onPurchaseResult)
                purchaseInfo.onPurchaseResult(IAP_RESTORE, false);
        }
    }

    void OnProductConsumed(BillingResult result)
    {
    }
    
    void OnRetrieveProducsFinished(BillingResult result)
    {
        if (result.IsSuccess)
        {
            CheckPurchased();
        }
    }

}
