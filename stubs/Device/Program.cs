// The start: a console program that does the phone's part for the app on the stand-in host. It
// creates the app's [Application] class, starts the MainLauncher activity, then reads one command a
// line from standard input and prints the screen after each, once the UI queue is idle.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using Android.App;
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using StandIn;

public class Phone
{
    static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

    /// <summary>Starts the app on a device whose data lives in dataDir.</summary>
    public Phone(string dataDir)
    {
        var app = Assembly.Load("App");
        Host.Activities.Clear();
        Host.Dialogs.Clear();
        Host.Log.Clear();
        Host.Hud = null;
        Host.LastKnownLocation = null;
        Host.Init(app, dataDir);
        var applicationType = app.GetTypes().Single(t => t.GetCustomAttribute<ApplicationAttribute>() != null);
        var application = (Application)Activator.CreateInstance(applicationType, IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer);
        // Application.Context is assigned here, which this stub allows; in Xamarin.Android it is a
        // read-only property that the runtime fills in.
        Application.Context = application;
        application.OnCreate();
        var launcher = app.GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
        application.StartActivity(new Intent(application, launcher));
        Host.RunUntilIdle();
    }

    public static void Main(string[] args)
    {
        var dataDir = args.Length > 1 && args[0] == "--data" ? args[1] : "device-data";
        var phone = new Phone(dataDir);
        Console.WriteLine(phone.Screen());
        string line;
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
        {
            if (line.Trim().Length == 0) continue;
            Console.WriteLine("> " + line);
            Console.WriteLine(phone.Run(line));
        }
    }

