// Stand-in for Plugin.InAppBilling (the store's billing service, not served here). It answers unpaid: a
// purchase is never completed and no purchase is listed, unless a test places one in TestPurchases.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Plugin.InAppBilling
{
    public enum ItemType { InAppPurchase, Subscription }

    public enum PurchaseState { Unknown, Purchased, Canceled, PaymentPending, Failed }

    public class InAppBillingPurchase
    {
        public string Id { get; set; }
        public string ProductId { get; set; }
        public string PurchaseToken { get; set; }
        public string TransactionIdentifier { get; set; }
        public PurchaseState State { get; set; }
    }

    public class InAppBillingImplementation
    {
        /// <summary>Purchases the store holds; only tests place any here.</summary>
        public static List<InAppBillingPurchase> TestPurchases { get; } = new List<InAppBillingPurchase>();

        public Task<bool> ConnectAsync(bool enablePendingPurchases = true) => Task.FromResult(true);

        public Task DisconnectAsync() => Task.CompletedTask;

        public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType) =>
            Task.FromResult(TestPurchases.FirstOrDefault(p => p.ProductId == productId)
                ?? new InAppBillingPurchase { ProductId = productId, State = PurchaseState.Canceled });

        public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType) =>
            Task.FromResult<IEnumerable<InAppBillingPurchase>>(TestPurchases.ToList());

        public Task<IEnumerable<(string Id, bool Success)>> FinalizePurchaseAsync(params string[] transactionIdentifier) =>
            Task.FromResult(transactionIdentifier.Select(id => (id, TestPurchases.Any(p => p.TransactionIdentifier == id))));
    }

    public static class CrossInAppBilling
    {
        public static InAppBillingImplementation Current { get; } = new InAppBillingImplementation();
    }
}
