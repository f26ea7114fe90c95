// Stand-in for Simple IAP System (SIS): the store takes no payments, so every purchase answers unpaid through
// purchaseFailedEvent; only a test's own call to IAPManager.CompletePurchaseForTest raises purchaseSucceededEvent.
using System;
using System.Collections.Generic;

namespace SIS
{
    public class IAPManager
    {
        public static event Action<string> purchaseSucceededEvent; // product id of a paid purchase
        public static event Action<string> purchaseFailedEvent; // error message
        // every product id the game asked to buy, in order
        public static readonly List<string> RequestedPurchases = new List<string>();

        public static void PurchaseProduct(string productId)
        {
            RequestedPurchases.Add(productId);
            purchaseFailedEvent?.Invoke(string.IsNullOrEmpty(productId)
                ? "Product not found: no product id given."
                : "Purchase of " + productId + " was not paid (the store stand-in takes no payments).");
        }

        // For tests only (the game and the start never call it): completes a paid purchase of productId.
        public static void CompletePurchaseForTest(string productId)
        {
            purchaseSucceededEvent?.Invoke(productId);
        }
    }
}
