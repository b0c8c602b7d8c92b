/*
 * Drives the app through scripted commands and checks the printed screens for map type and dataset
 * changes, locked datasets, purchases and encrypted settings. SettingsTests start the device
 * program separately for each run on a fresh data folder. PurchaseTests run inside this process,
 * so they can configure the shared billing store and read the preferences file between runs.
 * Screen index i is what the device printed after the i-th command, and index 0 is the start
 * screen.
 */
using System.IO;
using com.brilavan.diggersmap;
using com.brilavan.utils;
using Plugin.InAppBilling;
using Xunit;

public class SettingsTests
{
    [Fact]
    public void AMapTypeChangeShowsOnTheMap()
    {
        // Screens 1, 2 and 3 follow the settings item, the choice of row 1 and the return to the
        // map.
        var screens = Device.Run(Device.NewDataDir(), "item action_settings", "row settings_map_types 1", "back");
        Assert.Contains("settings_map_type: Map type: Normal", screens[1]);
        Assert.Contains("settings_map_type: Map type: Satellite", screens[2]);
        Assert.Contains("type Satellite", screens[3]);
    }

    [Fact]
    public void ADatasetChangeReloadsTheMap()
    {
        // Of the six commands, screen 2 is the dataset list, screen 3 is the map after picking row
        // 4, and screen 6 is the map after picking row 0 again.
        var screens = Device.Run(Device.NewDataDir(), "item action_settings", "tap settings_dataset", "row dataset_list 4",
            "item action_settings", "tap settings_dataset", "row dataset_list 0");
        Assert.Contains("[0] All Datasets", screens[2]);
        Assert.Contains("[4] Silver", screens[2]);
        Assert.Contains("[HomeView] Silver [30]", screens[3]);
        Assert.DoesNotContain("| Plant: AU (", screens[3]);
        Assert.Contains("[HomeView] Mineral Map [50+]", screens[6]);
    }

    [Fact]
    public void ALockedDatasetOffersTheBonusPackAndStaysLocked()
    {
        // Screen 3 is the purchase dialog for row 2 and screen 4 follows Yes; screen 6, after two
        // backs, still shows the full mineral map rather than Gold.
        var screens = Device.Run(Device.NewDataDir(), "item action_settings", "tap settings_dataset", "row dataset_list 2", "button Yes", "back", "back");
        Assert.Contains("dialog: Purchase | The bonus pack unlocks Gold and Gemstone together. Buy the bonus pack? Choose No to buy this item alone. | [Yes] [No]", screens[3]);
        Assert.Contains("[SelectDatasetActivity]", screens[4]);
        Assert.DoesNotContain("dialog: Purchase", screens[4]);
        Assert.Contains("[HomeView] Mineral Map [50+]", screens[6]);
    }
}

[Collection("in process")]
public class PurchaseTests
{
    [Fact]
    public void PaidPurchasesUnlockGoldAndRemoveTheAds()
    {
        // The billing implementation is shared by the whole process, so every change made here is
        // undone in the finally block.
        var store = (InAppBillingImplementation)CrossInAppBilling.Current;
        store.Products.Add(new InAppBillingProduct { ProductId = SettingsActivity.InAppPurchaseBonusPackProductId, LocalizedPrice = "$2.99" });
        store.Products.Add(new InAppBillingProduct { ProductId = SettingsActivity.InAppPurchaseAdFreeProductId, OriginalPrice = "$0.99" });
        store.PurchasesSucceed = true;
        try
        {
            Device.InProcess(Device.NewDataDir(), phone =>
            {
                phone.Run("item action_settings");
                phone.Run("tap settings_dataset");
                // The bonus pack's LocalizedPrice is what appears in the dialog text.
                Assert.Contains("Buy the bonus pack for $2.99?", phone.Run("row dataset_list 2"));
                // Yes buys the bonus pack, which unlocks Gold.
                Assert.Contains("log: Billing: purchased com.brilavan.diggersmap.bonuspack", phone.Run("button Yes"));
                // Picking row 2 again now opens the map instead of a dialog.
                var map = phone.Run("row dataset_list 2");
                Assert.Contains("[HomeView] Gold [30]", map);
                Assert.Contains("Lone Pine 8 | Plant: AU (tap for details) | gold", map);

                phone.Run("item action_settings");
                phone.Run("tap settings_ad_free");
                // No buys the item itself.
                var settings = phone.Run("button No");
                Assert.Contains("log: Billing: purchased com.brilavan.diggersmap.adfree", settings);
                Assert.Contains("log: Flurry event: Hiding Ads", settings);
                Assert.DoesNotContain("ad banner", phone.Run("back"));
            });
        }
        finally
        {
            store.PurchasesSucceed = false;
            store.Products.Clear();
            // The store is connected first, then each owned purchase is consumed, so later tests
            // find nothing bought.
            store.ConnectAsync().Wait();
            foreach (var purchase in store.GetPurchasesAsync(ItemType.InAppPurchase).Result)
                store.ConsumePurchaseAsync(purchase.ProductId, purchase.PurchaseToken).Wait();
        }
    }

    [Fact]
    public void AnEncryptedSettingSurvivesARestart()
    {
        var dir = Device.NewDataDir();
        // The first run writes the Gold flag with the last argument true; its thread has ended
        // before the file is read.
        Device.InProcess(dir, phone => new DroidSettingService().SetSetting<bool>(SettingsActivity.InAppPurchaseGoldProductId, true, true));
        // The stored file must not hold the plain value.
        Assert.DoesNotContain("True", File.ReadAllText(Device.PreferencesFile(dir, "DiggersMap")));
        // A second run on the same folder must read the flag back.
        Device.InProcess(dir, phone => Assert.True(MapFragment.IsMineralAvailable("Gold")));
    }
}
