// Stand-in for the Prime31 Google Play billing plug-in (GoogleIAB, GoogleIABManager, GooglePurchase,
// GoogleSkuInfo): a store that answers unpaid. Billing is supported, every SKU asked has a price
// and none is bought; a purchase fails as not paid, or as already owned for a SKU a test marked.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class GoogleIAB
{
    // The billing service's response codes: 7 an item already owned, 6 a plain error.
    private const int ItemAlreadyOwned = 7;
    private const int Error = 6;
    private const string Price = "$0.99";

    private static readonly HashSet<string> _owned = new HashSet<string>();

    static GoogleIAB()
    {
        Host.Resetting += () => _owned.Clear();
    }

    public static void init(string publicKey)
    {
        GoogleIABManager.Post(GoogleIABManager.RaiseBillingSupported);
    }

    public static void queryInventory(string[] skus)
    {
        List<GooglePurchase> purchases = new List<GooglePurchase>();
        List<GoogleSkuInfo> skuInfos = new List<GoogleSkuInfo>();
        foreach (string sku in skus)
        {
            skuInfos.Add(new GoogleSkuInfo(sku, Price));
            if (_owned.Contains(sku))
                purchases.Add(new GooglePurchase(sku));
        }
        GoogleIABManager.Post(() => GoogleIABManager.RaiseQueryInventorySucceeded(purchases, skuInfos));
    }

    public static void purchaseProduct(string sku)
    {
        if (_owned.Contains(sku))
            GoogleIABManager.Post(() => GoogleIABManager.RaisePurchaseFailed("Item Already Owned", ItemAlreadyOwned));
        else
            GoogleIABManager.Post(() => GoogleIABManager.RaisePurchaseFailed("Not paid: this store takes no payment (" + sku + ")", Error));
    }

    // Only a test's own call may use this: the game and the example never mark a SKU owned.
    public static void markOwnedByTest(string sku)
    {
        _owned.Add(sku);
    }
}

// Raises the plug-in's answers on a frame after the call, as the real manager does.
public class GoogleIABManager : Prime31.AbstractManager<GoogleIABManager>
{
    public static event Action billingSupportedEvent;
    public static event Action<string> billingNotSupportedEvent;
    public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
    public static event Action<string> queryInventoryFailedEvent;
    public static event Action<GooglePurchase> purchaseSucceededEvent;
    public static event Action<string, int> purchaseFailedEvent;

    static GoogleIABManager()
    {
        Host.Resetting += () =>
        {
            billingSupportedEvent = null;
            billingNotSupportedEvent = null;
            queryInventorySucceededEvent = null;
            queryInventoryFailedEvent = null;
            purchaseSucceededEvent = null;
            purchaseFailedEvent = null;
            Forget();
        };
    }

    internal static void RaiseBillingSupported()
    {
        if (billingSupportedEvent != null)
            billingSupportedEvent();
    }

    internal static void RaiseQueryInventorySucceeded(List<GooglePurchase> purchases, List<GoogleSkuInfo> skuInfos)
    {
        if (queryInventorySucceededEvent != null)
            queryInventorySucceededEvent(purchases, skuInfos);
    }

    internal static void RaisePurchaseFailed(string message, int response)
    {
        if (purchaseFailedEvent != null)
            purchaseFailedEvent(message, response);
    }
}

public class GooglePurchase
{
    public string productId { get; private set; }

    internal GooglePurchase(string productId)
    {
        this.productId = productId;
    }
}

public class GoogleSkuInfo
{
    public string productId { get; private set; }
    public string price { get; private set; }

    internal GoogleSkuInfo(string productId, string price)
    {
        this.productId = productId;
        this.price = price;
    }
}
