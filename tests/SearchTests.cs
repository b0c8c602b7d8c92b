/*
 * Checks the search page. Names must match by part, an empty query must be refused, and a chosen
 * result must be shown on the map unless the map hides it. A site without a marker of its own is
 * also covered. Each test starts from a new data directory; the last test first writes an extra
 * row into a copy of the Locations database there.
 */
using System.IO;
using System.Linq;
using SQLite;
using Xunit;

public class SearchTests
{
    [Fact]
    public void SearchListsTheMatchingSites()
    {
        // Search opens at 1, and screens 3 and 5 follow the two button taps. The second search's
        // rows must replace the first search's rows.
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
        // The command line is split on spaces with empty entries dropped, so "type search_text  "
        // becomes just two words and sets the field to an empty text.
        var screens = Device.Run(Device.NewDataDir(), "item nav_search", "type search_text Lone", "tap search_button", "type search_text  ", "tap search_button");
        Assert.Contains("[0] Lone Pine", screens[3]);
        Assert.Contains("Type a part of a site's name.", screens[5]);
        Assert.DoesNotContain("[0]", screens[5]);
    }

    [Fact]
    public void AResultIsSelectedOnTheMapUnlessTheMapHidesIt()
    {
        // The same four-step search runs three times. At 5 every status is shown. At 10 Prospect
        // has been unticked. At 20 Prospect has been ticked again, but row 3 of the dataset list
        // was chosen in settings. Back and nav_map then return to the map for the camera move at
        // 23.
        var search = new[] { "item nav_search", "type search_text Creek 130", "tap search_button", "row search_results 0" };
        var screens = Device.Run(Device.NewDataDir(), new[] { "button Deny" }.Concat(search)
            .Append("item declaration_prospect").Concat(search).Append("back").Append("item declaration_prospect")
            .Concat(new[] { "item nav_map", "item action_settings", "tap settings_dataset", "row dataset_list 3" }).Concat(search)
            .Concat(new[] { "back", "item nav_map", "map camera 39.5 -116.5 7" }).ToArray());
        Assert.Contains("camera 40, -117.5 zoom 15", screens[5]);
        Assert.Matches(@"info window \(marker \d+\): Bear Creek 130 / Prospect: AU AG", screens[5]);
        // Hidden by its status, then by the Platinum dataset: its details open, and the map stays free.
        Assert.Contains("[DetailsActivity] Details\n  TextView details_name: Bear Creek 130", screens[10]);
        Assert.Contains("[DetailsActivity] Details\n  TextView details_name: Bear Creek 130", screens[20]);
        Assert.Contains("[HomeView] Platinum [3]", screens[23]);
        // The camera set at 23 must take effect as given, so neither hidden result has left a
        // selection that pulls the camera elsewhere.
        Assert.Contains("camera 39.5, -116.5 zoom 7", screens[23]);
    }

    [Fact]
    public void ASiteWithoutAMarkerOfItsOwnLeavesTheMapFree()
    {
        // Twin Creek stands where Bear Creek 130 does, whose marker is the one shown there.
        var dir = Device.NewDataDir();
        // The new row copies every column except the id and the name from row 130, so Twin Creek
        // has the same position as that site.
        var database = Path.Combine(Directory.CreateDirectory(Path.Combine(dir, "Documents")).FullName, "Locations.db");
        File.Copy(Path.Combine(System.AppContext.BaseDirectory, "Assets", "Locations.db"), database);
        using (var connection = new SQLiteConnection(database))
            connection.Execute("INSERT INTO Location SELECT 300, 'Twin Creek', latitude, longitude, status, code_list, 0, source FROM Location WHERE i = 130");
        var screens = Device.Run(dir, "button Deny", "item nav_search", "type search_text Twin", "tap search_button",
            "row search_results 0", "map camera 39.5 -116.5 7");
        // Choosing the result at 5 still moves the camera, and screen 6 checks that a later camera
        // move is kept.
        Assert.Contains("camera 40, -117.5 zoom 15", screens[5]);
        Assert.Contains("camera 39.5, -116.5 zoom 7", screens[6]);
    }
}
