/*
 * Reports whether the device currently has an active, connected network.
 */
using Android.Net;

namespace com.brilavan.utils
{
	public class ConnectivityHelper
	{
		public bool IsNetworkConnected()
		{
			var connectivityManager = (ConnectivityManager) MyApplication.AppContext.GetSystemService(Android.Content.Context.ConnectivityService);
			var netInfo = connectivityManager.ActiveNetworkInfo;
			// No active network gives a null info object, which counts as offline.
			return netInfo != null && netInfo.IsConnected;
		}
	}
}
