// Stand-ins for the outside services the app calls: AdMob (a banner view that shows what it was
// asked to load), Flurry (events go to the device's log), AndHUD (the HUD text the device shows)
// and Plugin.InAppBilling (a store that connects, knows no product and no purchase, and ends every
// purchase unpaid; only a test's own call may give it products or let a purchase succeed).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.Views;
using StandIn;

namespace Android.Gms.Ads
{
    public class AdSize : Java.Lang.Object
    {
        public static readonly AdSize Banner = new AdSize("BANNER");
        readonly string name;
        AdSize(string name) { this.name = name; }
        public override string ToString() => name;
    }

    public class AdRequest : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object
        {
            public AdRequest Build() => new AdRequest();
        }
    }

    public class AdView : View
    {
        public AdView(Context context) : base(context) { }

        public AdSize AdSize { get; set; }
        public string AdUnitId { get; set; }
        public bool IsLoaded { get; private set; }

        /// <summary>
        /// Marks the banner loaded at once, with no network request and no ad listener callback;
        /// the Mobile Ads SDK loads the ad asynchronously.
        /// </summary>
        public void LoadAd(AdRequest request) => IsLoaded = true;
    }
}

namespace Flurry.Analytics
{
    public static class FlurryAgent
    {
        public static void LogEvent(string eventId) => Host.AddLog("Flurry event: " + eventId);
    }
}

namespace AndroidHUD
{
    public enum MaskType { Clear, Black }

    public class AndHUD
    {
        public static AndHUD Shared { get; } = new AndHUD();

        /// <summary>
        /// Only the status text is kept; the progress and mask arguments are ignored and nothing is
        /// drawn, where AndHUD shows a dialog with them.
        /// </summary>
        public void Show(Context context, string status = null, int progress = -1, MaskType maskType = MaskType.Black) => Host.Hud = status;
        public void Dismiss(Context context = null) => Host.Hud = null;
    }
}

namespace Plugin.InAppBilling
{
    public enum ItemType { InAppPurchase }
    public enum PurchaseState { Purchased }
    public enum PurchaseError { BillingUnavailable, UserCancelled, ItemUnavailable }

    public class InAppBillingProduct
    {
        public string ProductId { get; set; }
        public string LocalizedPrice { get; set; }
        public string OriginalPrice { get; set; }
    }

    public class InAppBillingPurchase
    {
        public string ProductId { get; set; }
        public string PurchaseToken { get; set; }
        public PurchaseState State { get; set; }
    }

    public class InAppBillingPurchaseException : Exception
    {
        public InAppBillingPurchaseException(PurchaseError error) : base(error.ToString()) { }
    }

    public interface IInAppBillingVerifyPurchase { }

    public interface IInAppBilling
    {
        Task<bool> ConnectAsync(bool enablePendingPurchases = true);
        Task DisconnectAsync();
        Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds);
        Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType);
        Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, IInAppBillingVerifyPurchase verifyPurchase = null);
        Task<bool> AcknowledgePurchaseAsync(string purchaseToken);
        Task<bool> ConsumePurchaseAsync(string productId, string purchaseToken);
    }

    public static class CrossInAppBilling
    {
        public static IInAppBilling Current { get; } = new InAppBillingImplementation();
    }

    public class InAppBillingImplementation : IInAppBilling
    {
        readonly List<InAppBillingPurchase> purchases = new List<InAppBillingPurchase>();
        bool connected;

        /// <summary>What the store sells: empty unless a test adds to it.</summary>
        public List<InAppBillingProduct> Products { get; } = new List<InAppBillingProduct>();

        /// <summary>Whether a purchase is paid: false unless a test sets it.</summary>
        public bool PurchasesSucceed { get; set; }

        /// <summary>Completes when the store answers: at once unless a test holds it back.</summary>
        public Task Answer { get; set; } = Task.CompletedTask;

        /// <summary>
        /// The pending-purchases flag is ignored; the connection succeeds once Answer completes.
        /// </summary>
        public async Task<bool> ConnectAsync(bool enablePendingPurchases = true)
        {
            await Answer;
            return connected = true;
        }

        public Task DisconnectAsync()
        {
            connected = false;
            return Task.CompletedTask;
        }

        void EnsureConnected()
        {
            if (!connected) throw new InAppBillingPurchaseException(PurchaseError.BillingUnavailable);
        }

        public Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds)
        {
            EnsureConnected();
            return Task.FromResult<IEnumerable<InAppBillingProduct>>(Products.Where(p => productIds.Contains(p.ProductId)).ToList());
        }

        /// <summary>
        /// The item type is ignored, and only purchases made since this object was created are
        /// returned, not the account's history kept by the store.
        /// </summary>
        public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType)
        {
            EnsureConnected();
            return Task.FromResult<IEnumerable<InAppBillingPurchase>>(purchases.ToList());
        }

        public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, IInAppBillingVerifyPurchase verifyPurchase = null)
        {
            EnsureConnected();
            if (!Products.Any(p => p.ProductId == productId)) throw new InAppBillingPurchaseException(PurchaseError.ItemUnavailable);
            if (!PurchasesSucceed)
            {
                Host.AddLog("Billing: purchase of " + productId + " not paid");
                throw new InAppBillingPurchaseException(PurchaseError.UserCancelled);
            }
            var purchase = new InAppBillingPurchase { ProductId = productId, PurchaseToken = Guid.NewGuid().ToString(), State = PurchaseState.Purchased };
            purchases.Add(purchase);
            Host.AddLog("Billing: purchased " + productId);
            return Task.FromResult(purchase);
        }

        /// <summary>
        /// Only checks that the token belongs to a purchase made here; no acknowledgement reaches a
        /// store.
        /// </summary>
        public Task<bool> AcknowledgePurchaseAsync(string purchaseToken)
        {
            EnsureConnected();
            return Task.FromResult(purchases.Any(p => p.PurchaseToken == purchaseToken));
        }

        public Task<bool> ConsumePurchaseAsync(string productId, string purchaseToken)
        {
            EnsureConnected();
            return Task.FromResult(purchases.RemoveAll(p => p.ProductId == productId && p.PurchaseToken == purchaseToken) > 0);
        }
    }
}
