using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.OS;
using Android.Widget;
using com.brilavan.diggersmap.Helpers;
using com.brilavan.utils;

namespace com.brilavan.diggersmap
{
    /// <summary>
    /// Lists "All Datasets" and the commodities; a free or purchased one becomes the map's dataset,
    /// a locked one is offered for purchase.
    /// </summary>
    [Activity(Label = "Select Dataset")]
    public class SelectDatasetActivity : BaseActivity
    {
        private const string AllDatasets = "All Datasets";
        private const string SelectedMineralSettingName = "Selected Mineral";

        protected override int LayoutResource
        {
            get { return Resource.Layout.SelectDataset; }
        }

        public static string SelectedMineral
        {
            get { return Setting.GetSetting(SelectedMineralSettingName) ?? AllDatasets; }
            set { Setting.SetSetting(SelectedMineralSettingName, value); }
        }

        public static List<string> GetNonPromotionalProductIds()
        {
            return new List<string>
            {
                SettingsActivity.InAppPurchaseGoldProductId,
                SettingsActivity.InAppPurchaseGemstoneProductId,
                SettingsActivity.InAppPurchaseBonusPackProductId,
                SettingsActivity.InAppPurchaseMegaPackProductId,
                SettingsActivity.InAppPurchaseAdFreeProductId,
            };
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            var datasets = new List<string> { AllDatasets }.Concat(DataAccess.Repository.GetCommodityNames()).ToList();
            var list = FindViewById<ListView>(Resource.Id.dataset_list);
            list.Adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleListItem1, datasets);
            list.ItemClick += async (sender, e) =>
            {
                var name = datasets[e.Position];
                if (name == AllDatasets || MapFragment.IsMineralAvailable(name))
                {
                    SelectedMineral = name;
                    SetResult(Result.Ok);
                    Finish();
                    return;
                }

                await InAppBillingHelper.BuyProductAsync(MapFragment.ItemNamePrefix + name.ToLower(), this);
            };
        }
    }
}
