/*
 * Sends an HTTP request with an optional JSON body and deserialises the JSON reply into T using
 * Newtonsoft.Json. Transport failures such as unreachable hosts, HttpRequestException and timeouts
 * are rethrown as NotConnectedException. Most other failures end as default(T): 500 and 403
 * replies, other error statuses and bad JSON.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace BrilaVan.Utils
{
	public class RestWebService
	{
		/// <summary>
		/// A new client is made for each call, with the timeout given in seconds.
		/// </summary>
		public static HttpClient GetHttpClient(int timeout = 20)
		{
			var httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(timeout) };
			return httpClient;
		}

		/// <summary>
		/// This always reports true and does not check the network.
		/// </summary>
		public static bool IsOnline => true;

		public static async Task<T> GetDataAsync<T>(Uri uri)
		{
			// This overload is a GET with no body.
			return await GetDataAsync<T>(uri, HttpMethod.Get, null);
		}

		public static async Task<T> GetDataAsync<T>(Uri uri, HttpMethod httpMethod, object content)
		{
			try
			{
				using (var httpClient = GetHttpClient(20)) 
				{
					var request = new HttpRequestMessage { RequestUri = uri, Method = httpMethod };

					// A body is only attached when content is non-null. It is serialised to UTF-8
					// JSON.
					if (content != null)
					{
						var jsonContent = new StringContent(JsonConvert.SerializeObject(content), Encoding.UTF8, "application/json");
						request.Content = jsonContent;
					}

					using (var response = await httpClient.SendAsync(request).ConfigureAwait(false)) 
					{
						if (response.IsSuccessStatusCode)
						{
							try
							{
                                var jsonString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                                return JsonConvert.DeserializeObject<T>(jsonString);
                            }
							catch (Exception ex)
							{
                                var message = $"Error deserialising, object type: {typeof(T)}" +
                                              $" , exception: {ex.Message}";
                                if (ex.InnerException != null)
                                    message += $" , inner exception: {ex.InnerException.Message}";
                                System.Diagnostics.Debug.WriteLine(message);
                                // The rethrown error is neither a web, HTTP-request nor
                                // cancellation exception, so the general catch below takes it and
                                // the caller gets default(T).
                                throw;
                            }
						}
						// For 500 and 403 the body is read and dropped, and the result is
						// default(T).
						if (response.StatusCode == HttpStatusCode.InternalServerError || response.StatusCode == HttpStatusCode.Forbidden)
						{
							await response.Content.ReadAsStringAsync().ConfigureAwait(false);
							return default(T);
						}
						// This exception is also absorbed by the final catch, so other error
						// statuses return default(T) as well.
						throw new Exception($"HTTP Error {response.StatusCode.ToString()}");
					}
				}
			}
			catch (WebException wexc)
			{
                // When the server sent a reply, its response object is disposed and the original
                // WebException propagates. Without a reply it counts as not connected.
                if (wexc.Response != null)
				{
					using (wexc.Response)
					{
						throw;
					}
				}
				throw new NotConnectedException(wexc);
			}
			catch (HttpRequestException hrExc)
			{
                throw new NotConnectedException(hrExc);
			}
			catch (OperationCanceledException opEx)
			{
				// An HttpClient timeout surfaces as a TaskCanceledException, which derives from
				// OperationCanceledException, so timeouts are reported as not connected too.
				throw new NotConnectedException(opEx);
			}
			catch (Exception)
			{
			}
			return default(T);
		}

	}
}
