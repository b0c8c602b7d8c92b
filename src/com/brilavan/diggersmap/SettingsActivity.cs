using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Preferences;
using Android.Widget;
using com.brilavan.diggersmap.Helpers;

namespace com.brilavan.diggersmap
{
    /// <summary>
    /// Settings: the map type, the dataset, and the in-app purchases.
    /// </summary>
    [Activity(Label = "Settings")]
    public class SettingsActivity : BaseActivity
    {
        public const string InAppPurchaseGoldProductId = MapFragment.ItemNamePrefix + "gold";
        public const string InAppPurchaseGemstoneProductId = MapFragment.ItemNamePrefix + "gemstone";
        public const string InAppPurchaseBonusPackProductId = MapFragment.ItemNamePrefix + "bonuspack";
        public const string InAppPurchaseMegaPackProductId = MapFragment.ItemNamePrefix + "megapack";
        public const string InAppPurchaseAdFreeProductId = MapFragment.ItemNamePrefix + "adfree";
        private const int SelectDatasetRequestCode = 1;
        private static readonly List<string> MapTypes = new List<string> { "Normal", "Satellite", "Hybrid" };

        protected override int LayoutResource
        {
            get { return Resource.Layout.Settings; }
        }

        public static bool IsAdFreeItemPurchased()
        {
            return InAppBillingHelper.IsItemPurchased(InAppPurchaseAdFreeProductId) ||
                   InAppBillingHelper.IsItemPurchased(InAppPurchaseMegaPackProductId);
        }

        public static bool IsBonusPackItemPurchased()
        {
            return InAppBillingHelper.IsItemPurchased(InAppPurchaseBonusPackProductId) ||
                   InAppBillingHelper.IsItemPurchased(InAppPurchaseMegaPackProductId);
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            var preferences = PreferenceManager.GetDefaultSharedPreferences(this);
            var mapTypeText = FindViewById<TextView>(Resource.Id.settings_map_type);
            mapTypeText.Text = "Map type: " + preferences.GetString("map_type", MapTypes[0]);
            var mapTypeList = FindViewById<ListView>(Resource.Id.settings_map_types);
            mapTypeList.Adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleListItem1, MapTypes);
            mapTypeList.ItemClick += (sender, e) =>
            {
                preferences.Edit().PutString("map_type", MapTypes[e.Position]).Commit();
                mapTypeText.Text = "Map type: " + MapTypes[e.Position];
            };

            var datasetButton = FindViewById<Button>(Resource.Id.settings_dataset);
            datasetButton.Text = "Dataset: " + SelectDatasetActivity.SelectedMineral;
            datasetButton.Click += (sender, e) =>
                StartActivityForResult(new Intent(this, typeof(SelectDatasetActivity)), SelectDatasetRequestCode);

            FindViewById<Button>(Resource.Id.settings_ad_free).Click += async (sender, e) =>
                await InAppBillingHelper.BuyProductAsync(InAppPurchaseAdFreeProductId, this);
            FindViewById<Button>(Resource.Id.settings_bonus_pack).Click += (sender, e) =>
                InAppBillingHelper.BuyBonusPack(this);
            FindViewById<Button>(Resource.Id.settings_mega_pack).Click += async (sender, e) =>
                await InAppBillingHelper.BuyMegaPackAsync();
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // A dataset was chosen: back to the map, which reloads with it.
            if (requestCode == SelectDatasetRequestCode && resultCode == Result.Ok)
            {
                Finish();
            }
        }
    }
}
