using Xunit;

public class SearchTests
{
    [Fact]
    public void SearchListsTheMatchingSites()
    {
        var screens = Device.Run(Device.NewDataDir(), "item nav_search",
            "type search_text Lone Pine 12", "tap search_button", "type search_text Creek 130", "tap search_button");
        Assert.Contains("[HomeView] Search", screens[1]);
        Assert.Contains("Found: 2", screens[3]);
        Assert.Contains("[0] Lone Pine 123 (Producer)", screens[3]);
        Assert.Contains("[1] Lone Pine 128 (Plant)", screens[3]);
        Assert.Contains("Found: 1", screens[5]);
        Assert.Contains("[0] Bear Creek 130 (Prospect)", screens[5]);
        Assert.DoesNotContain("Lone Pine", screens[5]);
    }

    [Fact]
    public void AnEmptyTextSearchesNothing()
    {
        var screens = Device.Run(Device.NewDataDir(), "item nav_search", "type search_text Lone", "tap search_button", "type search_text  ", "tap search_button");
        Assert.Contains("[0] Lone Pine", screens[3]);
        Assert.Contains("Type a part of a site's name.", screens[5]);
        Assert.DoesNotContain("[0]", screens[5]);
    }

    [Fact]
    public void AResultIsSelectedOnTheMap()
    {
        var screens = Device.Run(Device.NewDataDir(), "button Deny", "item nav_search", "type search_text Creek 130", "tap search_button", "row search_results 0");
        Assert.Contains("camera 40, -117.5 zoom 15", screens[5]);
        Assert.Matches(@"info window \(marker \d+\): Bear Creek 130 / Prospect: AU AG", screens[5]);
    }
}
