/*
 * Talks to the installation registry over HTTP, building every URL from the registry base URL and
 * the URL-encoded serial number. The order lookup parses a JSON reply into ProductData, turning a
 * 404 into a serial-not-found error and malformed content into InvalidDataException. The other
 * calls POST log lines, a progress percentage or a status to the order. Every request uses a 30
 * second read/write timeout.
 */
using TelveLin.Installer.Properties;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Web;

namespace TelveLin.Installer.Model
{
	/// <summary>
	/// The class that communicates with the overall product database server
	/// </summary>
	public class ProductDatabase
	{
		/// <summary>
		/// Gets the specific installation package data associated with the specified serial number
		/// </summary>
		/// <param name="serialNumber">The serial number of the installation</param>
		/// <returns>The product installation data</returns>
		public ProductData GetInstallationData(string serialNumber)
		{
			JObject root;

			var request = (HttpWebRequest)WebRequest.Create(string.Format("{0}/api/order/{1}", Resources.InstallationRegistryUrl, HttpUtility.UrlEncode(serialNumber)));
			try
			{
				request.ReadWriteTimeout = 30000;

				using (var responseStream = request.GetResponse().GetResponseStream())
				using (var reader = new StreamReader(responseStream, Encoding.UTF8))
				{
					root = JObject.Parse(reader.ReadToEnd());
				}
			}
			catch (WebException ex)
			{
				// Only a 404 reply gets its own exception; timeouts, other status codes and
				// connection failures are rethrown.
				if (ex.Status == WebExceptionStatus.ProtocolError)
				{
					var response = ex.Response as HttpWebResponse;
					if (response != null && response.StatusCode == HttpStatusCode.NotFound)
						throw new SerialNumberNotFoundException();
				}

				// The request failed in some other way
				throw ex;
			}

			try
			{
				OrderStatus status;
				string rawStatus = root["order_status"].Value<string>();
				// An unknown status throws inside this try, so the caller sees it as the inner
				// exception of the invalid-data error below.
				switch (rawStatus)
				{
					case "available":
						status = OrderStatus.Available;
						break;

					case "locked":
						status = OrderStatus.Locked;
						break;

					case "expired":
						status = OrderStatus.Expired;
						break;

					default:
						throw new InvalidDataException("Unknown order status value '" + rawStatus + "'");
				}

				// order_status_message is the only field checked for absence, and it becomes null
				// when missing.
				var result = new ProductData
				{
					CustomerFirstName = root["first_name"].Value<string>(),
					InstalledSize = root["installed_size"].Value<long>(),
					LogoURL = root["logo_url"].Value<string>(),
					Name = root["product_name"].Value<string>(),
					OrderStatus = status,
					OrderStatusMessage = (root["order_status_message"] == null) ? null : root["order_status_message"].Value<string>(),
					SerialNumber = serialNumber
				};

				// Each property of the license_urls object becomes a pair of its name and its
				// value as text, in the order the JSON lists them.
				foreach (var jsonLicenseURL in (root["license_urls"] as JObject).Properties())
				{
					result.LicenseURLs.Add(new KeyValuePair<string, string>(jsonLicenseURL.Name, jsonLicenseURL.Value.ToString()));
				}

				foreach (var jsonPackageURL in (root["package_urls"] as JArray))
				{
					result.PackageURLs.Add(jsonPackageURL.Value<string>());
				}

				return result;
			}
			catch (Exception ex)
			{
				// Well, something went wrong!
				throw new InvalidDataException("The installation registry returned invalid product data", ex);
			}
		}

		/// <summary>
		/// Synchronizes new lines in the log with the installation registry server.
		/// </summary>
		/// <param name="serialNumber">The serial number to send the log for</param>
		/// <param name="log">The log to send</param>
		public static void SyncLog(string serialNumber, InstallLog log)
		{
			string logText;
			int logLineCount = 0;

			// The log is locked only while copying and while popping, so lines added during the
			// upload stay queued for the next sync.
			lock (log)
			{
				StringBuilder sb = new StringBuilder();
				foreach (string line in log.Messages)
				{
					sb.AppendLine(line);
					logLineCount++;
				}
				logText = sb.ToString();
			}

			var request = (HttpWebRequest)WebRequest.Create(string.Format("{0}/api/order/{1}/log", Resources.InstallationRegistryUrl, HttpUtility.UrlEncode(serialNumber)));
			request.ContentType = "text/plain";
			request.ReadWriteTimeout = 30000;
			request.Method = "POST";
			// UTF8Encoding(false) writes no byte order mark ahead of the text.
			using (var stream = request.GetRequestStream())
			using (var streamWriter = new StreamWriter(stream, new UTF8Encoding(false)))
			{
				streamWriter.Write(logText);
			}
			// If the POST fails, the exception escapes before the pop, so the same lines are still
			// there for the next call.
			request.GetResponse().Close();

			lock (log)
			{
				// Remove the lines we wrote to the server
				log.Pop(logLineCount);
			}
		}

		public static void SetInstallationProgress(string serialNumber, double percent)
		{
			// The percentage is clamped to 0..100 and printed with no decimals, so 37.6 becomes 38
			// and 142 becomes 100.
			var request = (HttpWebRequest)WebRequest.Create(string.Format(
				"{0}/api/order/{1}/progress/{2:0}",
				Resources.InstallationRegistryUrl,
				HttpUtility.UrlEncode(serialNumber),
				Math.Max(0, Math.Min(100, percent))));
			request.ReadWriteTimeout = 30000;
			request.Method = "POST";
			request.GetResponse().Close();
		}

		public static void SetInstallationStatus(string serialNumber, string status)
		{
			// The status text goes into the path as given, and an empty POST with its response
			// closed is all the call does.
			var request = (HttpWebRequest)WebRequest.Create(string.Format(
				"{0}/api/order/{1}/status/{2}",
				Resources.InstallationRegistryUrl,
				HttpUtility.UrlEncode(serialNumber),
				status));
			request.ReadWriteTimeout = 30000;
			request.Method = "POST";
			request.GetResponse().Close();
		}
	}
}
