using System.Collections.Generic;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using DataAccess;

namespace com.brilavan.diggersmap
{
    /// <summary>
    /// The favorite sites; a tap shows the site on the map.
    /// </summary>
    public class FavoritesFragment : Fragment
    {
        private ListView list;
        private List<Location> favorites;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            Activity.Title = "Favorites";
            var view = inflater.Inflate(Resource.Layout.Favorites, null);
            list = view.FindViewById<ListView>(Resource.Id.favorites_list);
            list.ItemClick += (sender, e) => SearchFragment.ShowOnMap(favorites[e.Position]);
            return view;
        }

        public override void OnResume()
        {
            base.OnResume();
            favorites = UserRepository.GetFavoriteLocations();
            list.Adapter = SearchFragment.SiteRows(Activity, favorites);
        }
    }
}
