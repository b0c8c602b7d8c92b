using Android.OS;
using Android.Views;
using Android.Webkit;
using AndroidX.Fragment.App;
using com.brilavan.utils;

namespace com.brilavan.diggersmap
{
    /// <summary>
    /// The about page, an HTML asset.
    /// </summary>
    public class AboutFragment : Fragment
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            Activity.Title = "About";
            var view = inflater.Inflate(Resource.Layout.About, null);
            var webView = view.FindViewById<WebView>(Resource.Id.about_webview);
            webView.SetWebViewClient(new AwesomeWebClient(Activity));
            webView.SetWebChromeClient(new AwesomeWebChromeClient(Activity));
            webView.LoadUrl("file:///android_asset/about.html");
            return view;
        }
    }
}
