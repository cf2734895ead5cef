// Stand-in for the Unibill billing plug-in (see README): ready at once, lists the items the game defines, and answers every purchase unpaid (failed).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using Unibill;
using Unibill.Impl;

[assembly: InternalsVisibleTo("Tests")]

namespace Unibill
{
    public enum UnibillState { SUCCESS, CRITICAL_ERROR }
    public enum PurchaseType { Consumable }
    public enum PurchaseFailureReason { UserCancelled, PaymentDeclined, ItemUnavailable }

    public class PurchasableItem
    {
        internal PurchasableItem(string id, bool available) { Id = id; AvailableToPurchase = available; }

        public string Id { get; }
        public bool AvailableToPurchase { get; }
        // No store answers here, so every item shows one nominal price.
        public string isoCurrencySymbol => "USD";
        public decimal priceInLocalCurrency => 0.99m;
        public string localizedPriceString => "$0.99";
    }

    public class PurchaseEvent
    {
        internal PurchaseEvent(PurchasableItem item, string receipt) { PurchasedItem = item; Receipt = receipt; }
        public PurchasableItem PurchasedItem { get; }
        public string Receipt { get; }
    }

    public class PurchaseFailedEvent
    {
        internal PurchaseFailedEvent(PurchasableItem item, PurchaseFailureReason reason) { PurchasedItem = item; Reason = reason; }
        public PurchasableItem PurchasedItem { get; }
        public PurchaseFailureReason Reason { get; }
    }
}

namespace Unibill.Impl
{
    public enum BillingPlatform { AppleAppStore, GooglePlay, SamsungApps }

    public class ProductDefinition
    {
        /// <summary>
        /// Only the id is kept: platformSpecificId and type are ignored in this stub, whereas
        /// Unibill's ProductDefinition keeps them for the store.
        /// </summary>
        public ProductDefinition(string id, string platformSpecificId, PurchaseType type) { Id = id; }
        public string Id { get; }
        public Dictionary<string, object> Details { get; } = new Dictionary<string, object>();
    }
}

public static class Unibiller
{
    public static event Action<UnibillState> onBillerReady;
    public static event Action<PurchaseEvent> onPurchaseCompleteEvent;
    public static event Action<PurchaseFailedEvent> onPurchaseFailed;
#pragma warning disable CS0067 // no purchase is ever deferred or restored here
    public static event Action<PurchasableItem> onPurchaseDeferred;
    public static event Action<bool> onTransactionsRestored;
#pragma warning restore CS0067

    static readonly List<PurchasableItem> items = new List<PurchasableItem>();

    // Only a test sets this: it answers a purchase with a receipt (paid) or null (unpaid). Unset, every purchase fails unpaid.
    internal static Func<PurchasableItem, string> PayFor;

    static Unibiller()
    {
        EngineLoop.Resetting += () =>
        {
            onBillerReady = null; onPurchaseCompleteEvent = null; onPurchaseFailed = null;
            items.Clear();
            PayFor = null;
        };
    }

    public static PurchasableItem[] AllPurchasableItems => items.ToArray();

    public static void Initialise(List<ProductDefinition> products)
    {
        items.Clear();
        // Each definition becomes an item available to purchase without asking any store, unlike
        // Unibill, where the store's answer decides which items can be bought.
        items.AddRange(products.Select(p => new PurchasableItem(p.Id, true)));
        onBillerReady?.Invoke(UnibillState.SUCCESS);
    }

    public static PurchasableItem GetPurchasableItemById(string id) => items.Find(i => i.Id == id);

    public static void initiatePurchase(string id, string developerPayload)
    {
        var item = GetPurchasableItemById(id);
        if (item == null)
        {
            onPurchaseFailed?.Invoke(new PurchaseFailedEvent(new PurchasableItem(id, false), PurchaseFailureReason.ItemUnavailable));
            return;
        }
        var receipt = PayFor?.Invoke(item);
        Debug.Log("[Unibill stand-in] purchase of " + id + (receipt == null ? ": unpaid" : ": paid"));
        if (receipt == null)
            onPurchaseFailed?.Invoke(new PurchaseFailedEvent(item, PurchaseFailureReason.PaymentDeclined));
        else
            onPurchaseCompleteEvent?.Invoke(new PurchaseEvent(item, receipt));
    }
}
