/*
 * Wraps the in-app billing plugin to buy and acknowledge subscriptions. A subscribe call first
 * looks up the single product through GetProducts, which also queries existing purchases. It then
 * starts the purchase and acknowledges it if it completed. Results and error messages go to the
 * caller's callbacks instead of being thrown. When GetProducts is given no list, it asks for the
 * three product constants in a fixed order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.XFInAppBilling;

namespace RaltaBex.Droid.Helpers
{
    public class IAPManager
    {
        public const string OneYearSubscription = "nl.lorsaro.devoted";
        public const string OneMonthSubscription = "nl.lorsaro.devoted.onemonth";
        public const string ThreeMonthSubscription = "nl.lorsaro.devoted.threemonthsubscription";

        public IAPManager() { }

        public static async Task SubscribeOneYear(Action<string> errorCallback, Action<PurchaseResult> purchaseCallback)
        {
            await SubscribeToProduct(OneYearSubscription, errorCallback, purchaseCallback);
        }

        public static async Task SubscribeOneMonth(Action<string> errorCallback, Action<PurchaseResult> purchaseCallback)
        {
            await SubscribeToProduct(OneMonthSubscription, errorCallback, purchaseCallback);
        }

        public static async Task SubscribeThreeMonths(Action<string> errorCallback, Action<PurchaseResult> purchaseCallback)
        {
            await SubscribeToProduct(ThreeMonthSubscription, errorCallback, purchaseCallback);
        }

        /// <summary>
        /// Every failure ends in errorCallback with the exception's message. An unsupported
        /// platform gives an empty list, so First throws. A product the store did not return leaves
        /// a null entry, and reading its ProductId throws.
        /// </summary>
        private static async Task SubscribeToProduct(string productId, Action<string> errorCallback, Action<PurchaseResult> purchaseCallback)
        {
            try
            {
                var productIds = new List<string> { productId };
                var products = await GetProducts(productIds);
                var product = products.First();

                var res = await CrossXFInAppBilling.Current.PurchaseAsync(product.ProductId, ItemType.Subscription);
                
                // Only completed purchases are acknowledged, and the acknowledge result is
                // ignored. purchaseCallback receives every returned result, whatever its state.
                if (res.PurchaseState == PurchaseState.Purchased)
                {
                    await AcknowledgePurchase(res);
                }
                
                purchaseCallback?.Invoke(res);
            }
            catch (Exception err)
            {
                errorCallback?.Invoke(err.Message);
            }
        }

        public static async Task<List<InAppBillingProduct>> GetProducts(List<string> products = null)
        {
            if (!CrossXFInAppBilling.IsSupported)
            {
                return new List<InAppBillingProduct>();
            }

            // The result of the previous-purchases query is discarded here; only the query itself
            // runs.
            await GetPreviousPurchases();

            var skuList = products ?? new List<string>
            {
                OneMonthSubscription,
                ThreeMonthSubscription,
                OneYearSubscription,
            };

            var result = await CrossXFInAppBilling.Current.GetProductsAsync(skuList, ItemType.Subscription);

            var skuProducts = new List<InAppBillingProduct>();

            // Entries follow the order of skuList, not the store's order. List.Find returns null
            // for an id the store did not return, so entries can be null; a null result list also
            // yields null entries.
            foreach (var sku in skuList)
            {
                try
                {
                    skuProducts.Add(result?.Find(p => p.ProductId == sku));
                } catch (Exception) { }
            }

            return skuProducts;
        }

        /// <summary>
        /// Returns the first subscription purchase, or null when there are none or the query
        /// throws.
        /// </summary>
        public static async Task<PurchaseResult> GetPreviousPurchases()
        {
            try
            {
                var purchases = await CrossXFInAppBilling.Current.GetPurchasesAsync(ItemType.Subscription);
                return purchases?.FirstOrDefault();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Finishing the transaction acknowledges the purchase; an exception is reported as false.
        /// </summary>
        public static async Task<bool> AcknowledgePurchase(PurchaseResult purchase)
        {
            try
            {
                var res = await CrossXFInAppBilling.Current.FinishTransaction(purchase);

                return res;
            }
            catch (Exception)
            {
                return false;
            }
        }

    }
}
