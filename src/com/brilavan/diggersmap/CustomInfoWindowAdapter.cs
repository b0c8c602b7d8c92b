/*
 * Supplies the content of a map marker's info window: the default frame is kept, and its inner
 * view is an inflated layout that shows the marker's title and snippet.
 */
using Android.Gms.Maps.Model;
using Android.Views;
using Android.Widget;

namespace com.brilavan.diggersmap
{
    public class CustomInfoWindowAdapter : Java.Lang.Object, Android.Gms.Maps.GoogleMap.IInfoWindowAdapter
    {
        private MapFragment _parent;

        public CustomInfoWindowAdapter(MapFragment parent)
        {
            _parent = parent;
        }

        public View GetInfoWindow(Marker marker)
        {
            // Returning null makes Google Maps keep its default window frame and ask
            // GetInfoContents for the inner view.
            return null;
        }

        public View GetInfoContents(Marker marker)
        {
            View view = _parent.Activity.LayoutInflater.Inflate(Resource.Layout.OverlayItem, null);
            TextView tvTitle = (TextView)view.FindViewById(Resource.Id.textView_title);
            tvTitle.Text = marker.Title;
            TextView tvSnippet = (TextView)view.FindViewById(Resource.Id.textView_description);
            tvSnippet.Text = marker.Snippet;
            return view;
        }
    }
}
