/*
 * Mirrors a WebView's load progress in the host activity's title and progress bar, then restores
 * the original title when loading completes.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Webkit;

namespace com.brilavan.utils
{
	public class AwesomeWebChromeClient : WebChromeClient
	{
		private Android.App.Activity mParentActivity;
		private string mTitle;

		public AwesomeWebChromeClient(Android.App.Activity parentActivity)
		{
			this.mParentActivity = parentActivity;
			// The title is captured at construction and put back at 100%.
			this.mTitle = parentActivity.Title;
		}

		public override void OnProgressChanged(Android.Webkit.WebView view, int newProgress)
		{
			mParentActivity.Title = string.Format("Loading {0}%", newProgress);
			// Window progress runs from 0 to 10000, so a value of 50% becomes 5000.
			mParentActivity.SetProgress(newProgress * 100);

			if (newProgress == 100)
				mParentActivity.Title = mTitle;
		}
	}
}
