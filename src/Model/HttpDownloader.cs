/*
 * Issues HTTP requests for installer files: a whole-body read into memory, a size probe and a
 * streamed read from a byte offset. The probe and the streamed read both demand Accept-Ranges:
 * bytes and a positive length. Cancelling the token aborts the request, after which any failure
 * surfaces as a cancellation exception.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using Ionic.Zip;

namespace TelveLin.Installer.Model
{
	public static class HttpDownloader
	{
		static HttpDownloader()
		{
			// Runs before the first member is used and sets which TLS versions later requests in
			// the process may use.
			ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls12;
		}

		public static byte[] Download(string url)
		{
			var request = (HttpWebRequest)WebRequest.Create(url);
			request.ReadWriteTimeout = 30000;
			using (var stream = request.GetResponse().GetResponseStream())
			{
				using (var mem = new MemoryStream())
				{
					stream.CopyTo(mem);
					return mem.ToArray();
				}
			}
		}

		public static string GetFilenameFromURL(string url)
		{
			int index = url.IndexOf('?');
			if (index >= 0)
			{
				url = url.Substring(0, index);
			}

			index = url.LastIndexOf('/');
			// With no slash LastIndexOf gives -1, so the whole string is kept; for a/b/pkg.zip?t=1
			// the query is cut first, leaving pkg.zip.
			url = url.Substring(index + 1);

			return url;
		}

		public static long GetResourceSize(string url, CancellationToken cancellationToken)
		{
			var request = (HttpWebRequest)WebRequest.Create(url);
			request.ReadWriteTimeout = 30000;
			// Asking for a range from byte 0 lets the Accept-Ranges check below see how the server
			// answers a ranged request.
			request.AddRange(0);

			try
			{
				using (cancellationToken.Register(() => { request.Abort(); }))
				{
					var response = (HttpWebResponse)request.GetResponse();
					try
					{
						if (response.ContentType != "application/zip" && response.ContentType != "application/x-zip-compressed")
							throw new LinkExpiredException();

						string acceptRanges = response.Headers.Get("Accept-Ranges");
						if (acceptRanges != "bytes")
							throw new RangeNotSupportedException();

						if (response.ContentLength <= 0)
							throw new Exception("Download package size not available");

						return response.ContentLength;
					}
					finally
					{
						try
						{
							response.Dispose();
						}
						catch (ObjectDisposedException)
						{
						}
					}
				}
			}
			catch (Exception)
			{
				cancellationToken.ThrowIfCancellationRequested();
				throw;
			}
		}

		public static void OpenStream(string url, CancellationToken cancellationToken, Action<Stream> processStream, long start)
		{
			var request = (HttpWebRequest)WebRequest.Create(url);
			request.ReadWriteTimeout = 30000;
			// The server is asked only for bytes from start onward, so the callback sees just the
			// remainder of the resource.
			request.AddRange(start);

			try
			{
				using (cancellationToken.Register(() => { request.Abort(); }))
				using (var response = (HttpWebResponse)request.GetResponse())
				{
					string acceptRanges = response.Headers.Get("Accept-Ranges");
					if (acceptRanges != "bytes")
						throw new RangeNotSupportedException();

					if (response.ContentLength <= 0)
						throw new Exception("Download package size not available");

					using (var stream = response.GetResponseStream())
					{
						processStream(stream);
					}
				}
			}
			catch (Exception)
			{
				cancellationToken.ThrowIfCancellationRequested();
				throw;
			}
		}

	}
}
