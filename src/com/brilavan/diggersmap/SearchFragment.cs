using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using DataAccess;

namespace com.brilavan.diggersmap
{
    /// <summary>
    /// Finds sites by a part of their name; a tap shows the site on the map.
    /// </summary>
    public class SearchFragment : Fragment
    {
        private List<Location> results = new List<Location>();

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            Activity.Title = "Search";
            var view = inflater.Inflate(Resource.Layout.Search, null);
            var text = view.FindViewById<EditText>(Resource.Id.search_text);
            var message = view.FindViewById<TextView>(Resource.Id.search_message);
            var list = view.FindViewById<ListView>(Resource.Id.search_results);

            view.FindViewById<Button>(Resource.Id.search_button).Click += (sender, e) =>
            {
                var query = text.Text.Trim();
                results = query.Length == 0 ? new List<Location>() : Repository.SearchLocations(query);
                message.Text = query.Length == 0 ? "Type a part of a site's name." : "Found: " + results.Count;
                list.Adapter = SiteRows(Activity, results);
            };
            list.ItemClick += (sender, e) => ShowOnMap(results[e.Position]);
            return view;
        }

        // One row a site: its name and status.
        public static ArrayAdapter<string> SiteRows(Context context, List<Location> locations)
        {
            return new ArrayAdapter<string>(context, Android.Resource.Layout.SimpleListItem1,
                locations.Select(l => l.name + " (" + l.status + ")").ToList());
        }

        // The map moves to the site and opens its info window once its marker is loaded. A site
        // that the map's dataset or statuses hide never gets a marker, so its details open instead.
        public static void ShowOnMap(Location location)
        {
            var codes = MapFragment.Instance.GetCodes();
            if (!HomeView.SelectedStatuses.Contains(location.status) ||
                (!string.IsNullOrEmpty(codes) && !(" " + location.code_list + " ").Contains(" " + codes + " ")))
            {
                var intent = new Intent(HomeView.Instance, typeof(DetailsActivity));
                intent.PutExtra("Id", location.i);
                HomeView.Instance.StartActivity(intent);
                return;
            }
            MapFragment.LocationToSelect = location;
            HomeView.Instance.ListItemClicked(0);
        }
    }
}
