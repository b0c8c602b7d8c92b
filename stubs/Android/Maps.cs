// Stand-in for Google Maps (Android.Gms.Maps) as the app calls it: a map with a camera over a
// fixed 360x640 dp screen in Web Mercator (256 dp tiles), markers and their info windows. Camera
// changes are raised on the UI queue, as the real map raises them.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Gms.Maps.Model;
using Android.OS;
using Android.Views;
using AndroidX.Fragment.App;
using StandIn;

namespace Android.Gms.Maps.Model
{
    /// <summary>
    /// GoogleMap is the hub: MoveCamera applies a CameraUpdate's function to the current position,
    /// clamps zoom to 2–21 and posts CameraChange, and Projection turns the camera into visible
    /// bounds. At zoom 2 with the target at 0,0 the world is 1024 dp wide, and the west edge lies
    /// at about -63.3° longitude. Markers get the ids m0, m1, … per map and call back into their
    /// map to show an info window or to be removed.
    /// </summary>
    public class LatLng : Java.Lang.Object
    {
        public LatLng(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }
    }

    public class LatLngBounds : Java.Lang.Object
    {
        public LatLngBounds(LatLng southwest, LatLng northeast)
        {
            Southwest = southwest;
            Northeast = northeast;
        }

        public LatLng Southwest { get; }
        public LatLng Northeast { get; }

        /// <summary>
        /// A box whose southwest longitude exceeds its northeast one, so that it crosses the 180th
        /// meridian, contains no point here, unlike the Maps SDK.
        /// </summary>
        public bool Contains(LatLng point) =>
            point.Latitude >= Southwest.Latitude && point.Latitude <= Northeast.Latitude &&
            point.Longitude >= Southwest.Longitude && point.Longitude <= Northeast.Longitude;
    }

    public class VisibleRegion : Java.Lang.Object
    {
        public VisibleRegion(LatLngBounds bounds) { LatLngBounds = bounds; }
        public LatLngBounds LatLngBounds { get; }
    }

    public class CameraPosition : Java.Lang.Object
    {
        public CameraPosition(LatLng target, float zoom)
        {
            Target = target;
            Zoom = zoom;
        }

        public LatLng Target { get; }
        public float Zoom { get; }

        public static Builder InvokeBuilder() => new Builder();

        public class Builder : Java.Lang.Object
        {
            LatLng target = new LatLng(0, 0);
            float zoom;

            public Builder Target(LatLng location) { target = location; return this; }
            public Builder Zoom(float value) { zoom = value; return this; }
            public CameraPosition Build() => new CameraPosition(target, zoom);
        }
    }

    public class BitmapDescriptor : Java.Lang.Object
    {
        public int ResourceId { get; internal set; }
    }

    public static class BitmapDescriptorFactory
    {
        public static BitmapDescriptor FromResource(int resourceId) => new BitmapDescriptor { ResourceId = resourceId };
    }

    public class MarkerOptions : Java.Lang.Object
    {
        internal LatLng Position;
        internal string Title, Snippet;
        internal BitmapDescriptor Icon;

        public MarkerOptions SetPosition(LatLng latlng) { Position = latlng; return this; }
        public MarkerOptions SetTitle(string title) { Title = title; return this; }
        public MarkerOptions SetSnippet(string snippet) { Snippet = snippet; return this; }
        public MarkerOptions SetIcon(BitmapDescriptor icon) { Icon = icon; return this; }
        /// <summary>
        /// The anchor is ignored here; in the Maps SDK it sets which point of the icon sits on the
        /// position.
        /// </summary>
        public MarkerOptions Anchor(float u, float v) => this;
    }

    public class Marker : Java.Lang.Object
    {
        readonly GoogleMap map;

        internal Marker(GoogleMap map, string id, MarkerOptions options)
        {
            this.map = map;
            Id = id;
            Position = options.Position;
            Title = options.Title;
            Snippet = options.Snippet;
            Icon = options.Icon;
        }

        public string Id { get; }
        public LatLng Position { get; }
        public string Title { get; }
        public string Snippet { get; }
        public BitmapDescriptor Icon { get; }

        public void ShowInfoWindow() => map.ShowInfoWindow(this);
        public void Remove() => map.Remove(this);
    }
}

namespace Android.Gms.Maps
{
    public interface IOnMapReadyCallback
    {
        void OnMapReady(GoogleMap googleMap);
    }

    public class UiSettings : Java.Lang.Object
    {
        public bool CompassEnabled { get; set; }
        public bool ZoomControlsEnabled { get; set; }
        public bool ZoomGesturesEnabled { get; set; }
    }

    public class Projection : Java.Lang.Object
    {
        internal Projection(VisibleRegion region) { VisibleRegion = region; }
        public VisibleRegion VisibleRegion { get; }
    }

    public class CameraUpdate : Java.Lang.Object
    {
        internal Func<CameraPosition, CameraPosition> Apply;
    }

