/*
 * Location helpers: whether any location provider is switched on, and the device's last known
 * position, with (0, 0) when none is available.
 */
using Android.Locations;
using Android.Gms.Maps.Model;

namespace com.brilavan.utils
{
    public class LocationHelper
    {
        public static bool IsLocationEnabled()
        {
            var locationManager = (LocationManager)MyApplication.AppContext.GetSystemService(Android.Content.Context.LocationService);
            // Location counts as enabled if either GPS or network positioning is on.
            if (!locationManager.IsProviderEnabled(LocationManager.GpsProvider)
                && !locationManager.IsProviderEnabled(LocationManager.NetworkProvider))
                return false;
            return true;
        }

        public static LatLng GetCurrentLocation()
        {
            // (0, 0) is returned whenever no position can be read, so callers cannot tell it apart
            // from a real fix at that point.
            var gpsLocation = new LatLng(0, 0);
            try
            {
                var locationManager =
                    (LocationManager) MyApplication.AppContext.GetSystemService(Android.Content.Context.LocationService);
                var criteria = new Criteria();
                // Empty criteria with enabledOnly false can pick a provider that is switched off.
                // Its cached fix may then be missing or stale.
                var provider = locationManager.GetBestProvider(criteria, false);
                if (provider != null)
                {
                    // This only reads a cached fix and does not request a new one, so the result
                    // may be old.
                    var lastKnownLocation = locationManager.GetLastKnownLocation(provider);
                    if (lastKnownLocation != null)
                        gpsLocation = new LatLng(lastKnownLocation.Latitude, lastKnownLocation.Longitude);
                }
            }
            catch (System.Exception)
            {
            }
            // Any error, such as missing location permission, is swallowed and the default (0, 0)
            // is returned.
            return gpsLocation;
        }

    }
}
