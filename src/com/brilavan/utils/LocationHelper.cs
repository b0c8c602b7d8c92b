using Android.Locations;
using Android.Gms.Maps.Model;

namespace com.brilavan.utils
{
    public class LocationHelper
    {
        public static bool IsLocationEnabled()
        {
            var locationManager = (LocationManager)MyApplication.AppContext.GetSystemService(Android.Content.Context.LocationService);
            if (!locationManager.IsProviderEnabled(LocationManager.GpsProvider)
                && !locationManager.IsProviderEnabled(LocationManager.NetworkProvider))
                return false;
            return true;
        }

        public static LatLng GetCurrentLocation()
        {
            var gpsLocation = new LatLng(0, 0);
            try
            {
                var locationManager =
                    (LocationManager) MyApplication.AppContext.GetSystemService(Android.Content.Context.LocationService);
                var criteria = new Criteria();
                var provider = locationManager.GetBestProvider(criteria, false);
                if (provider != null)
                {
                    var tempLocation = locationManager.GetLastKnownLocation(provider);
                    if (tempLocation != null)
                        gpsLocation = new LatLng(tempLocation.Latitude, tempLocation.Longitude);
                }
            }
            catch (System.Exception)
            {
            }
            return gpsLocation;
        }

    }
}
