/*
 * Builds a banner ad view, starts loading an ad into it and appends it to the given layout. Each
 * appended banner is logged as an analytics event.
 */
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Gms.Ads;
using Android.App;
using Android.Graphics;
using Android.Locations;
using Android.Text;
using Android.Text.Method;
using Flurry.Analytics;
using Plugin.InAppBilling;
using Java.Lang;
using Java.Util;

namespace com.brilavan.utils
{
	public class AdMobHelper
	{
		public static void StartAdMob(LinearLayout parent, Activity context)
		{
			// With no container there is nowhere to show the banner, so nothing is created or
			// logged.
			if (parent == null)
				return;

			var adView = new AdView(context)
			{
				AdSize = AdSize.Banner,
				AdUnitId = "YOUR_ADMOB_AD_UNIT_ID",
			};

			//Make AdMob Banner Transparent
			adView.SetLayerType(LayerType.Software, null);
			// A default request carries no targeting options.
			var requestbuilder = new AdRequest.Builder();

			adView.LoadAd(requestbuilder.Build());
			// The view is added after LoadAd, so the ad fills in once it arrives.
			parent.AddView(adView);
			FlurryAgent.LogEvent("Started AdMob");
		}
	}
}
