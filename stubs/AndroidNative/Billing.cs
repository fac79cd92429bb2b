// Stand-in for Stan's Assets Android Native in-app billing: the billing service connects, but a purchase is
// answered unpaid (not successful). Test hook: a test sets `AndroidInAppPurchaseManager.StandInAnswerPaid = true`
// before its own Purchase call; that one purchase is then answered paid (the item enters the inventory, so a
// later Consume of it succeeds) and the hook clears. Answers arrive on the next frame.
using System;
using System.Collections.Generic;
using SA.Common.Pattern;

public class GoogleProductTemplate
{
    public string SKU, Title, OriginalJson, LocalizedPrice, PriceCurrencyCode;
}

public class GooglePurchaseTemplate
{
    public string SKU, OriginalJson;
}

public class BillingResult
{
    public const int OK = 0, USER_CANCELED = 1, BILLING_UNAVAILABLE = 3, ITEM_ALREADY_OWNED = 7, ITEM_NOT_OWNED = 8;
    public int Response { get; private set; }
    public string Message { get; private set; }
    public GooglePurchaseTemplate Purchase { get; private set; }
    public bool IsSuccess { get { return Response == OK; } }
    public BillingResult(int response, string message, GooglePurchaseTemplate purchase = null) { Response = response; Message = message; Purchase = purchase; }
}

public class AndroidInventory
{
    public List<GoogleProductTemplate> Products { get; } = new List<GoogleProductTemplate>();
    public List<GooglePurchaseTemplate> Purchases { get; } = new List<GooglePurchaseTemplate>();
    public bool IsProductPurchased(string SKU) { return Purchases.Exists(p => p.SKU == SKU); }
}

public class AndroidInAppPurchaseManager : Singleton<AndroidInAppPurchaseManager>
{
    public static bool StandInAnswerPaid;

    public static Action<BillingResult> ActionProductPurchased;
    public static Action<BillingResult> ActionProductConsumed;
    public static Action<BillingResult> ActionBillingSetupFinished;
    public static Action<BillingResult> ActionRetrieveProducsFinished;

    public static AndroidInAppPurchaseManager Client { get { return Instance; } }

    public AndroidInventory Inventory { get; } = new AndroidInventory();
    bool isConnected;

    public void Connect()
    {
        isConnected = true;
        AndroidNativeStandInLoop.Later(() => ActionBillingSetupFinished?.Invoke(new BillingResult(BillingResult.OK, "Setup successful.")));
    }

    // No store answers here, so the product list stays as it is (no product details arrive).
    public void RetrieveProducDetails()
    {
        var r = isConnected ? new BillingResult(BillingResult.OK, "Inventory refresh done.") : new BillingResult(BillingResult.BILLING_UNAVAILABLE, "Billing service is not connected.");
        AndroidNativeStandInLoop.Later(() => ActionRetrieveProducsFinished?.Invoke(r));
    }

    public void Purchase(string SKU)
    {
        BillingResult r;
        if (!isConnected) r = new BillingResult(BillingResult.BILLING_UNAVAILABLE, "Billing service is not connected.");
        else if (Inventory.IsProductPurchased(SKU)) r = new BillingResult(BillingResult.ITEM_ALREADY_OWNED, "Item already owned.");
        else if (StandInAnswerPaid)
        {
            StandInAnswerPaid = false;
            var p = new GooglePurchaseTemplate { SKU = SKU, OriginalJson = "{\"productId\":\"" + SKU + "\",\"purchaseState\":0}" };
            Inventory.Purchases.Add(p);
            r = new BillingResult(BillingResult.OK, "Purchase successful.", p);
        }
        else r = new BillingResult(BillingResult.USER_CANCELED, "Purchase was not paid.");
        AndroidNativeStandInLoop.Later(() => ActionProductPurchased?.Invoke(r));
    }

    public void Consume(string SKU)
    {
        var p = Inventory.Purchases.Find(x => x.SKU == SKU);
        BillingResult r;
        if (p == null) r = new BillingResult(BillingResult.ITEM_NOT_OWNED, "Item not owned.");
        else { Inventory.Purchases.Remove(p); r = new BillingResult(BillingResult.OK, "Consume successful.", p); }
        AndroidNativeStandInLoop.Later(() => ActionProductConsumed?.Invoke(r));
    }
}
