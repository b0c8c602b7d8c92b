/*
 * Fetches a server message for the app in the background and, if one comes back, shows it in a
 * dialog on the UI thread. The dialog opens the message's link when the user accepts, and each
 * outcome is logged as an analytics event. The date of the previous check is sent to the server,
 * and today's date is saved before the request starts.
 */
using Android.Content;
using Android.App;
using Android.Net;
using BrilaVan.Marketing;
using com.brilavan.diggersmap;
using Flurry.Analytics;

namespace com.brilavan.utils
{
	public class NagMessageHelper
	{
		/// <summary>
		/// Preference key for the day of the last attempt, stored as "dd MMM yyyy".
		/// </summary>
		private const string LAST_CHECKED_DATE = "Last Checked Nag Message Date";
		/// <summary>
		/// The activity is shared through a static field and replaced on every call. The background
		/// callback uses whichever activity was set last.
		/// </summary>
		private static Activity _context;

		public static void ShowNagMessageIfAvailable(string applicationId, Activity context)
		{
			_context = context;
			try
			{
				// With no saved date, the current time is sent. If the saved text does not parse,
				// TryParse sets date to DateTime.MinValue.
				var lastChecked = Setting.GetSetting(LAST_CHECKED_DATE);
				var date = System.DateTime.Now;
				if (lastChecked != null)
				{
					System.DateTime.TryParse(lastChecked, out date);
				}

				// Set last attempted date so that if the web service is offline, the app doesn't continually hammer it
				Setting.SetSetting(LAST_CHECKED_DATE, System.DateTime.Now.ToString("dd MMM yyyy"));

				// The REST call blocks, so it runs on a pool thread to keep the UI responsive.
				System.Threading.ThreadPool.QueueUserWorkItem(o =>
				{
					var response = SystemServiceHelper.GetNagMessageRest(applicationId, date);
					if (response != null)
					{
						// Only the link and message are shown; the response's Title is not used.
						DisplayNagMessage(response.Url, response.Message);
					}
				});
			}
			catch (System.Exception)
			{
				// Ignore
			}
		}

		private static void DisplayNagMessage(string link, string message)
		{
			// Dialogs must be created on the UI thread, and this callback arrives from the pool
			// thread.
			_context.RunOnUiThread(() =>
			{
				FlurryAgent.LogEvent("Displayed nag message");
				System.Action<bool> okButtonAction = ok =>
				{
					if (ok)
					{
						// When there is no link, pressing OK just closes the dialog.
						if (string.IsNullOrEmpty(link)) return;
                        var intent = new Intent(Intent.ActionView, Uri.Parse(link.Trim()));
						_context.StartActivity(intent);
						FlurryAgent.LogEvent("Went to nag message URL");
					}
					else
					{
						FlurryAgent.LogEvent("Did not go to nag message URL");
					}
				};
                // A Cancel button is only offered when there is a link to decline.
                if (!string.IsNullOrEmpty(link))
                    MessageBoxHelper.Show(_context, okButtonAction, message, string.Empty, MessageBoxButton.OKCancel);
                else
                    MessageBoxHelper.Show(_context, okButtonAction, message, string.Empty, MessageBoxButton.OK);
			});
		}

	}
}
