/*
 * Checks favorites from start to end, each test on a new data directory. Sites are marked and
 * unmarked from their details page, and the list must come back on a second run against the same
 * directory. A favorite opened from the list must be shown on the map. A User.db in the older
 * layout must be upgraded at start. The data directory is what carries state between runs, so
 * reusing dir is what makes the restart checks work.
 */
using System;
using System.IO;
using SQLite;
using Xunit;

public class FavoritesTests
{
    [Fact]
    public void FavoritesAddedAndRemovedHoldAfterARestart()
    {
        var dir = Device.NewDataDir();
        // Screen 4 follows the first favorite tap and screen 12 follows the third, which turns
        // marker 0 off again. The one row left at 14 must therefore be marker 1's site.
        var screens = Device.Run(dir, "button Deny",
            "map marker 0", "map info 0", "tap details_favorite", "back",
            "map marker 1", "map info 1", "tap details_favorite", "back",
            "map marker 0", "map info 0", "tap details_favorite", "back", "item nav_favorites");
        Assert.Contains("details_favorite: Remove from favorites", screens[4]);
        Assert.Contains("details_favorite: Add to favorites", screens[12]);
        Assert.Contains("[HomeView] Favorites", screens[14]);
        Assert.Contains("[0] Red Gulch 2 (Plant)", screens[14]);
        Assert.DoesNotContain("[1]", screens[14]);

        // A second run on the same directory has to read the favorites back from storage.
        var next = Device.Run(dir, "item nav_favorites")[1];
        Assert.Contains("[0] Red Gulch 2 (Plant)", next);
        Assert.DoesNotContain("[1]", next);
    }

    [Fact]
    public void FavoriteTapSelectsItOnTheMap()
    {
        // Commands 1 to 5 save marker 4's site. Screen 7, after the row tap, must show the camera
        // moved to zoom 15 and that site's info window open, whatever index its marker now has.
        var screens = Device.Run(Device.NewDataDir(), "button Deny", "map marker 4", "map info 4", "tap details_favorite", "back",
            "item nav_favorites", "row favorites_list 0");
        Assert.Contains("camera 41.8, -120.3 zoom 15", screens[7]);
        Assert.Matches(@"info window \(marker \d+\): Bear Creek 5 / Unknown: CU", screens[7]);
    }

    [Fact]
    public void AnOldFavoritesDatabaseIsUpgradedAtStart()
    {
        // As 1.3 left it: its User.db with one favorite, and no database version stored.
        var dir = Device.NewDataDir();
        var database = Path.Combine(dir, "Documents", "User.db");
        Directory.CreateDirectory(Path.GetDirectoryName(database));
        File.Copy(Path.Combine(AppContext.BaseDirectory, "Assets", "User.db"), database);
        // The row is written with seven values to match the old table, which has no source column;
        // the check below expects the start to add that column.
        using (var connection = new SQLiteConnection(database))
            connection.Execute("INSERT INTO Location VALUES (7, 'Red Gulch 7', 36.2, -120.4, 'Past Producer', 'COA', 0)");

        var screens = Device.Run(dir, "item nav_favorites");
        Assert.Contains("[0] Red Gulch 7 (Past Producer)", screens[1]);
        using (var connection = new SQLiteConnection(database))
            Assert.Contains(connection.GetTableInfo("Location"), column => column.Name == "source");
        // The upgrade must also record the new database version in the preferences file.
        Assert.Contains("<string name=\"User Database Version\">1.4.0</string>", File.ReadAllText(Device.PreferencesFile(dir)));
    }
}
