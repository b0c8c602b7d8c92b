/*
 * Synchronous wrappers over RestWebService for three marketing endpoints on one fixed host. Each
 * method builds a URL from the app id and query values, then runs the async fetch on the thread
 * pool and blocks on its result. Any exception from the request, including NotConnectedException,
 * is turned into an empty array or null. Callers therefore see "nothing to show" rather than an
 * error.
 */
using System;
using BrilaVan.Utils;
using BrilaVan.Marketing;

namespace BrilaVan.Marketing
{
	public class SystemServiceHelper
	{
		/// <summary>
		/// Every endpoint path below is appended to this base, for example "/moreapps/{appId}".
		/// </summary>
		private const string sHostedServiceUrl = "http://system.example/api";

        public static AppInfo[] GetMoreAppsRest(string appId)
        {
            var url = sHostedServiceUrl + string.Format("/moreapps/{0}", appId);
            
            // Running the fetch with Task.Run and then reading Result makes the method block its
            // caller. The wait can last up to the 20-second client timeout.
            var task = System.Threading.Tasks.Task.Run(async () => {
                try
                {
                    return await RestWebService.GetDataAsync<AppInfo[]>(new Uri(url));
                }
                catch (Exception)
                {
                    // An empty array, not null, lets callers iterate the result without a null
                    // check.
                    return new AppInfo[] { };
                }
            });
            return task.Result;
        }

        public static NagMessageResponse GetNagMessageRest(string appId, DateTime lastDate)
		{
			// The "s" format gives a sortable yyyy-MM-ddTHH:mm:ss value with no time zone, so the
			// server gets a culture-independent date.
			var url = sHostedServiceUrl + string.Format("/nagmessage/{0}?lastDisplayedDate={1}", appId, lastDate.ToString("s"));
            var task = System.Threading.Tasks.Task.Run(async () => {
                try
                {
                    return await RestWebService.GetDataAsync<NagMessageResponse>(new Uri(url));
                }
                catch (Exception)
                {
                    return null;
                }
            });
			return task.Result;
		}

        public static ComingSoonResponse GetComingSoonRest(
            string appId, DateTime lastDate, bool noImage = false, DateTime? expiresAfterDate = null)
        {
            // The bool is written through its ToString, so noImage appears in the query as "True"
            // or "False".
            var url = sHostedServiceUrl + string.Format("/soon/{0}?lastDisplayedDate={1}&noImage={2}", 
                                                        appId, lastDate.ToString("s"), noImage);

            // The URL is rebuilt rather than appended to, so expiresAfterDate is only sent when
            // the caller supplies one.
            if (expiresAfterDate != null)
            {
                url = sHostedServiceUrl + string.Format("/soon/{0}?lastDisplayedDate={1}&noImage={2}&expiresAfterDate={3}", 
                                                        appId, lastDate.ToString("s"), noImage, expiresAfterDate.Value.ToString("s"));
            }

            var task = System.Threading.Tasks.Task.Run(async () => {
                try
                {
                    return await RestWebService.GetDataAsync<ComingSoonResponse>(new Uri(url));
                }
                catch (Exception)
                {
                    return null;
                }
            });
            return task.Result;
        }
	}
}
