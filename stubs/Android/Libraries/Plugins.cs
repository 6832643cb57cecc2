// Stand-in for Plugin.CurrentActivity, Plugin.XFInAppBilling and PhotoView (ImageViews.Photo): the current activity is the Host's; billing is a store that never charges: purchases fail unless a test sets BillingStandIn.NextPurchaseResult.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Standin;
using Android.Util;

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        Activity Activity { get; set; }
        void Init(Application application);
        void Init(Activity activity, Android.OS.Bundle bundle);
    }

    public static class CrossCurrentActivity
    {
        sealed class Impl : ICurrentActivity
        {
            /// <summary>
            /// The setter drops its value and the getter always reads Host.CurrentActivity; the
            /// plugin stores the activity it is given. Both Init overloads do nothing here, while
            /// the plugin uses them to follow the activity lifecycle.
            /// </summary>
            public Activity Activity { get => Host.CurrentActivity; set { } }
            public void Init(Application application) { }
            public void Init(Activity activity, Android.OS.Bundle bundle) { }
        }

        public static ICurrentActivity Current { get; } = new Impl();
    }
}

namespace Plugin.XFInAppBilling
{
    public enum ItemType
    {
        InAppPurchase = 0,
        Subscription = 1
    }

    public enum PurchaseState
    {
        Purchased = 0,
        Canceled = 1,
        Refunded = 2,
        Purchasing = 3,
        Failed = 4,
        Restored = 5,
        Deferred = 6,
        FreeTrial = 7,
        PaymentPending = 8,
        Pending = 9,
        Unknown = 10
    }

    public class InAppBillingProduct
    {
        public string ProductId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string LocalizedPrice { get; set; }
    }

    public class PurchaseResult
    {
        public string Sku { get; set; }
        public string PurchaseToken { get; set; }
        public PurchaseState PurchaseState { get; set; }
        public bool IsAcknowledged { get; set; }
    }

    public enum PurchaseError
    {
        UserCancelled = 1,
        BillingUnavailable = 2,
        GeneralError = 3
    }

    public class InAppBillingPurchaseException : Exception
    {
        public InAppBillingPurchaseException(PurchaseError error, string message) : base(message) { PurchaseError = error; }
        public PurchaseError PurchaseError { get; }
    }

    public interface IXFInAppBilling : IDisposable
    {
        Task<bool> ConnectAsync(ItemType itemType = ItemType.InAppPurchase);
        Task<bool> DisconnectAsync();
        Task<List<InAppBillingProduct>> GetProductsAsync(List<string> productIds, ItemType itemType = ItemType.InAppPurchase);
        Task<List<PurchaseResult>> GetPurchasesAsync(ItemType itemType = ItemType.InAppPurchase);
        Task<PurchaseResult> PurchaseAsync(string productId, ItemType itemType = ItemType.InAppPurchase, string obfuscatedAccountId = null);
        Task<bool> FinishTransaction(PurchaseResult purchase);
    }

    // The store of this stand-in: products get placeholder names and prices; a purchase is not paid (PurchaseState.Failed),
    // unless a test sets NextPurchaseResult, which answers the next purchase only.
    public static class BillingStandIn
    {
        public static PurchaseResult NextPurchaseResult { get; set; }
        public static List<PurchaseResult> Purchases { get; } = new List<PurchaseResult>();
    }

    public static class CrossXFInAppBilling
    {
        sealed class Store : IXFInAppBilling
        {
            /// <summary>
            /// Both methods report success at once and keep no connection state, so PurchaseAsync
            /// and GetPurchasesAsync work even without a ConnectAsync call first.
            /// </summary>
            public Task<bool> ConnectAsync(ItemType itemType) => Task.FromResult(true);
            public Task<bool> DisconnectAsync() => Task.FromResult(true);
            public void Dispose() { }

            public Task<List<InAppBillingProduct>> GetProductsAsync(List<string> productIds, ItemType itemType) =>
                Task.FromResult(productIds.Select(id => new InAppBillingProduct
                {
                    ProductId = id,
                    Name = id.Split('.').Last(),
                    Description = "Subscription " + id.Split('.').Last(),
                    LocalizedPrice = "€ 0,00"
                }).ToList());

            public Task<List<PurchaseResult>> GetPurchasesAsync(ItemType itemType)
            {
                lock (BillingStandIn.Purchases)
                {
                    return Task.FromResult(BillingStandIn.Purchases.ToList());
                }
            }

            public Task<PurchaseResult> PurchaseAsync(string productId, ItemType itemType, string obfuscatedAccountId)
            {
                lock (BillingStandIn.Purchases)
                {
                    var result = BillingStandIn.NextPurchaseResult ?? new PurchaseResult { Sku = productId, PurchaseState = PurchaseState.Failed };
                    BillingStandIn.NextPurchaseResult = null;
                    if (result.PurchaseState == PurchaseState.Purchased)
                    {
                        BillingStandIn.Purchases.Add(result);
                    }
                    return Task.FromResult(result);
                }
            }

            /// <summary>
            /// Acknowledging only sets the flag on the object passed in; no store is told of it.
            /// </summary>
            public Task<bool> FinishTransaction(PurchaseResult purchase)
            {
                if (purchase != null)
                {
                    purchase.IsAcknowledged = true;
                }
                return Task.FromResult(purchase != null);
            }
        }

        public static bool IsSupported => true;
        public static IXFInAppBilling Current { get; } = new Store();
    }
}

namespace ImageViews.Photo
{
    /// <summary>
    /// Only the two constructors exist here, with no zoom or pan gestures, which the PhotoView
    /// library adds to an image view.
    /// </summary>
    public class PhotoView : AndroidX.AppCompat.Widget.AppCompatImageView
    {
        public PhotoView(Context context) : base(context) { }
        public PhotoView(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }
}
