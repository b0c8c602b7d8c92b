/*
 * Shows a "loading" overlay over the activity while a WebView page loads, and dismisses it when
 * the page finishes. A flag keeps a second start event from opening another overlay before the
 * first page finishes.
 */
using System;
using Android.Graphics;
using Android.Webkit;
using com.brilavan.diggersmap;

namespace com.brilavan.utils
{
    public class AwesomeWebClient : WebViewClient
    {
        Android.App.Activity _parent;
        bool _isLoading;

        public AwesomeWebClient(Android.App.Activity parent)
        {
            _parent = parent;
        }

        public override void OnPageStarted(WebView view, string url, Bitmap favicon)
        {
            // Redirects can fire OnPageStarted again before OnPageFinished. The flag ignores those
            // extra starts.
            if (_isLoading) return;
            Console.WriteLine("Started Loading");
            _isLoading = true;
            base.OnPageStarted(view, url, favicon);

            // The overlay is only shown while the activity is alive, since showing UI on a
            // finishing or destroyed activity fails.
            if (_parent.IsFinishing==false && _parent.IsDestroyed==false)
            {
                AndroidHUD.AndHUD.Shared.Show(_parent, _parent.Resources.GetString(Resource.String.loading) + "...",
                    -1, AndroidHUD.MaskType.Clear);
            }
        }

        public override void OnPageFinished(WebView view, string url)
        {
            Console.WriteLine("Finished Loading");
            base.OnPageFinished(view, url);
            _isLoading = false;
            // Dismiss runs on every finish, even when no overlay was shown.
            AndroidHUD.AndHUD.Shared.Dismiss(_parent);
        }
    }
}
