/*
 * Opens the About page from the drawer, checks that its web view loaded with the version and
 * sources text and with no HUD, then returns to the map.
 */
using Xunit;

public class AboutTests
{
    [Fact]
    public void AboutShowsThePageThenTheMapComesBack()
    {
        var screens = Device.Run(Device.NewDataDir(), "item nav_about", "item nav_map");
        Assert.Contains("Started Loading", screens[1]);
        Assert.Contains("Finished Loading", screens[1]);
        Assert.Contains("[HomeView] About", screens[1]);
        Assert.Contains("about_webview: Mineral Map Version 1.4.0", screens[1]);
        Assert.Contains("Data sources: USGS (United States Geological Survey) and Geoscience Australia.", screens[1]);
        Assert.DoesNotContain("HUD:", screens[1]);
        Assert.Contains("[HomeView] Mineral Map [50+]", screens[2]);
    }
}
