using System.Globalization;
using Android.App;
using Android.OS;
using Android.Widget;
using DataAccess;

namespace com.brilavan.diggersmap
{
    /// <summary>
    /// One site, by the "Id" extra, with a button that adds it to or removes it from the favorites.
    /// </summary>
    [Activity(Label = "Details")]
    public class DetailsActivity : BaseActivity
    {
        private Location location;
        private Button favoriteButton;

        protected override int LayoutResource
        {
            get { return Resource.Layout.Details; }
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            location = Repository.GetLocationById(Intent.GetIntExtra("Id", 0));
            FindViewById<TextView>(Resource.Id.details_name).Text = location.name;
            FindViewById<TextView>(Resource.Id.details_status).Text = "Status: " + location.status;
            FindViewById<TextView>(Resource.Id.details_commodities).Text = "Commodities: " + location.code_list;
            FindViewById<TextView>(Resource.Id.details_position).Text = string.Format(CultureInfo.InvariantCulture, "Position: {0:0.#####}, {1:0.#####}", location.latitude, location.longitude);
            FindViewById<TextView>(Resource.Id.details_source).Text = "Source: " + location.source;

            favoriteButton = FindViewById<Button>(Resource.Id.details_favorite);
            favoriteButton.Click += (sender, e) =>
            {
                if (UserRepository.GetLocationById(location.i) == null)
                    UserRepository.AddFavorite(location);
                else
                    UserRepository.RemoveFavorite(location);
                UpdateFavoriteButton();
            };
            UpdateFavoriteButton();
        }

        private void UpdateFavoriteButton()
        {
            favoriteButton.Text = UserRepository.GetLocationById(location.i) == null ? "Add to favorites" : "Remove from favorites";
        }
    }
}
