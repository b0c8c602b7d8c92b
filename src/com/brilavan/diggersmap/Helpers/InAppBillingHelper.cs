/*
 * Wraps Plugin.InAppBilling to load store product info and existing purchases into static caches,
 * record owned products in settings, and run purchases. StartSetupAsync must run first: it fills
 * _products, which MakePurchaseAsync and the price lookups depend on, then _purchases, and then
 * calls the refresh action. Each billing call connects, does one operation and disconnects in a
 * finally block. Requests for the ad-free, gold or gemstone products, and BuyBonusPack, first show
 * a yes/no dialog that offers a larger pack. IsItemPurchased treats a product as owned if either
 * its stored setting or the cached purchase list says so.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using Android.App;
using Android.Content;
using Plugin.InAppBilling;
using com.brilavan.utils;

namespace com.brilavan.diggersmap.Helpers
{
    internal class InAppBillingHelper
    {
        /// <summary>
        /// Product ids are sent to the store in chunks of at most this many per query (see
        /// GetProductsAsync).
        /// </summary>
        private const int InAppBillingMaxItemsCount = 16;

        /// <summary>
        /// Stays null until a product query returns at least one product, and after that it is
        /// never reloaded.
        /// </summary>
        private static List<InAppBillingProduct> _products;
        /// <summary>
        /// Stays null until a purchase query returns a non-null result, and is replaced on each
        /// such query.
        /// </summary>
        private static List<InAppBillingPurchase> _purchases;
        /// <summary>
        /// Kept so OnProductPurchasedAsync can refresh the UI after a later purchase.
        /// </summary>
        private static Action _refreshUiAction;

        internal static async Task StartSetupAsync(Activity context, Action refreshUiAction)
        {
            // Stored before any await so the callback is available even if setup fails partway.
            _refreshUiAction = refreshUiAction; 

            //get IDs for all NON-promo products/SKUs we have, encase some were manually purchased
            await GetProductsAsync(SelectDatasetActivity.GetNonPromotionalProductIds().ToArray());

            // Products are loaded before purchases, so MakePurchaseAsync can find products once
            // setup completes.
            await GetPurchasedItemsAsync();
            refreshUiAction?.Invoke();
        }

        internal static bool IsItemPurchased(string productId)
        {
            bool isPurchased = false;
            // The setting is read first, so ownership survives restarts and failed store
            // connections.
            var settings = new DroidSettingService();

            try
            {
                // If the read with the last argument true throws, the catch retries the same key
                // with false.
                isPurchased |= settings.GetSetting<bool>(productId, true); 
            }
            catch (Exception ex)
            {
                Console.Out.WriteLine("Failed to reading setting " + productId + " with error: " + ex.Message);
                isPurchased |= settings.GetSetting<bool>(productId, false);
            }

            // The cached store list counts even when the stored flag is missing or false.
            if (_purchases != null)
                isPurchased |= _purchases.Any(x => x.ProductId == productId);

            return isPurchased;
        }

        internal static async Task<bool> BuyProductAsync(string productId, Context context)
        {
            // The bonus pack is bought directly, with no upsell dialog.
            if (productId == SettingsActivity.InAppPurchaseBonusPackProductId)
            {
                var success = await MakePurchaseAsync(productId);
                return success;
            }

            // Any id other than the four named packs is bought directly, so only ad-free, gold and
            // gemstone fall through to the dialog.
            if (productId != SettingsActivity.InAppPurchaseBonusPackProductId &&
                productId != SettingsActivity.InAppPurchaseAdFreeProductId &&
                productId != SettingsActivity.InAppPurchaseGoldProductId &&
                productId != SettingsActivity.InAppPurchaseGemstoneProductId)
            {
                bool result = await MakePurchaseAsync(productId);
                return result;
            }

            // Runs after the user answers: Yes buys the bonus pack instead of the requested
            // product, and No buys the original product; the purchase result is discarded here.
            Action<bool> onResult = async flag =>
            {
                if (flag)
                {
                    productId = SettingsActivity.InAppPurchaseBonusPackProductId;
                }

                await MakePurchaseAsync(productId);
            };

            // The dialog shows the bonus pack's price, not the price of the requested product.
            var localizedPrice = GetProductLocalizedPrice(SettingsActivity.InAppPurchaseBonusPackProductId);
            // When the price is empty, the message is formatted with an empty string and shows no
            // price phrase.
            if (!string.IsNullOrEmpty(localizedPrice))
                localizedPrice = String.Format(" " + MyApplication.AppContext.Resources.GetString(Resource.String.OrForPrice), localizedPrice);

            var purchaseTitle = MyApplication.AppContext.Resources.GetString(Resource.String.PurchaseTitle);
            var popupMessage = MyApplication.AppContext.Resources.GetString(Resource.String.BonusPackPopupMessage);

            MessageBoxHelper.Show(context, onResult, String.Format(popupMessage, localizedPrice), purchaseTitle, MessageBoxButton.YesNo);
            // Returns before the user answers, so false only means nothing has been bought yet; a
            // later success is reported through the refresh action.
            return false;

        }

        /// <summary>
        /// Returns an empty string when products are not loaded or the id is unknown, otherwise
        /// LocalizedPrice or, if that is blank, OriginalPrice.
        /// </summary>
        internal static string GetProductLocalizedPrice(string productId)
        {
            var localizedPrice = string.Empty;

            if (_products == null)
                return localizedPrice;
            
            var product = _products.FirstOrDefault(e => e.ProductId == productId);
            if (product == null)
                return localizedPrice;

            if (!string.IsNullOrWhiteSpace(product.LocalizedPrice))
                return product.LocalizedPrice;

            // if no localized price, fallback to OriginalPrice
            return product.OriginalPrice;
        }

        internal static void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        /// <summary>
        /// Mirrors IsItemPurchased: the write is tried with the last argument true and, if it
        /// throws, repeated with false.
        /// </summary>
        internal static void MarkItemAsPurchased(string productId, bool flag)
        {
            var settings = new DroidSettingService();

            try
            {
                settings.SetSetting<bool>(productId, flag, true);
            }
            catch (Exception ex)
            {
                Console.Out.WriteLine("Failed to writing setting " + productId + " with error: " + ex.Message);
                settings.SetSetting<bool>(productId, flag, false);
            } 
        }

        internal static void Disconnect()
        {
        }

        private static async Task GetProductsAsync(string[] productIds)
        {
            // Products load at most once per process; later calls return at once after a
            // successful load.
            if (_products != null && _products.Any())
                return;

            if (productIds == null || !productIds.Any())
                return;

            try
            {
                var resultProducts = new List<InAppBillingProduct>();
                // For example, 35 ids are queried as batches of 16, 16 and 3, each with its own
                // connect and disconnect.
                foreach (var batchIds in productIds.IntoBatches(InAppBillingMaxItemsCount))
                {
                    if (batchIds == null)
                        continue;
                    var products = await GetProductsInternalAsync(batchIds.ToArray());
                    if (products != null)
                        resultProducts.AddRange(products);
                }
                // An empty result leaves _products null, so a later call can retry the load.
                if (resultProducts.Any())
                {
                    _products = new List<InAppBillingProduct>();
                    foreach (var product in resultProducts)
                    {
                        _products.Add(product);
                    }
                }
            }
            catch (InAppBillingPurchaseException purchaseEx)
            {
                // Errors are swallowed and leave the cache as it was.
                return;
            }
            catch (Exception ex)
            {
                return;
            }
        }

        /// <summary>
        /// Returns an empty list rather than null when there are no ids, the connection fails or an
        /// exception occurs.
        /// </summary>
        private static async Task<List<InAppBillingProduct>> GetProductsInternalAsync(string[] productIds)
        {
            var resultProducts = new List<InAppBillingProduct>();

            if (productIds == null || !productIds.Any())
                return  resultProducts;

            var billing = CrossInAppBilling.Current;
            try
            {
                //try to connect
                var connected = await billing.ConnectAsync(true);
                if (!connected)
                    return resultProducts;

                //check purchases
                var productsTask = billing.GetProductInfoAsync(ItemType.InAppPurchase, productIds);
                var products = await productsTask;

                if (products != null && products.Any())
                {
                    foreach (var product in products)
                    {
                        resultProducts.Add(product);
                    }
                }
            }
            catch (InAppBillingPurchaseException purchaseEx)
            {
                return resultProducts;
            }
            catch (Exception ex)
            {
                return resultProducts;
            }
            finally
            {
                //disconnect from the billing service
                await billing.DisconnectAsync();
            }

            return resultProducts;
        }

        /// <summary>
        /// Queries owned in-app purchases, caches them, and writes a true setting for each one.
        /// </summary>
        private static async Task GetPurchasedItemsAsync()
        {
            var billing = CrossInAppBilling.Current;
            try
            {
                //try to connect
                var connected = await billing.ConnectAsync(true);
                if (connected)
                {
                    //check purchases
                    var purchases = await billing.GetPurchasesAsync(ItemType.InAppPurchase);

                    if (purchases != null)
                    {
                        // A non-null but empty result clears the cache.
                        _purchases = new List<InAppBillingPurchase>();
                        if (purchases.Any())
                        {
                            foreach (var purchase in purchases)
                            {
                                _purchases.Add(purchase);

                            }
                        }

                    }
                    
                    // Also runs when the store returned null, in which case it re-marks whatever
                    // _purchases already held (or nothing if still null).
                    MarkItemsAsPurchased(_purchases);
                }
            }
            catch (InAppBillingPurchaseException purchaseEx)
            {

            }
            catch (Exception ex)
            {
            }
            finally
            {
                //disconnect from the billing service
                await billing.DisconnectAsync();
            }

            
        }

        /// <summary>
        /// Only ever writes true, so stored flags are not cleared by this path.
        /// </summary>
        private static void MarkItemsAsPurchased(List<InAppBillingPurchase> purchases)
        {
            if (purchases == null)
                return;

            foreach (var purchase in purchases)
            {
                Console.Out.WriteLine("Mark item as purchased: " + purchase.ProductId);
                MarkItemAsPurchased(purchase.ProductId, true);
            }
        }

        private static async Task<bool> MakePurchaseAsync(string productId)
        {
            // The product must already be in _products from StartSetupAsync; otherwise no purchase
            // is attempted.
            if (_products == null)
                return false;
            

            if (productId == null)
                return false;

            var product = _products.FirstOrDefault(x => x.ProductId == productId);
                
            if (product == null)
                return false;
                
            var billing = CrossInAppBilling.Current;
            try
            {
                //try to connect
                var connected = await billing.ConnectAsync(true);
                if (!connected)
                    return false;

                // A null verifier is passed, so the purchase is not checked by a custom verifier.
                IInAppBillingVerifyPurchase verifyPurchase = null;

                //purchase the item
                var purchase = await billing.PurchaseAsync(productId, ItemType.InAppPurchase, verifyPurchase);

                // States other than Purchased fall through to the final return false.
                if (purchase == null)
                {
                    return false;
                }
                else if (purchase.State == PurchaseState.Purchased)
                {
                    //Acknowledge --- Only for NON-Consumable Products
                    //purchase was successful
                    await billing.AcknowledgePurchaseAsync(purchase.PurchaseToken);

                    // let main app know it was successful
                    await OnProductPurchasedAsync(purchase.ProductId);

                    return true;
                }
            }
            catch (InAppBillingPurchaseException purchaseEx)
            {
            }
            catch (Exception ex)
            {
            }
            finally
            {
                //disconnect from the billing service
                await billing.DisconnectAsync();
            }

            return false;
        }

        /// <summary>
        /// Re-reads all purchases so the new item reaches _purchases and settings before the UI
        /// refresh runs.
        /// </summary>
        private static async Task OnProductPurchasedAsync(string productId)
        {
            Console.Out.WriteLine("Successfully purchased item {0}", productId);

            // Automatically restore purchased items to ensure that ad removal and/or special purchases are restored. This is best so users don't miss out on anything.
            await GetPurchasedItemsAsync();

            if (_refreshUiAction != null)
                _refreshUiAction();
        }

        /// <summary>
        /// Consumes a purchase only when it is in the Purchased state; returns false for null
        /// input, a failed connection, other states or errors.
        /// </summary>
        private static async Task<bool> ConsumePurchase(InAppBillingPurchase purchase)
        {
            if (purchase == null)
                return false;

            var billing = CrossInAppBilling.Current;
            try
            {
                //try to connect
                var connected = await billing.ConnectAsync(true);
                if (!connected)
                    return false;

                if (purchase.State == PurchaseState.Purchased)
                {
                    var consumedItem = await CrossInAppBilling.Current.ConsumePurchaseAsync(purchase.ProductId, purchase.PurchaseToken);
                    return consumedItem;
                }
            }
            catch (InAppBillingPurchaseException purchaseEx)
            {
            }
            catch (Exception ex)
            {
            }
            finally
            {
                //disconnect from the billing service
                await billing.DisconnectAsync();
            }

            return false;
        }

        /// <summary>
        /// Shows a dialog offering the mega pack: Yes buys the mega pack, and No buys the bonus
        /// pack; the message shows the mega pack price.
        /// </summary>
        public static void BuyBonusPack(Context context)
        {
            var productId = SettingsActivity.InAppPurchaseBonusPackProductId;

            Action<bool> onResult = async flag =>
            {
                if (flag)
                {
                    productId = SettingsActivity.InAppPurchaseMegaPackProductId;
                }

                await MakePurchaseAsync(productId);
            };

            var localizedPrice = GetProductLocalizedPrice(SettingsActivity.InAppPurchaseMegaPackProductId);
            if (!string.IsNullOrEmpty(localizedPrice))
                localizedPrice = String.Format(" " + MyApplication.AppContext.Resources.GetString(Resource.String.OrForPrice), localizedPrice);
            var purchaseTitle = MyApplication.AppContext.Resources.GetString(Resource.String.PurchaseTitle);
            var popupMessage = MyApplication.AppContext.Resources.GetString(Resource.String.BonusPackSmallPopupMessage);

            MessageBoxHelper.Show(context, onResult, String.Format(popupMessage, localizedPrice), purchaseTitle, MessageBoxButton.YesNo);

        }

        /// <summary>
        /// Buys the mega pack directly; false unless the store reports it as Purchased.
        /// </summary>
        public static async Task<bool> BuyMegaPackAsync()
        {
            var success = await MakePurchaseAsync(SettingsActivity.InAppPurchaseMegaPackProductId);
            return success;
        }
    }
}
