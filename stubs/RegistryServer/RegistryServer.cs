// Stand-in for the installation registry server and the host of its download links, for
// running the installer and its tests on this machine. It refuses every serial number: the
// order look-up is the product's purchase check, and no order is made up here. It records what
// the installer posts into <folder>/<serial>.log and serves the files of <folder> under /files/.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace Stubs
{
	public class RegistryServer
	{
		public const string DefaultPrefix = "http://localhost:5080/";

		private static readonly object LogLock = new object();

		private string _folder;
		private string _prefix;
		private HttpListener _listener;
		private Thread _thread;

		public RegistryServer(string folder, string prefix)
		{
			_folder = folder;
			_prefix = prefix;
		}

		public static void Main(string[] args)
		{
			if (args.Length < 1)
			{
				Console.WriteLine("Usage: RegistryServer <folder> [prefix, default {0}]", DefaultPrefix);
				return;
			}

			var server = new RegistryServer(args[0], args.Length > 1 ? args[1] : DefaultPrefix);
			server.Start();
			Console.WriteLine("Serving {0} on {1}; every serial number is refused. Stop with Ctrl+C.", args[0], server._prefix);
			Thread.Sleep(Timeout.Infinite);
		}

		public void Start()
		{
			_listener = new HttpListener();
			_listener.Prefixes.Add(_prefix);
			_listener.Start();

			var listener = _listener;
			_thread = new Thread(() =>
			{
				while (true)
				{
					HttpListenerContext context;
					try
					{
						context = listener.GetContext();
					}
					catch (Exception) // stopped
					{
						break;
					}

					new Thread(() => Handle(context)).Start();
				}
			});
			_thread.IsBackground = true;
			_thread.Start();
		}

		public void Stop()
		{
			_listener.Close();
			_thread.Join();
		}

		private void Handle(HttpListenerContext context)
		{
			try
			{
				// Segments: api, order, serial[, log | progress, N | status, S] or files, name
				string[] segments = context.Request.Url.AbsolutePath.Trim('/').Split('/');
				for (int i = 0; i < segments.Length; i++)
				{
					segments[i] = Uri.UnescapeDataString(segments[i]);
				}

				if (segments.Length == 2 && segments[0] == "files" && context.Request.HttpMethod == "GET")
				{
					ServeFile(context, Path.Combine(_folder, Path.GetFileName(segments[1])));
				}
				else if (segments.Length >= 4 && segments[0] == "api" && segments[1] == "order" && context.Request.HttpMethod == "POST")
				{
					string text;
					if (segments[3] == "log" && segments.Length == 4)
					{
						using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
						{
							text = reader.ReadToEnd();
						}
					}
					else if ((segments[3] == "progress" || segments[3] == "status") && segments.Length == 5)
					{
						text = segments[3] + " " + segments[4] + Environment.NewLine;
					}
					else
					{
						Respond(context, 404);
						return;
					}

					lock (LogLock)
					{
						File.AppendAllText(Path.Combine(_folder, Path.GetFileName(segments[2]) + ".log"), text);
					}
					Respond(context, 200);
				}
				else
				{
					// The order look-up lands here too: every serial number is refused
					Respond(context, 404);
				}
			}
			catch (Exception) // a client that hangs up early ends only its own request
			{
				try
				{
					context.Response.Abort();
				}
				catch (Exception)
				{
				}
			}
		}

		private static void ServeFile(HttpListenerContext context, string path)
		{
			if (!File.Exists(path))
			{
				Respond(context, 404);
				return;
			}

			var response = context.Response;
			response.AddHeader("Accept-Ranges", "bytes");

			// A signed link past its time answers with a page, as the real download host does
			string expires = context.Request.QueryString["expires"];
			if (expires != null && DateTimeOffset.FromUnixTimeSeconds(long.Parse(expires)) < DateTimeOffset.UtcNow)
			{
				byte[] page = Encoding.UTF8.GetBytes("<html><body>This download link has expired.</body></html>");
				response.ContentType = "text/html";
				response.ContentLength64 = page.Length;
				response.OutputStream.Write(page, 0, page.Length);
				response.Close();
				return;
			}

			using (var file = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				long start = 0;
				string range = context.Request.Headers["Range"];
				if (range != null && range.StartsWith("bytes=") && range.EndsWith("-"))
				{
					start = long.Parse(range.Substring(6, range.Length - 7));
					response.StatusCode = 206;
					response.AddHeader("Content-Range", string.Format("bytes {0}-{1}/{2}", start, file.Length - 1, file.Length));
				}

				response.ContentType = path.EndsWith(".zip", StringComparison.OrdinalIgnoreCase) ? "application/zip" : "application/octet-stream";
				response.ContentLength64 = file.Length - start;
				file.Seek(start, SeekOrigin.Begin);
				file.CopyTo(response.OutputStream);
			}
			response.Close();
		}

		private static void Respond(HttpListenerContext context, int statusCode)
		{
			context.Response.StatusCode = statusCode;
			context.Response.ContentLength64 = 0;
			context.Response.Close();
		}
	}
}
