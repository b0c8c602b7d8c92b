/*
 * Runs the app through its map screen. The checks cover the start screen with its drawer, banner
 * and permission request, markers and title counts that follow the camera, status filters in the
 * drawer, denying and allowing location, and the info window that leads to a site's details.
 * MapTests checks stored state by calling Device.Run a second time on the same data directory.
 * InProcessMapTests passes a live Phone to a callback instead, so it can read the app's static
 * state, hold back the store's answer and call helper classes directly. It shares the "in process"
 * collection with MarketingCallTests, and xUnit runs the tests of one collection one at a time.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using Android.Gms.Ads;
using Android.Widget;
using com.brilavan.diggersmap;
using com.brilavan.diggersmap.Helpers;
using com.brilavan.utils;
using Plugin.InAppBilling;
using Xunit;
using Location = DataAccess.Location;

public class MapTests
{
    [Fact]
    public void StartShowsTheDrawerTheBannerAndAsksForLocation()
    {
        var start = Device.Run(Device.NewDataDir())[0];
        Assert.Contains("[HomeView] Mineral Map [50+]", start);
        foreach (var item in new[] { "nav_map \"Map\"", "nav_favorites \"Favorites\"", "nav_search \"Search\"", "nav_about \"About\"" })
            Assert.Contains(item, start);
        foreach (var status in new[] { "occurrence", "past_producer", "plant", "producer", "prospect", "unknown" })
            Assert.Matches("declaration_" + status + " \"[^\"]+\" ic_cb_checked", start);
        Assert.Contains("ad banner: BANNER", start);
        Assert.Contains("dialog: Permission", start);
    }

    [Fact]
    public void MarkersFollowTheCameraWhichComesBackOnTheNextStart()
    {
        var dir = Device.NewDataDir();
        // Screen 0 has all 50 markers at start, and the test checks the icon chosen for three of
        // them. After the camera moves, the title count drops to 20 and the first start marker is
        // gone.
        var screens = Device.Run(dir, "map camera 39.5 -116.5 7");
        Assert.Contains("50 markers", screens[0]);
        Assert.Contains("marker 0: Quartz Ridge 1 | Past Producer: AG (tap for details) | silver", screens[0]);
        Assert.Contains("Bear Creek 10 | Prospect: AU AG (tap for details) | gold", screens[0]);
        Assert.Contains("Lone Pine 8 | Plant: AU (tap for details) | mineral", screens[0]);
        Assert.Contains("[HomeView] Mineral Map [20]", screens[1]);
        Assert.DoesNotContain("Quartz Ridge 1 |", screens[1]);

        // Only the start screen of this run is read, and it must reuse the camera and count left
        // by the previous run.
        var next = Device.Run(dir)[0];
        Assert.Contains("camera 39.5, -116.5 zoom 7", next);
        Assert.Contains("[HomeView] Mineral Map [20]", next);
    }

    [Fact]
    public void StatusToggleReloadsTheMapAndHoldsOnTheNextStart()
    {
        var dir = Device.NewDataDir();
        // Screen 2 follows "item home", which must open the drawer. Unticking Plant at 3 must drop
        // the count from 20 to 16 and leave no Plant marker.
        var screens = Device.Run(dir, "map camera 39.5 -116.5 7", "item home", "item declaration_plant");
        Assert.Contains("drawer (open)", screens[2]);
        Assert.Contains("declaration_plant \"Plant\" ic_cb_unchecked", screens[3]);
        Assert.Contains("[HomeView] Mineral Map [16]", screens[3]);
        Assert.DoesNotContain("| Plant:", screens[3]);

        var next = Device.Run(dir)[0];
        Assert.Contains("declaration_plant \"Plant\" ic_cb_unchecked", next);
        Assert.Contains("[HomeView] Mineral Map [16]", next);
    }

    [Fact]
    public void DenyLeavesTheMapUsableAndTheNextRequestSaysWhy()
    {
        var dir = Device.NewDataDir();
        // The gps fix is set before the denial, so "my-location off" at 2 comes from the denied
        // permission and not from a missing fix. At 3 the mylocation command must fail because the
        // button is hidden, and the map must still respond at 4.
        var screens = Device.Run(dir, "gps 36.5 -119.25", "button Deny", "map mylocation", "map camera 39.5 -116.5 7");
        Assert.DoesNotContain("dialog:", screens[2]);
        Assert.Contains("my-location off", screens[2]);
        Assert.Contains("! the my-location button is not shown", screens[3]);
        Assert.Contains("[HomeView] Mineral Map [20]", screens[4]);

        // On the next start the app explains its reason first, in a dialog with an empty title,
        // and answering Yes at 1 leads to the permission dialog.
        screens = Device.Run(dir, "button Yes");
        Assert.Contains("dialog:  | The app will be displaying minerals based on your current location. Grant permission? | [Yes] [No]", screens[0]);
        Assert.Contains("dialog: Permission", screens[1]);
    }

    [Fact]
    public void InfoWindowOpensTheDetailsOfItsSite()
    {
        // Screen 2 follows the marker tap and screen 3 follows the info window tap. Back at 4 must
        // return to the map with its full count.
        var screens = Device.Run(Device.NewDataDir(), "button Deny", "map marker 2", "map info 2", "back");
        Assert.Contains("info window (marker 2): Lone Pine 3 / Producer: PGE_PT (tap for details)", screens[2]);
        Assert.Contains("[DetailsActivity]", screens[3]);
        foreach (var line in new[] { "details_name: Lone Pine 3", "Status: Producer", "Commodities: PGE_PT", "Position: 34.4, -123.8", "Source: USGS" })
            Assert.Contains(line, screens[3]);
        Assert.Contains("[HomeView] Mineral Map [50+]", screens[4]);
    }
}

[Collection("in process")]
public class InProcessMapTests
{
    [Fact]
    public void AllowTurnsMyLocationOnAndStoresThePosition()
    {
        // Allowing must store the gps fix as the app's current position, and the my-location
        // button must then move the camera there.
        Device.InProcess(Device.NewDataDir(), phone =>
        {
            Assert.Contains("my-location off", phone.Run("gps 36.5 -119.25"));
            Assert.Contains("my-location on", phone.Run("button Allow"));
            Assert.Equal(36.5, Location.CurrentLatitude);
            Assert.Equal(-119.25, Location.CurrentLongitude);
            Assert.Contains("camera 36.5, -119.25 zoom", phone.Run("map mylocation"));
        });
    }

    [Fact]
    public void TheDrawerAndTheMapDoNotWaitForTheStore()
    {
        // Answer is set to a task that has not completed, so the store has given no answer while
        // the drawer opens. The Plant item must show ticked once SetResult completes the task.
        var store = (InAppBillingImplementation)CrossInAppBilling.Current;
        var answer = new TaskCompletionSource();
        store.Answer = answer.Task;
        try
        {
            Device.InProcess(Device.NewDataDir(), phone =>
            {
                Assert.Contains("[HomeView] Mineral Map [50+]", phone.Run("button Deny"));
                Assert.Contains("drawer (open)", phone.Run("item home"));
                answer.SetResult();
                Assert.Contains("declaration_plant \"Plant\" ic_cb_checked", phone.Run("screen"));
            });
        }
        finally
        {
            // CrossInAppBilling.Current is static, so a completed answer is put back even when an
            // assertion fails.
            store.Answer = Task.CompletedTask;
        }
    }

    [Fact]
    public void UtilityCallsWorkThroughTheHost()
    {
        Device.InProcess(Device.NewDataDir(), phone =>
        {
            // Setting has to return the string it was given and null for a key that was never set.
            Setting.SetSetting("name", "value");
            Assert.Equal("value", Setting.GetSetting("name"));
            Assert.Null(Setting.GetSetting("missing"));

            var settings = new DroidSettingService();
            var when = new DateTime(2026, 12, 14, 10, 30, 0);
            settings.SetSetting<int>("count", 3, false);
            settings.SetSetting<DateTime>("when", when, false);
            Assert.Equal(3, settings.GetSetting<int>("count", false));
            Assert.Equal(when, settings.GetSetting<DateTime>("when", false));
            // An int setting that has been removed reads back as 0, the default for int.
            settings.RemoveSetting("count", false);
            Assert.Equal(0, settings.GetSetting<int>("count", false));

            // The expected value comes from the machine's own network interfaces, so the check
            // holds whether or not the machine is online.
            var online = NetworkInterface.GetAllNetworkInterfaces().Any(n =>
                n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback);
            Assert.Equal(online, new ConnectivityHelper().IsNetworkConnected());

            // Location counts as enabled only once a gps fix exists.
            Assert.False(LocationHelper.IsLocationEnabled());
            phone.Run("gps 1.5 2.5");
            Assert.True(LocationHelper.IsLocationEnabled());
            // Without the permission the host refuses the position and the helper falls back to 0, 0.
            Assert.Equal(0, LocationHelper.GetCurrentLocation().Latitude);
            // After Allow, the same helper returns the fix itself.
            phone.Run("button Allow");
            Assert.Equal(2.5, LocationHelper.GetCurrentLocation().Longitude);

            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            Assert.Equal("de", ISOLanguageHelper.GetCurrentLanguage());

            var layout = new LinearLayout(HomeView.Instance);
            // StartAdMob must add exactly one loaded AdView to the layout it is given and log its
            // event.
            AdMobHelper.StartAdMob(layout, HomeView.Instance);
            Assert.True(Assert.IsType<AdView>(layout.Children.Single()).IsLoaded);
            Assert.Contains("log: Flurry event: Started AdMob", phone.Run("screen"));

            // Five items in batches of two give sizes 2, 2 and 1. ToList enumerates the result, so
            // a batch size of 0 raises its exception inside Assert.Throws whether the error comes
            // at the call or during enumeration.
            Assert.Equal(new[] { 2, 2, 1 }, Enumerable.Range(1, 5).IntoBatches(2).Select(b => b.Count()));
            Assert.Throws<ArgumentException>(() => new[] { 1 }.IntoBatches(0).ToList());
        });
    }
}