    /// <summary>Carries out one command and returns the screen after it.</summary>
    public string Run(string command)
    {
        var words = command.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        string error;
        try
        {
            error = Execute(words);
        }
        catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException)
        {
            error = "usage: screen | back | quit | tap ID | type ID TEXT | row ID N | item ID | button TEXT | map camera LAT LON ZOOM | map marker N | map info N | map mylocation | gps LAT LON";
        }
        Host.RunUntilIdle();
        return (error == null ? "" : "! " + error + "\n") + Screen();
    }

    string Execute(string[] w)
    {
        var top = Host.Top;
        View Find(string id) => top?.FindViewById<View>(Host.ResourceId("id", id));
        switch (w[0])
        {
            case "screen":
                return null;
            case "back":
                var dialog = Host.ShownDialogs.LastOrDefault();
                if (dialog != null) { if (dialog.Cancelable) dialog.Dismiss(); return null; }
                var drawer = top?.ContentView?.FindViewById<AndroidX.DrawerLayout.Widget.DrawerLayout>(Host.ResourceId("id", "drawerLayout"));
                if (drawer != null && drawer.IsOpen) drawer.CloseDrawers();
                else top?.Finish();
                return null;
            case "tap":
                return Find(w[1])?.PerformClick() == true ? null : "nothing to tap at " + w[1];
            case "type":
                if (!(Find(w[1]) is EditText edit)) return "no text field " + w[1];
                edit.Text = string.Join(" ", w.Skip(2));
                return null;
            case "row":
                // PerformItemClick takes only a row position in this stub, while the Android
                // method takes the row's view, its position and its id.
                return (Find(w[1]) as ListView)?.PerformItemClick(int.Parse(w[2])) == true ? null : "no row " + w[2] + " in " + w[1];
            case "item":
                return SelectItem(top, w[1]) ? null : "no menu item " + w[1];
            case "button":
                var text = string.Join(" ", w.Skip(1));
                return Host.ShownDialogs.LastOrDefault(d => d.ButtonTexts.Contains(text))?.Press(text) == true ? null : "no dialog button " + text;
            case "gps":
                Host.LastKnownLocation = new Android.Locations.Location { Latitude = double.Parse(w[1], Invariant), Longitude = double.Parse(w[2], Invariant) };
                return null;
            case "map":
                var map = Views(top?.ContentView).OfType<MapView>().FirstOrDefault()?.Map;
                if (map == null) return "no map on the screen";
                Marker MarkerAt(string n) => map.Markers.ElementAtOrDefault(int.Parse(n));
                switch (w[1])
                {
                    case "camera":
                        map.MoveCamera(CameraUpdateFactory.NewCameraPosition(new CameraPosition(
                            new LatLng(double.Parse(w[2], Invariant), double.Parse(w[3], Invariant)), float.Parse(w[4], Invariant))));
                        return null;
                    case "marker":
                        if (MarkerAt(w[2]) == null) return "no marker " + w[2];
                        // TapMarker, TapInfoWindow and TapMyLocationButton exist only in this
                        // stub; the Android GoogleMap class has no methods that perform these
                        // taps.
                        map.TapMarker(MarkerAt(w[2]));
                        return null;
                    case "info":
                        if (MarkerAt(w[2]) == null || map.InfoWindowMarker != MarkerAt(w[2])) return "no info window open for marker " + w[2];
                        map.TapInfoWindow(MarkerAt(w[2]));
                        return null;
                    case "mylocation":
                        if (!map.MyLocationEnabled) return "the my-location button is not shown";
                        map.TapMyLocationButton();
                        return null;
                }
                break;
        }
        return "unknown command: " + string.Join(" ", w);
    }

    /// <summary>A drawer item, the action bar's home button, or an options-menu item (the
    /// activity's first, then its fragments' with HasOptionsMenu).</summary>
    static bool SelectItem(Activity top, string id)
    {
        if (top == null) return false;
        if (id == "home") return top.OnOptionsItemSelected(new Menu.Item { ItemId = Android.Resource.Id.Home });
        var itemId = Host.ResourceId("id", id);
        var navigation = Views(top.ContentView).OfType<Google.Android.Material.Navigation.NavigationView>().FirstOrDefault();
        var navItem = navigation?.Menu.FindItem(itemId);
        if (navItem != null) return navigation.Select(navItem);
        var menu = new Menu();
        top.OnCreateOptionsMenu(menu);
        var fragments = (top as FragmentActivity)?.ShownFragments.Where(f => f.HasOptionsMenu).ToList() ?? new List<Fragment>();
        fragments.ForEach(f => f.OnCreateOptionsMenu(menu, new MenuInflater()));
        var item = menu.FindItem(itemId);
        if (item == null) return false;
        if (!top.OnOptionsItemSelected(item)) fragments.Any(f => f.OnOptionsItemSelected(item));
        return true;
    }

    static IEnumerable<View> Views(View view) =>
        view == null || view.Visibility == ViewStates.Gone ? Enumerable.Empty<View>() : new[] { view }.Concat(view.Children.SelectMany(Views));

    static string Name(string type, int id) => id == 0 ? null : Host.ResourceName(type, id);

    /// <summary>What the device shows: the top activity, its views, the map, a dialog, the HUD and
    /// the log lines since the last print.</summary>
    public string Screen()
    {
        var s = new StringBuilder();
        var top = Host.Top;
        if (top == null) return "(no activity: the app is closed)";
        s.AppendLine("[" + top.GetType().Name + "] " + top.Title);
        if (top is AndroidX.AppCompat.App.AppCompatActivity compat && compat.SupportActionBar?.HomeAsUpIndicator > 0)
            s.AppendLine("  home button: " + Name("drawable", compat.SupportActionBar.HomeAsUpIndicator));
        foreach (var view in Views(top.ContentView))
        {
            var id = Name("id", view.Id);
            switch (view)
            {
                case Google.Android.Material.Navigation.NavigationView navigation:
                    var drawer = Views(top.ContentView).OfType<AndroidX.DrawerLayout.Widget.DrawerLayout>().First();
                    s.AppendLine("  drawer (" + (drawer.IsOpen ? "open" : "closed") + "):");
                    foreach (var item in navigation.Menu.Items)
                        s.AppendLine("    " + (Name("id", item.ItemId) ?? "-") + " \"" + item.Title + "\"" + (item.IconId > 0 ? " " + Name("drawable", item.IconId) : ""));
                    break;
                case TextView text:
                    if (id != null || text.Text.Length > 0)
                        s.AppendLine("  " + view.GetType().Name + " " + id + ": " + text.Text + (text.Text.Length == 0 && text.Hint != null ? "(hint: " + text.Hint + ")" : ""));
                    break;
                case ListView list:
                    s.AppendLine("  ListView " + id + ":");
                    for (var i = 0; i < (list.Adapter?.Count ?? 0); i++)
                        s.AppendLine("    [" + i + "] " + list.Adapter.GetRowText(i));
                    break;
                case Android.Webkit.WebView web:
                    s.AppendLine("  WebView " + id + ": " + web.Text);
                    break;
                case Android.Gms.Ads.AdView ad:
                    if (ad.IsLoaded) s.AppendLine("  ad banner: " + ad.AdSize + " (" + ad.AdUnitId + ")");
                    break;
                case MapView mapView:
                    PrintMap(s, mapView.Map);
                    break;
            }
        }
        foreach (var dialog in Host.ShownDialogs)
            s.AppendLine("dialog: " + dialog.Title + " | " + dialog.Message + " | " + string.Join(" ", dialog.ButtonTexts.Select(b => "[" + b + "]")));
        if (Host.Hud != null) s.AppendLine("HUD: " + Host.Hud);
        lock (Host.Log)
        {
            Host.Log.ForEach(l => s.AppendLine("log: " + l));
            Host.Log.Clear();
        }
        return s.ToString().TrimEnd();
    }

    static void PrintMap(StringBuilder s, GoogleMap map)
    {
        var camera = map.CameraPosition;
        var types = new[] { "None", "Normal", "Satellite", "Terrain", "Hybrid" };
        s.AppendLine(string.Format(Invariant, "  map: camera {0:0.#####}, {1:0.#####} zoom {2:0.##}, type {3}, my-location {4}, {5} markers",
            camera.Target.Latitude, camera.Target.Longitude, camera.Zoom, types[map.MapType], map.MyLocationEnabled ? "on" : "off", map.Markers.Count));
        for (var i = 0; i < map.Markers.Count; i++)
        {
            var m = map.Markers[i];
            s.AppendLine("    marker " + i + ": " + m.Title + " | " + m.Snippet + " | " + Name("drawable", m.Icon.ResourceId));
        }
        if (map.InfoWindowMarker != null)
        {
            var texts = Views(map.InfoWindow).OfType<TextView>().Select(t => t.Text);
            s.AppendLine("    info window (marker " + map.Markers.ToList().IndexOf(map.InfoWindowMarker) + "): " + string.Join(" / ", texts));
        }
    }
}
