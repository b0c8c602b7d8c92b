/*
 * Shows mineral locations as markers on a Google map and reloads them whenever the visible region
 * changes. Camera-change events record the bounds and save the position. StartLoadingData then
 * drops off-screen markers and either queues a repository query on the thread pool or, when one is
 * already running, flags viewPort so the query runs again once the first one finishes. Results
 * come back on the UI thread, where LoadLocations adds the markers not yet present, keyed to their
 * location ids, and handles a pending LocationToSelect by moving the camera and opening its info
 * window. Static fields keep the camera position, the selected filter and the selection request
 * across fragment instances.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.OS;
using Android.Views;
using AndroidX.Fragment.App;
using com.brilavan.diggersmap.Helpers;
using com.brilavan.utils;
using DataAccess;
using Flurry.Analytics;
using Location = DataAccess.Location;

namespace com.brilavan.diggersmap
{
    /// <summary>
    /// The child SupportMapFragment hands over the map in OnMapReady; until then map is null, which
    /// OnResume and RefreshLocationsAfterSelectionUpdates check for.
    /// </summary>
    public class MapFragment : Fragment, IOnMapReadyCallback
    {
        private GoogleMap map;
        /// <summary>
        /// Static, so the last camera position outlives this fragment instance; OnPause stores it,
        /// LoadLocations overwrites it when zooming to a selection, and OnMapReady reads the saved
        /// settings only while it is null.
        /// </summary>
        private static CameraPosition cameraPosition;
        /// <summary>
        /// Filter seen at the last OnResume; a different SelectDatasetActivity.SelectedMineral
        /// triggers a full marker reload.
        /// </summary>
        private static string _oldSelectedMineral;
        /// <summary>
        /// Setting keys for the persisted camera: coordinates as "lat;lon" in en-US format, and
        /// zoom as a float string.
        /// </summary>
        private const string CurrentLocationCoordinates = "CurrentLocationCoordinates";
        private const string CurrentLocationZoom = "CurrentLocationZoom";
        private static MapFragment _instance;
        private static Location _locationToSelect;
        /// <summary>
        /// Camera update that SelectLocationById applies when it is non-null; MapCameraChanged
        /// resets it to null whenever the bounds change.
        /// </summary>
        private static CameraUpdate updatedCamera;

        /// <summary>
        /// Maps each marker on the map to the id (Location.i) of the location it shows;
        /// InfoWindowClicked and SelectLocationById look ids up here, so every marker added to or
        /// removed from the map must be added to or removed from this dictionary too.
        /// </summary>
        private Dictionary<Marker, int> markers = new Dictionary<Marker, int>();
        /// <summary>
        /// Latest query result; the thread-pool work item writes it, and LoadLocations and
        /// UpdateTitle read it on the UI thread.
        /// </summary>
        private List<Location> locations;
        /// <summary>
        /// Visible-region corners; while all four coordinates are still the initial zeros,
        /// StartLoadingData treats the bounds as unknown and skips loading.
        /// </summary>
        private LatLng neCoord = new LatLng(0, 0);
        private LatLng swCoord = new LatLng(0, 0);
        /// <summary>
        /// Bounds at the last load; MapCameraChanged compares against them so that camera events
        /// leaving the region unchanged start no query.
        /// </summary>
        private LatLng neCoordPrev = new LatLng(0, 0);
        private LatLng swCoordPrev = new LatLng(0, 0);
        /// <summary>
        /// True from the moment a query is queued until its results reach the UI thread; meanwhile
        /// it blocks both a second query and LoadLocations.
        /// </summary>
        private bool isQueryRunning = false;
        /// <summary>
        /// Set when a load found no marker for the pending selection; the load that the camera move
        /// to it starts is then its last try.
        /// </summary>
        private bool selectionMissed;
        /// <summary>
        /// Used as a flag: a non-empty value means the camera moved while a query was running, so
        /// the finishing query starts another one for the current bounds.
        /// </summary>
        private static RectangleF viewPort = RectangleF.Empty;

        public const string ItemNamePrefix = "com.brilavan.diggersmap.";
        /// <summary>
        /// Purchase state of the Gold and Gemstone unlocks; refreshed at the start of each query
        /// and read by GetImageForMineral.
        /// </summary>
        private static bool showGoldImage;
        private static bool showGemImage;
        /// <summary>
        /// UpdateTitle uses it: counts at or above it show as "[50+]".
        /// </summary>
        public const int MarkersLimit = 50;

        /// <summary>
        /// Called once the map is ready: attaches the info-window adapter and event handlers,
        /// restores the camera, and asks for location permission.
        /// </summary>
        public void OnMapReady(GoogleMap googleMap)
        {
            map = googleMap;
            map.SetInfoWindowAdapter(new CustomInfoWindowAdapter(this));

            map.UiSettings.CompassEnabled = true;
            map.UiSettings.ZoomControlsEnabled = true;
            map.UiSettings.ZoomGesturesEnabled = true;

            if (map != null)
            {
                map.MyLocationButtonClick += MyLocationButtonClick;
                map.CameraChange += MapCameraChanged;
                map.InfoWindowClick += InfoWindowClicked;
            }

            // Runs only while no camera position is held in the static field; later instances
            // reuse the one OnPause saved.
            if (cameraPosition is null)
            {
                // Fallback camera, used when no saved setting parses.
                double latitude = 37.797865;
                double longitude = -122.402526;
                float zoom = 6;

                // Parsing with en-US matches the format MapCameraChanged writes, so the '.'
                // decimal separator is read the same way under any device locale.
                var culture = new CultureInfo("en-US");

                var lastCoordinates = Setting.GetSetting(CurrentLocationCoordinates);
                if (lastCoordinates != null)
                {
                    // For example, "37.5;-122.25" splits into "37.5" and "-122.25"; a part that
                    // fails to parse keeps its default.
                    var latlon = lastCoordinates.ToString().Split(';');
                    if (double.TryParse(latlon[0], NumberStyles.Float, culture, out double value))
                    {
                        latitude = value;
                    }

                    if (double.TryParse(latlon[1], NumberStyles.Float, culture, out value))
                    {
                        longitude = value;
                    }
                }

                var lastZoom = Setting.GetSetting(CurrentLocationZoom);
                // TryParse also returns false for a null setting, which leaves zoom at 6.
                if (float.TryParse(lastZoom, NumberStyles.Float, culture, out float valueZ))
                {
                    zoom = valueZ;
                }
                var latLng = new LatLng(latitude, longitude);
                var camPos = CameraPosition.InvokeBuilder();
                camPos.Target(latLng);
                camPos.Zoom(zoom);
                cameraPosition = camPos.Build();
            }

            map.MoveCamera(CameraUpdateFactory.NewCameraPosition(cameraPosition));
            SetMapType();

            // The location layer and the current coordinates are set only in the callback when
            // permission is granted; nothing is done when it is denied.
            Android6PermissionsHelper.CheckPermissionAndRequestIfNotGranted(Activity, new string[] {
                Android.Manifest.Permission.AccessFineLocation,
                Android.Manifest.Permission.AccessCoarseLocation
            }, PermissionRequestCode.FINE_AND_COURSE_LOCATION, "The app will be displaying minerals based on your current location. Grant permission?",
            delegate (bool granted)
        {
            if (granted)
            {
                map.MyLocationEnabled = true;
                var coordinates = LocationHelper.GetCurrentLocation();
                Location.CurrentLatitude = coordinates.Latitude;
                Location.CurrentLongitude = coordinates.Longitude;
            }

        });
        }

        /// <summary>
        /// Returns early before OnMapReady has run; handlers are attached again here because
        /// OnPause detaches them.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();
            if (Activity == null || map == null)
            {
                return;
            }

            SetMapType();
            // When the dataset filter has changed since the last resume, every marker is cleared
            // and the map reloads for the new selection.
            if (_oldSelectedMineral != SelectDatasetActivity.SelectedMineral)
            {
                RefreshLocationsAfterSelectionUpdates();
                _oldSelectedMineral = SelectDatasetActivity.SelectedMineral;
            }
            if (map != null)
            {
                map.MyLocationButtonClick += MyLocationButtonClick;
                map.CameraChange += MapCameraChanged;
                map.InfoWindowClick += InfoWindowClicked;
            }
        }

        public override void OnPause()
        {
            base.OnPause();
            // Saves the camera into the static field so that a new map, for this or a later
            // instance, starts where the user left it; handlers stay detached while paused.
            if (map != null)
            {
                cameraPosition = map.CameraPosition;
                map.MyLocationButtonClick -= MyLocationButtonClick;
                map.CameraChange -= MapCameraChanged;
                map.InfoWindowClick -= InfoWindowClicked;
            }
        }

        /// <summary>
        /// Full reload: every marker is cleared first, because LoadLocations skips any location
        /// whose position already has a marker and would otherwise keep the markers of the old
        /// filter.
        /// </summary>
        public void RefreshLocationsAfterSelectionUpdates()
        {
            if (map != null)
            {
                RemoveAllAnnotations();
                StartLoadingData();
            }
        }

        /// <summary>
        /// Reads the "map_type" preference; "Satellite" and "Hybrid" select those types, and any
        /// other value, including a missing one read as empty, gives the normal map.
        /// </summary>
        private void SetMapType()
        {
            var mapTypeName = Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context).GetString("map_type", string.Empty);
            int mapType = GoogleMap.MapTypeNormal;
            switch (mapTypeName)
            {
                case "Satellite":
                    mapType = GoogleMap.MapTypeSatellite;
                    break;
                case "Hybrid":
                    mapType = GoogleMap.MapTypeHybrid;
                    break;
            }

            if (map != null)
            {
                map.MapType = mapType;
            }
        }

        /// <summary>
        /// RetainInstance keeps this fragment object across configuration changes such as rotation.
        /// </summary>
        public MapFragment()
        {
            RetainInstance = true;
        }

        /// <summary>
        /// Inflates the layout, requests the map asynchronously so that OnMapReady runs later,
        /// records this fragment as Instance, and starts ads unless the ad-free item is bought.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            Activity.Title = Resources.GetString(Resource.String.app_name);

            HasOptionsMenu = true;
            var view = inflater.Inflate(Resource.Layout.MainActivity, null);
            ((SupportMapFragment)ChildFragmentManager.FindFragmentById(Resource.Id.locationMap)).GetMapAsync(this);

            _instance = this;

            if (!SettingsActivity.IsAdFreeItemPurchased())
            {
                AdMobHelper.StartAdMob(
                 view.FindViewById<Android.Widget.LinearLayout>(Resource.Id.mainAdView),
                 Activity);
            }

            return view;
        }

        /// <summary>
        /// Hides the ad container in the hosting activity; does nothing when the fragment is
        /// detached.
        /// </summary>
        public void HideAds()
        {
            if (this.Activity == null) return;

            var adsLayout = this.Activity.FindViewById<Android.Widget.LinearLayout>(Resource.Id.mainAdView);
            adsLayout.Visibility = ViewStates.Gone;

            FlurryAgent.LogEvent("Hiding Ads");
        }

        /// <summary>
        /// Last fragment that created its view, or null before any has.
        /// </summary>
        public static MapFragment Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Pending location to open; while it is set, each LoadLocations moves the camera to it at
        /// zoom 15 and tries to open its marker.
        /// </summary>
        public static Location LocationToSelect
        {
            get { return _locationToSelect; }
            set { _locationToSelect = value; }
        }

        /// <summary>
        /// Opens the info window of the marker for LocationToSelect; called from LoadLocations on
        /// the UI thread.
        /// </summary>
        private void SelectLocationById()
        {
            Activity.RunOnUiThread(() => {
                if (updatedCamera != null)
                {
                    map.MoveCamera(updatedCamera);
                }
            });

            // Finds the marker whose stored id matches the pending selection. After a first miss
            // the pending value stays for the load of the region that the camera has moved to; a
            // second miss clears it, so later loads leave the camera where the user puts it.
            var marker = markers.FirstOrDefault(x => x.Value == _locationToSelect.i).Key;
            if (marker == null && !selectionMissed)
            {
                selectionMissed = true;
                return;
            }
            selectionMissed = false;

            if (marker != null)
            {
                marker.ShowInfoWindow();
            }

            // Reached on a hit or on a second miss; clearing the request stops LoadLocations from
            // moving the camera on later loads.
            _locationToSelect = null;
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(Resource.Menu.MapMenus, menu);
        }

        /// <summary>
        /// Only the settings item is handled here; every other item goes to the base class.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.action_settings)
            {
                var intent = new Intent(Activity, typeof(SettingsActivity));
                StartActivity(intent);
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Finds the tapped marker by Id and opens DetailsActivity with its location id under the
        /// extra "Id"; a marker that is not in the dictionary is ignored.
        /// </summary>
        private void InfoWindowClicked(object sender, GoogleMap.InfoWindowClickEventArgs e)
        {
            var marker = markers.Keys.Where(c => c.Id == e.Marker.Id).FirstOrDefault();
            if (marker == null) return;
            var id = markers[marker];

            var intent = new Intent(Activity, typeof(DetailsActivity));
            intent.PutExtra("Id", id);
            StartActivity(intent);
        }

        /// <summary>
        /// Centres on the current fix and keeps the zoom; a null result, or a zero latitude or
        /// longitude, counts as no fix and leaves the camera where it is.
        /// </summary>
        private void MyLocationButtonClick(object sender, GoogleMap.MyLocationButtonClickEventArgs args)
        {
            var coordinates = LocationHelper.GetCurrentLocation();
            if (coordinates != null && coordinates.Latitude != 0 && coordinates.Longitude != 0)
            {
                map.MoveCamera(CameraUpdateFactory.NewLatLng(coordinates));
            }
        }

        /// <summary>
        /// Runs on each camera change: saves the position, then loads data only when the visible
        /// bounds differ from those of the last load.
        /// </summary>
        private void MapCameraChanged(object sender, GoogleMap.CameraChangeEventArgs e)
        {
            GetCurrentBounds();

            var culture = new CultureInfo("en-US");
            var coordinates = map.CameraPosition.Target;
            // For example, target 37.5, -122.25 is stored as "37.5;-122.25", the form that
            // OnMapReady splits and parses.
            var value = coordinates.Latitude.ToString(culture) + ";" + coordinates.Longitude.ToString(culture);
            Setting.SetSetting(CurrentLocationCoordinates, value);

            var zoom = map.CameraPosition.Zoom;
            Setting.SetSetting(CurrentLocationZoom, zoom.ToString(culture));

            if (neCoord.Latitude != neCoordPrev.Latitude ||
                swCoord.Latitude != swCoordPrev.Latitude ||
                neCoord.Longitude != neCoordPrev.Longitude ||
                swCoord.Longitude != swCoordPrev.Longitude)
            {
                StartLoadingData();

                // Recorded after the load starts, so later events with the same bounds start
                // nothing.
                neCoordPrev = neCoord;
                swCoordPrev = swCoord;
                updatedCamera = null; // reset the camera update property
            }
        }

        /// <summary>
        /// Entry point for every load: skips when there is no Activity or the bounds are not yet
        /// known, prunes off-screen markers, and then either queues a query or marks a running one
        /// for a rerun.
        /// </summary>
        private void StartLoadingData()
        {
            if (Activity == null) return;
            if ((neCoord == null || neCoord.Latitude == 0) &&
                (swCoord == null || swCoord.Latitude == 0) &&
                (neCoord == null || neCoord.Longitude == 0) &&
                (swCoord == null || swCoord.Longitude == 0))
            {
                return;
            }

            RemoveAllNotVisibleAnnotations();
            // Cleared first, so a flag left from an earlier busy period does not cause an extra
            // rerun.
            viewPort = RectangleF.Empty;

            if (isQueryRunning)
            {
                // Any non-empty rectangle flags the rerun; the rerun itself reads the current
                // bound fields, not these values.
                viewPort = new RectangleF((float)swCoord.Latitude, (float)neCoord.Latitude, (float)swCoord.Longitude, (float)neCoord.Longitude);
                return;
            }

            RunSearchInThread();
        }

        /// <summary>
        /// Codes for the selected dataset come from the repository; "All Datasets" yields an empty
        /// string instead.
        /// </summary>
        public string GetCodes()
        {
            var name = SelectDatasetActivity.SelectedMineral;
            var codes = DataAccess.Repository.GetCodeByCommodityName(name);

            if (name == "All Datasets")
            {
                codes = string.Empty;
            }

            return codes;
        }

        /// <summary>
        /// Name-to-code pairs, the inverse of GetMineralNameByCode; any other name, Silver
        /// included, gives "AG".
        /// </summary>
        private string GetMineralCodeByName(string name)
        {
            switch (name)
            {
                case "Gold":
                    return "AU";
                case "Platinum":
                    return "PGE_PT";
                case "Gemstone":
                    return "GEM";
                default:
                    return "AG";
            }
        }

        /// <summary>
        /// Any code other than AU, PGE_PT and GEM gives "Silver".
        /// </summary>
        private string GetMineralNameByCode(string code)
        {
            switch (code)
            {
                case "AU":
                    return "Gold";
                case "PGE_PT":
                    return "Platinum";
                case "GEM":
                    return "Gemstone";
                default:
                    return "Silver";
            }
        }

        /// <summary>
        /// Queues a query on the thread pool for the current bounds and filters; back on the UI
        /// thread it adds the results, starts one more query if viewPort was flagged meanwhile, and
        /// updates the title.
        /// </summary>
        private void RunSearchInThread()
        {
            if (neCoord == null || swCoord == null)
            {
                return;
            }
            // Set before queueing, so camera changes during the query only set the viewPort flag.
            isQueryRunning = true;

            // Refreshed before each query, so markers added from its results get icons that match
            // the current purchase state.
            showGemImage = IsMineralAvailable("Gemstone");
            showGoldImage = IsMineralAvailable("Gold");

            var codes = this.GetCodes();
            var statuses = HomeView.SelectedStatuses;
            var sources = new List<string>
            {
                "USGS",
                "Geoscience Australia",
            };

            System.Threading.ThreadPool.QueueUserWorkItem(
                a =>
                {
                    var startTime = DateTime.Now;

                    // Runs off the UI thread and reads the bound fields when the work item runs,
                    // not when it was queued.
                    locations = DataAccess.Repository.GetLocations(
                        codes,
                        statuses,
                        sources,
                        swCoord.Latitude, neCoord.Latitude,
                        swCoord.Longitude, neCoord.Longitude);

                    var timeDiff = DateTime.Now.Subtract(startTime);
                    startTime = DateTime.Now;

                    this.Activity?.RunOnUiThread(() =>
                  {
                      // Cleared before LoadLocations, which returns at once while the flag is set.
                      isQueryRunning = false;
                      LoadLocations();

                      timeDiff = DateTime.Now.Subtract(startTime);
                      startTime = DateTime.Now;

                      // The rerun sets isQueryRunning again, so once the flag is cleared here,
                      // only camera changes after this point can set it.
                      if (viewPort != RectangleF.Empty)
                      {
                          RunSearchInThread();
                          viewPort = RectangleF.Empty;
                      }

                      timeDiff = DateTime.Now.Subtract(startTime);

                      // The title shows the count of this result, not the number of markers now on
                      // the map.
                      UpdateTitle();

                  });
                });
        }

        /// <summary>
        /// Adds a marker for each location that has no marker at the same position, then handles a
        /// pending selection; skipped while a query is running or when there is no Activity.
        /// </summary>
        private void LoadLocations()
        {
            if (locations == null || isQueryRunning) return;
            if (this.Activity == null) return;

            foreach (var item in locations)
            {
                var overlap = false;
                foreach (var marker in markers)
                {
                    // Existing marker positions are rounded to 5 decimals and compared with the
                    // raw location values; for example, a marker at 37.123456 rounds to 37.12346
                    // and matches a location stored as 37.12346.
                    if (Math.Round(marker.Key.Position.Latitude, 5) == item.latitude &&
                        Math.Round(marker.Key.Position.Longitude, 5) == item.longitude)
                    {
                        overlap = true;
                        break;
                    }
                }

                if (!overlap)
                {
                    var tooltip = Resources.GetString(Resource.String.mapTooltipFrom);
                    var status = item.status;
                    // The status maps to a string resource by lower-casing it and replacing
                    // spaces, so "Past Producer" becomes "past_producer"; without such a resource
                    // the raw status is shown.
                    var localizedStatusResourceId = Resources.GetIdentifier(status.Replace(' ', '_').ToLower(), "string", Activity.PackageName);
                    if (localizedStatusResourceId > 0)
                    {
                        status = Resources.GetString(localizedStatusResourceId);
                    }

                    var description = status + ": " + item.code_list;
                    // The icon follows the purchase flags that were set when the query started.
                    var icon = GetImageForMineral(item.code_list, false, item.demo);
                    var bitmapDescriptor = BitmapDescriptorFactory.FromResource(icon);

                    var markerOptions = new MarkerOptions();
                    markerOptions.SetPosition(new LatLng(item.latitude, item.longitude));
                    markerOptions.SetTitle(item.name);
                    // The snippet is "status: codes" followed by the tooltip resource text;
                    // CustomInfoWindowAdapter shows it under the title.
                    markerOptions.SetSnippet(description + tooltip);
                    // Centres the icon on the location.
                    markerOptions.Anchor(0.5f, 0.5f);
                    markerOptions.SetIcon(bitmapDescriptor);

                    var marker = map.AddMarker(markerOptions);
                    // The dictionary entry keeps the id needed for the details screen and for
                    // selection.
                    markers.Add(marker, item.i);
                }
            }

            // The move happens before SelectLocationById, because RunOnUiThread runs the action at
            // once when the caller is already on the UI thread.
            if (_locationToSelect != null)
            {
                Activity.RunOnUiThread(() =>
                {
                    var latLng = new LatLng(_locationToSelect.latitude, _locationToSelect.longitude);
                    float zoom = 15;
                    var camPos = CameraPosition.InvokeBuilder();
                    camPos.Target(latLng);
                    camPos.Zoom(zoom);
                    cameraPosition = camPos.Build();

                    var update = CameraUpdateFactory.NewCameraPosition(cameraPosition);
                    map.MoveCamera(update);
                });
                SelectLocationById();
            }
        }

        /// <summary>
        /// Silver and Platinum are always free. Gold and Gemstone are also unlocked by the bonus
        /// pack; otherwise the per-item purchase for "com.brilavan.diggersmap.&lt;name&gt;" decides.
        /// </summary>
        public static bool IsMineralAvailable(string ItemName)
        {
            if (ItemName == "Silver" ||
                ItemName == "Platinum")
            {
                return true;
            }

            if (ItemName == "Gold" ||
                ItemName == "Gemstone")
            {
                if (SettingsActivity.IsBonusPackItemPurchased())
                {
                    return true;
                }
            }

            // For example, "Copper" checks the purchase of "com.brilavan.diggersmap.copper", and
            // Gold without the bonus pack checks "com.brilavan.diggersmap.gold".
            return InAppBillingHelper.IsItemPurchased(ItemNamePrefix + ItemName.ToLower());
        }

        /// <summary>
        /// Picks a drawable id for a code list; the first matching check wins, so the order of
        /// checks sets the priority, and no match gives the generic "mineral" drawable.
        /// </summary>
        public static int GetImageForMineral(string codeList, bool ignorePurchase, bool demo)
        {
            string iconName = "Mineral";

            var mineralIconId = MyApplication.AppContext.Resources.GetIdentifier(iconName.ToLower(), "drawable", MyApplication.AppContext.PackageName);

            // Gem and gold icons need ignorePurchase, the unlock flag or a demo location;
            // otherwise the checks go on, so "AU AG" with gold locked gets the silver icon through
            // " AG".
            if (codeList.Contains("GEM"))
            {
                if (ignorePurchase || showGemImage || demo)
                {
                    iconName = "Gem";
                    return MyApplication.AppContext.Resources.GetIdentifier(iconName.ToLower(), "drawable", MyApplication.AppContext.PackageName);
                }
            }
            if (codeList.Contains("AU"))
            {
                if (ignorePurchase || showGoldImage || demo)
                {
                    iconName = "Gold";
                    return MyApplication.AppContext.Resources.GetIdentifier(iconName.ToLower(), "drawable", MyApplication.AppContext.PackageName);
                }
            }
            if (codeList.Contains("PGE_PT"))
            {
                iconName = "Platinum";
                return MyApplication.AppContext.Resources.GetIdentifier(iconName.ToLower(), "drawable", MyApplication.AppContext.PackageName);
            }
            if (codeList.Contains("PGE_PD"))
            {
                iconName = "Palladium";
                return MyApplication.AppContext.Resources.GetIdentifier(iconName.ToLower(), "drawable", MyApplication.AppContext.PackageName);
            }
            // Short codes match only with a space beside them or as the whole list, so they are
            // not found inside longer codes.
            if (codeList.Contains("AG ") || codeList.Contains(" AG") || codeList.Contains(" AG ") || codeList.Equals("AG"))
            {
                iconName = "Silver";
                return MyApplication.AppContext.Resources.GetIdentifier(iconName.ToLower(), "drawable", MyApplication.AppContext.PackageName);
            }
            if (codeList.Contains("LST"))
            {
                iconName = "Limestone";
                return MyApplication.AppContext.Resources.GetIdentifier(iconName.ToLower(), "drawable", MyApplication.AppContext.PackageName);
            }
            if (codeList.Contains("PB"))
            {
                iconName = "Lead";
                return MyApplication.AppContext.Resources.GetIdentifier(iconName.ToLower(), "drawable", MyApplication.AppContext.PackageName);
            }
            if (codeList.Contains("ABR_G"))
            {
                iconName = "Garnet";
                return MyApplication.AppContext.Resources.GetIdentifier(iconName.ToLower(), "drawable", MyApplication.AppContext.PackageName);
            }
            if (codeList.Contains("FE"))
            {
                iconName = "Iron";
                return MyApplication.AppContext.Resources.GetIdentifier(iconName.ToLower(), "drawable", MyApplication.AppContext.PackageName);
            }
            if (codeList.Contains("COA"))
            {
                iconName = "Coal";
                return MyApplication.AppContext.Resources.GetIdentifier(iconName.ToLower(), "drawable", MyApplication.AppContext.PackageName);
            }
            if (codeList.Contains("QTZ"))
            {
                iconName = "Quartz";
                return MyApplication.AppContext.Resources.GetIdentifier(iconName.ToLower(), "drawable", MyApplication.AppContext.PackageName);
            }
            if (codeList.Contains("CU"))
            {
                iconName = "Copper";
                return MyApplication.AppContext.Resources.GetIdentifier(iconName.ToLower(), "drawable", MyApplication.AppContext.PackageName);
            }
            if (codeList.Contains(" S ") || codeList.Equals("S"))
            {
                iconName = "Sulfur";
                return MyApplication.AppContext.Resources.GetIdentifier(iconName.ToLower(), "drawable", MyApplication.AppContext.PackageName);
            }
            if (codeList.Contains("PGE_RH"))
            {
                iconName = "Rhodium";
                return MyApplication.AppContext.Resources.GetIdentifier(iconName.ToLower(), "drawable", MyApplication.AppContext.PackageName);
            }
            // Plain substring test: any code containing "CA" matches here unless an earlier check
            // matched first.
            if (codeList.Contains("CA"))
            {
                iconName = "Calcium";
                return MyApplication.AppContext.Resources.GetIdentifier(iconName.ToLower(), "drawable", MyApplication.AppContext.PackageName);
            }
            if (codeList.Contains(" SB ") || codeList.Equals("SB") || codeList.Contains(" SB") || codeList.Contains("SB "))
            {
                iconName = "Antimony";
                return MyApplication.AppContext.Resources.GetIdentifier(iconName.ToLower(), "drawable", MyApplication.AppContext.PackageName);
            }
            if (codeList.Contains(" P ") || codeList.Equals("P"))
            {
                iconName = "Phosphate";
                return MyApplication.AppContext.Resources.GetIdentifier(iconName.ToLower(), "drawable", MyApplication.AppContext.PackageName);
            }
            if (codeList.Contains("TI"))
            {
                iconName = "Titanium";
                return MyApplication.AppContext.Resources.GetIdentifier(iconName.ToLower(), "drawable", MyApplication.AppContext.PackageName);
            }
            if (codeList.Contains(" ZR ") || codeList.Equals("ZR") || codeList.Contains(" ZR") || codeList.Contains("ZR "))
            {
                iconName = "Zirconium";
                return MyApplication.AppContext.Resources.GetIdentifier(iconName.ToLower(), "drawable", MyApplication.AppContext.PackageName);
            }

            return mineralIconId;
        }

        /// <summary>
        /// The title is the localized dataset name, or the app name for "All Datasets", followed by
        /// the last result count, such as "Gold [12]", or "[50+]" once the count reaches
        /// MarkersLimit.
        /// </summary>
        private void UpdateTitle()
        {
            if (this.Activity == null) return;

            Activity.Title = Resources.GetString(Resource.String.app_name);
            if (SelectDatasetActivity.SelectedMineral != "All Datasets")
            {
                var name = SelectDatasetActivity.SelectedMineral;
                // The lower-cased name is used as a string resource key; without such a resource
                // the raw name is shown.
                var localizedMineralNameId = Resources.GetIdentifier(name.ToLower(), "string", Activity.PackageName);
                if (localizedMineralNameId > 0)
                {
                    name = Resources.GetString(localizedMineralNameId);
                }

                Activity.Title = name;
            }

            if (locations != null)
            {
                if (locations.Count < MarkersLimit)
                    Activity.Title += string.Format(" [{0}]", locations.Count);
                else
                    Activity.Title += string.Format(" [{0}+]", MarkersLimit);
            }
        }

        /// <summary>
        /// Copies the visible region's corners into neCoord and swCoord for the next load.
        /// </summary>
        private void GetCurrentBounds()
        {
            var bounds = map.Projection.VisibleRegion.LatLngBounds;
            neCoord = bounds.Northeast;
            swCoord = bounds.Southwest;
        }

        /// <summary>
        /// Clears both the dictionary and the map so the two stay in step.
        /// </summary>
        private void RemoveAllAnnotations()
        {
            this.markers.Clear();
            map.Clear();
        }

        /// <summary>
        /// Removes markers outside the visible region from both the map and the dictionary; they
        /// are collected first because removing from a dictionary while enumerating it throws.
        /// </summary>
        private void RemoveAllNotVisibleAnnotations()
        {
            var markersToRemove = new List<Marker>();
            foreach (var item in markers)
            {
                var markerPosition = item.Key.Position;
                if (!map.Projection.VisibleRegion.LatLngBounds.Contains(markerPosition))
                {
                    markersToRemove.Add(item.Key);
                }
            }

            foreach (var item in markersToRemove)
            {
                this.markers.Remove(item);
                item.Remove();
            }
        }

    }
}
