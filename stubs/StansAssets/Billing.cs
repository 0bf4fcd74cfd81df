// Stand-in for Stan's Assets billing (UM_InAppPurchaseManager, AndroidInAppPurchaseManager and
// their result types). Not a store: the connection succeeds on a later frame, nothing is
// purchased, a purchase or subscription fails (no receipt, response code 1: user canceled),
// restore fails, the inventory is empty. Its answers come from UM_InAppPurchaseManager.Store,
// which is the unpaid store; only a test installs another.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UM_BaseResult
{
    public bool IsSucceeded { get; protected set; }
    public UM_BaseResult(bool success) { IsSucceeded = success; }
}

public class UM_BillingConnectionResult
{
    public bool isSuccess;
    public string message = "";
}

public class UM_InAppProduct
{
    public string id;
    public string LocalizedPrice;
    public bool IsConsumable = true;
}

public class GooglePurchaseTemplate
{
    public string OrderId;
    public string SKU;
    public long Time;
}

public class UM_PurchaseResult
{
    public bool isSuccess;
    public UM_InAppProduct product;
    public GooglePurchaseTemplate Google_PurchaseInfo;
    public int ResponceCode;
}

public class BillingResult
{
    public bool IsSuccess { get; private set; }
    public int Response { get; private set; }
    public BillingResult(int response) { Response = response; IsSuccess = response == 0; }
}

/// <summary>How the store answers.</summary>
public interface IBillingStore
{
    UM_PurchaseResult Purchase(UM_InAppProduct product);
    bool IsPurchased(string productId);
    bool Restore();
    List<GooglePurchaseTemplate> Inventory();
}

/// <summary>The stand-in's own store: nothing is ever paid.</summary>
public sealed class UnpaidStore : IBillingStore
{
    public UM_PurchaseResult Purchase(UM_InAppProduct product) { return new UM_PurchaseResult { isSuccess = false, product = product, ResponceCode = 1 }; }
    public bool IsPurchased(string productId) { return false; }
    public bool Restore() { return false; }
    public List<GooglePurchaseTemplate> Inventory() { return new List<GooglePurchaseTemplate>(); }
}

public class UM_InAppPurchaseManager
{
    public static IBillingStore Store = new UnpaidStore();
    public static UM_InAppPurchaseManager Client { get; private set; } = new UM_InAppPurchaseManager();
    static UM_InAppPurchaseManager() { Engine.Resetting += () => Client = new UM_InAppPurchaseManager(); }
    public static List<UM_InAppProduct> InAppProducts { get { return Client.products; } }
    public static UM_InAppProduct GetProductById(string id) { return InAppProducts.FirstOrDefault(p => p.id == id); }

    readonly List<UM_InAppProduct> products = new List<UM_InAppProduct>();
    public event Action<UM_BillingConnectionResult> OnServiceConnected = delegate { };
    public event Action<UM_PurchaseResult> OnPurchaseFinished = delegate { };
    public event Action<UM_BaseResult> OnRestoreFinished = delegate { };
    public bool IsConnected { get; private set; }

    public void Connect()
    {
        // The connection always succeeds one frame later in this stub, unlike the real manager,
        // which can report a failed connection when billing is unavailable.
        Engine.Post(() =>
        {
            IsConnected = true;
            OnServiceConnected(new UM_BillingConnectionResult { isSuccess = true });
        });
    }

    public void Purchase(string productId) { Buy(productId, "Purchase"); }
    public void Subscribe(string productId) { Buy(productId, "Subscribe"); }
    void Buy(string productId, string what)
    {
        Engine.Output.WriteLine("[billing] " + what + " " + productId);
        UM_InAppProduct product = GetProductById(productId) ?? new UM_InAppProduct { id = productId };
        Engine.Post(() => OnPurchaseFinished(Store.Purchase(product)));
    }
    public void RestorePurchases()
    {
        Engine.Output.WriteLine("[billing] RestorePurchases");
        Engine.Post(() => OnRestoreFinished(new UM_BaseResult(Store.Restore())));
    }
    public bool IsProductPurchased(string productId) { return Store.IsPurchased(productId); }
}

public class AndroidInventory
{
    public List<GooglePurchaseTemplate> Purchases { get { return UM_InAppPurchaseManager.Store.Inventory(); } }
}

public class AndroidInAppPurchaseManager
{
    public static readonly AndroidInAppPurchaseManager Client = new AndroidInAppPurchaseManager();
    public static event Action<BillingResult> ActionRetrieveProducsFinished = delegate { };
    public static event Action<BillingResult> ActionProductConsumed = delegate { };
    static AndroidInAppPurchaseManager() { Engine.Resetting += () => { ActionRetrieveProducsFinished = delegate { }; ActionProductConsumed = delegate { }; }; }

    public AndroidInventory Inventory { get; } = new AndroidInventory();
    /// <summary>
    /// Reports success (response 0) without fetching anything in this stub, unlike Google Play,
    /// which supplies product details such as prices.
    /// </summary>
    public void RetrieveProducDetails() { Engine.Post(() => ActionRetrieveProducsFinished(new BillingResult(0))); }
    public void Consume(string sku)
    {
        Engine.Output.WriteLine("[billing] Consume " + sku);
        // Reports success (response 0) for any sku in this stub, unlike Google Play, which answers
        // item not owned when nothing of that sku was bought.
        Engine.Post(() => ActionProductConsumed(new BillingResult(0)));
    }
}