    public static class CameraUpdateFactory
    {
        public static CameraUpdate NewCameraPosition(CameraPosition cameraPosition) => new CameraUpdate { Apply = c => cameraPosition };
        public static CameraUpdate NewLatLng(LatLng latLng) => new CameraUpdate { Apply = c => new CameraPosition(latLng, c.Zoom) };
    }

    public class GoogleMap : Java.Lang.Object
    {
        public const int MapTypeNormal = 1, MapTypeSatellite = 2, MapTypeHybrid = 4;
        public const double ScreenWidth = 360, ScreenHeight = 640;
        readonly List<Marker> markers = new List<Marker>();
        IInfoWindowAdapter adapter;
        int nextMarkerId;

        public UiSettings UiSettings { get; } = new UiSettings();
        public int MapType { get; set; } = MapTypeNormal;
        public bool MyLocationEnabled { get; set; }
        public CameraPosition CameraPosition { get; private set; } = new CameraPosition(new LatLng(0, 0), 2);
        public IReadOnlyList<Marker> Markers => markers;
        public Marker InfoWindowMarker { get; private set; }
        public View InfoWindow { get; private set; }

        public event EventHandler<CameraChangeEventArgs> CameraChange;
        public event EventHandler<MyLocationButtonClickEventArgs> MyLocationButtonClick;
        public event EventHandler<InfoWindowClickEventArgs> InfoWindowClick;

        public void SetInfoWindowAdapter(IInfoWindowAdapter adapter) => this.adapter = adapter;

        public void MoveCamera(CameraUpdate update)
        {
            var position = update.Apply(CameraPosition);
            CameraPosition = new CameraPosition(position.Target, Math.Clamp(position.Zoom, 2f, 21f));
            Host.Post(() => CameraChange?.Invoke(this, new CameraChangeEventArgs()));
        }

        /// <summary>The region that the screen shows around the camera target at the camera's zoom.</summary>
        public Projection Projection
        {
            get
            {
                var world = 256 * Math.Pow(2, CameraPosition.Zoom);
                var x = (CameraPosition.Target.Longitude + 180) / 360 * world;
                var lat = CameraPosition.Target.Latitude * Math.PI / 180;
                var y = (1 - Math.Log(Math.Tan(lat) + 1 / Math.Cos(lat)) / Math.PI) / 2 * world;
                double Lon(double px) => px / world * 360 - 180;
                double Lat(double py) => Math.Atan(Math.Sinh(Math.PI * (1 - 2 * py / world))) * 180 / Math.PI;
                var sw = new LatLng(Lat(y + ScreenHeight / 2), Lon(x - ScreenWidth / 2));
                var ne = new LatLng(Lat(y - ScreenHeight / 2), Lon(x + ScreenWidth / 2));
                return new Projection(new VisibleRegion(new LatLngBounds(sw, ne)));
            }
        }

        public Marker AddMarker(MarkerOptions options)
        {
            var marker = new Marker(this, "m" + nextMarkerId++, options);
            markers.Add(marker);
            return marker;
        }

        public void Clear()
        {
            markers.Clear();
            InfoWindowMarker = null;
            InfoWindow = null;
        }

        internal void Remove(Marker marker)
        {
            markers.Remove(marker);
            if (InfoWindowMarker == marker) InfoWindowMarker = null;
        }

        internal void ShowInfoWindow(Marker marker)
        {
            if (!markers.Contains(marker)) return;
            InfoWindowMarker = marker;
            // With no adapter, or with one that returns null from both methods, InfoWindow stays
            // null here, whereas the Maps SDK shows its default title and snippet window.
            InfoWindow = adapter?.GetInfoWindow(marker) ?? adapter?.GetInfoContents(marker);
        }

        /// <summary>A tap on a marker opens its info window.</summary>
        public void TapMarker(Marker marker) => ShowInfoWindow(marker);

        public void TapInfoWindow(Marker marker) => InfoWindowClick?.Invoke(this, new InfoWindowClickEventArgs(marker));

        public void TapMyLocationButton() => MyLocationButtonClick?.Invoke(this, new MyLocationButtonClickEventArgs());

        public interface IInfoWindowAdapter
        {
            View GetInfoWindow(Marker marker);
            View GetInfoContents(Marker marker);
        }

        public class CameraChangeEventArgs : EventArgs { }

        public class MyLocationButtonClickEventArgs : EventArgs { }

        public class InfoWindowClickEventArgs : EventArgs
        {
            public InfoWindowClickEventArgs(Marker marker) { Marker = marker; }
            public Marker Marker { get; }
        }
    }

    /// <summary>The map's fragment: its view holds the map, handed to the callback on the UI queue.</summary>
    public class SupportMapFragment : Fragment
    {
        public GoogleMap Map { get; } = new GoogleMap();

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => new MapView(Activity, Map);

        public void GetMapAsync(IOnMapReadyCallback callback) => Host.Post(() => callback.OnMapReady(Map));
    }

    public class MapView : View
    {
        public MapView(Context context, GoogleMap map) : base(context) { Map = map; }
        public GoogleMap Map { get; }
    }
}
