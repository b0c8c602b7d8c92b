/*
 * Runs the app's main screen: a navigation drawer that swaps the content fragment and toggles a
 * set of status filters, which are stored as one semicolon-joined setting. Drawer page items go
 * through ListItemClicked to replace the content frame. Status items flip that status's membership
 * in SelectedStatuses, swap its checkbox icon and ask the map fragment to refresh its locations.
 * LoadStatuses copies the stored selection onto the icons at startup and again from the billing
 * callback. Static _instance and AllStatuses are shared with the static members; _instance lives
 * from OnCreate to OnDestroy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using AndroidX.AppCompat.App;
using AndroidX.DrawerLayout.Widget;
using AndroidX.Fragment.App;
using com.brilavan.diggersmap.Helpers;
using com.brilavan.utils;
using Google.Android.Material.Navigation;

namespace com.brilavan.diggersmap
{
    [Activity(Label = "@string/app_name", MainLauncher = false)]
    public class HomeView : BaseActivity
	{
        DrawerLayout drawerLayout;
        NavigationView navigationView;
        /// <summary>
        /// Passed to the nag-message helper as this app's identifier.
        /// </summary>
        public const string ApplicationId = "00000000-0000-0000-0000-000000000000";
        /// <summary>
        /// Key under which the selected statuses are saved as a single string.
        /// </summary>
        const string SelectedStatusesSettingName = "Selected Statuses";
        /// <summary>
        /// Static callbacks reach the live activity through this, so it must be null once the
        /// activity is destroyed.
        /// </summary>
        static HomeView _instance;
        /// <summary>
        /// SelectedStatuses falls back to a copy of this when nothing is stored, and yields null
        /// before OnCreate fills it.
        /// </summary>
        static List<string> AllStatuses;

        /// <summary>
        /// Supplies the layout resource id to BaseActivity.
        /// </summary>
        protected override int LayoutResource
        {
            get { return Resource.Layout.homeView; }
        }

        protected override async void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

            // Must be filled before LoadStatuses or any SelectedStatuses read, since the getter's
            // default depends on it.
            AllStatuses = new List<string> { "Occurrence", "Past Producer", "Plant", "Producer", "Prospect", "Unknown" };

            drawerLayout = FindViewById<DrawerLayout>(Resource.Id.drawerLayout);
            SupportActionBar.SetHomeAsUpIndicator(Resource.Drawable.ic_menu_white_24dp);
            navigationView = FindViewById<NavigationView>(Resource.Id.nav_view);
            // Page items close the drawer; status items leave it open, so several filters can be
            // changed in one visit.
            navigationView.NavigationItemSelected += (sender, e) =>
            {
                switch (e.MenuItem.ItemId)
                {
                    case Resource.Id.nav_map:
                        ListItemClicked(0);
                        drawerLayout.CloseDrawers();
                        break;
                    case Resource.Id.nav_favorites:
                        ListItemClicked(1);
                        drawerLayout.CloseDrawers();
                        break;
                    case Resource.Id.nav_search:
                        ListItemClicked(2);
                        drawerLayout.CloseDrawers();
                        break;
                    case Resource.Id.nav_about:
                        ListItemClicked(4);
                        drawerLayout.CloseDrawers();
                        break;
                    case Resource.Id.declaration_occurrence:
                        RefreshMenuItem(e.MenuItem, "Occurrence");
                        MapFragment.Instance.RefreshLocationsAfterSelectionUpdates();
                        break;
                    case Resource.Id.declaration_past_producer:
                        RefreshMenuItem(e.MenuItem, "Past Producer");
                        MapFragment.Instance.RefreshLocationsAfterSelectionUpdates();
                        break;
                    case Resource.Id.declaration_plant:
                        RefreshMenuItem(e.MenuItem, "Plant");
                        MapFragment.Instance.RefreshLocationsAfterSelectionUpdates();
                        break;
                    case Resource.Id.declaration_producer:
                        RefreshMenuItem(e.MenuItem, "Producer");
                        MapFragment.Instance.RefreshLocationsAfterSelectionUpdates();
                        break;
                    case Resource.Id.declaration_prospect:
                        RefreshMenuItem(e.MenuItem, "Prospect");
                        MapFragment.Instance.RefreshLocationsAfterSelectionUpdates();
                        break;
                    case Resource.Id.declaration_unknown:
                        RefreshMenuItem(e.MenuItem, "Unknown");
                        MapFragment.Instance.RefreshLocationsAfterSelectionUpdates();
                        break;
                    default:
                        break;

                }
            };


            // Only on first creation; after recreation the fragment manager restores the shown
            // fragment, and replacing it here would reset the user to the map.
            if (savedInstanceState == null)
            {
                ListItemClicked(0);
            }
            // Runs after navigationView is assigned, because GetMenuItemByStatusName returns null
            // without it.
            LoadStatuses();


            // Set before billing setup is awaited, so UpdateUiForPurchases can already find this
            // activity.
            _instance = this;
            NagMessageHelper.ShowNagMessageIfAvailable(ApplicationId, this);

            // Billing setup is awaited last, so a slow store holds back neither the drawer nor the
            // map. UpdateUiForPurchases is static and reaches this activity through _instance.
            await InAppBillingHelper.StartSetupAsync(this, UpdateUiForPurchases);
        }

        /// <summary>
        /// Any name other than exactly "Gemstone" gives the gold product id, e.g. "Silver" returns
        /// the gold id.
        /// </summary>
        private static string GetProductIdByName(string item)
        {
            var productId = SettingsActivity.InAppPurchaseGoldProductId;
            if (item == "Gemstone") productId = SettingsActivity.InAppPurchaseGemstoneProductId;
            return productId;
        }

        /// <summary>
        /// Reads the stored list, adds or removes the status, swaps the icon and writes the list
        /// back. Example: stored "Plant;Prospect", toggling "Plant" stores "Prospect" and shows it
        /// unchecked.
        /// </summary>
        private void RefreshMenuItem(IMenuItem menuItem, string item)
        {
            var statuses = SelectedStatuses;
            if (!statuses.Contains(item))
            {
                statuses.Add(item);
                menuItem.SetIcon(Resource.Drawable.ic_cb_checked);
                SelectedStatuses = statuses;
            }
            else if (statuses.Contains(item))
            {
                statuses.Remove(item);
                menuItem.SetIcon(Resource.Drawable.ic_cb_unchecked);
                SelectedStatuses = statuses;
            }
        }

        /// <summary>
        /// Names outside the five listed fall through to the Unknown item.
        /// </summary>
        private IMenuItem GetMenuItemByStatusName(string status)
        {
            if (navigationView == null) return null;
            switch (status)
            {
                case "Occurrence":
                    return navigationView.Menu.FindItem(Resource.Id.declaration_occurrence);
                case "Past Producer":
                    return navigationView.Menu.FindItem(Resource.Id.declaration_past_producer);
                case "Plant":
                    return navigationView.Menu.FindItem(Resource.Id.declaration_plant);
                case "Producer":
                    return navigationView.Menu.FindItem(Resource.Id.declaration_producer);
                case "Prospect":
                    return navigationView.Menu.FindItem(Resource.Id.declaration_prospect);
                default:
                    return navigationView.Menu.FindItem(Resource.Id.declaration_unknown);
            }
        }

        /// <summary>
        /// Changes only icons; the stored selection is left as it is.
        /// </summary>
        private void LoadStatuses()
        {
            foreach (var status in AllStatuses)
            {
                var menuItem = GetMenuItemByStatusName(status);
                // IndexOf above -1 means the status is in the stored list.
                if (SelectedStatuses.IndexOf(status) > -1)
                {
                    menuItem.SetIcon(Resource.Drawable.ic_cb_checked);
                }
                else
                {
                    menuItem.SetIcon(Resource.Drawable.ic_cb_unchecked);
                }
            }
        }

        /// <summary>
        /// Each read builds a fresh list, so edits to it are not saved until the list is assigned
        /// back through the setter.
        /// </summary>
        public static List<string> SelectedStatuses
        {
            get
            {
                var statusesSetting = Setting.GetSetting(SelectedStatusesSettingName);
                // Never saved means all statuses are selected; a copy is returned so a caller's
                // edits cannot change AllStatuses.
                if (statusesSetting == null) return AllStatuses == null ? null : new List<string>(AllStatuses);
                // An empty stored string means every filter was turned off, which differs from
                // never having saved.
                if (string.IsNullOrEmpty(statusesSetting)) return new List<string>();

                /* Completely fix statuses if there is a messup */
                statusesSetting = statusesSetting.Trim(';');

                // Trimming stops empty entries at the ends, e.g. ";Plant;Producer;" gives
                // ["Plant", "Producer"].
                return statusesSetting.Split(';').ToList();
            }
            set
            {
                // An empty list joins to "", which the getter reads back as no statuses rather
                // than all of them.
                var settingsString = string.Join(";", value.ToArray());
                Setting.SetSetting(SelectedStatusesSettingName, settingsString);
            }
        }

        public static HomeView Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Position 0 is map, 1 favorites, 2 search and 4 about; 3 returns without a transaction.
        /// Each call creates a new fragment instance.
        /// </summary>
        public void ListItemClicked(int position)
        {
            AndroidX.Fragment.App.Fragment currentFragment = null;
            switch (position)
            {
                case 0:
                    currentFragment = new MapFragment();
                    break;
                case 1:
                    currentFragment = new FavoritesFragment();
                    break;
                case 2:
                    currentFragment = new SearchFragment();
                    break;
                case 3:
                    return;
                case 4:
                    currentFragment = new AboutFragment();
                    break;

            }
            // CommitAllowingStateLoss lets the swap run even after the activity has saved its
            // state, at the cost of that change not surviving a recreation.
            this.SupportFragmentManager
                .BeginTransaction()
                .Replace(Resource.Id.content_frame, currentFragment)
                .CommitAllowingStateLoss();
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The home button shows the menu icon set in OnCreate and opens the drawer from the
            // start edge.
            if (item.ItemId == Android.Resource.Id.Home)
            {
                drawerLayout.OpenDrawer((int)GravityFlags.Start);
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // Forwarded so the billing helper can finish purchase flows that return to this
            // activity.
            InAppBillingHelper.OnActivityResult(requestCode, resultCode, data);
        }

        /// <summary>
        /// Passed to billing setup as its callback; being static, it checks MapFragment.Instance
        /// and _instance for null before using them.
        /// </summary>
        private static void UpdateUiForPurchases()
        {
            Console.WriteLine("UpdateUiForPurchases");
            if (SettingsActivity.IsAdFreeItemPurchased() && MapFragment.Instance != null)
            {
                MapFragment.Instance.HideAds();
            }

            if (_instance != null)
            {
                _instance.LoadStatuses();
            }
        }

        protected override void OnDestroy()
        {
            // Billing is disconnected and the static reference dropped before base teardown, so
            // later callbacks skip this destroyed activity.
            InAppBillingHelper.Disconnect();
            _instance = null;
            base.OnDestroy();
        }
    }
}
