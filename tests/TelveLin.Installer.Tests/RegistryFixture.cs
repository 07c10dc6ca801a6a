using System;
using System.IO;
using System.Text;
using System.Threading;
using Ionic.Zip;
using Stubs;
using TelveLin.Installer.Properties;
using Xunit;

namespace TelveLin.Installer.Tests
{
	/// <summary>
	/// The registry stand-in, serving a temp folder of its own on InstallationRegistryUrl.
	/// </summary>
	public sealed class RegistryFixture : IDisposable
	{
		public RegistryFixture()
		{
			Folder = NewTempFolder();
			Server = new RegistryServer(Folder, Resources.InstallationRegistryUrl + "/");
			Server.Start();
		}

		public string Folder { get; }

		public RegistryServer Server { get; }

		public static string NewTempFolder()
		{
			string folder = Path.Combine(Path.GetTempPath(), "TelveLin.Tests." + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			return folder;
		}

		public static string Url(string name)
		{
			return Resources.InstallationRegistryUrl + "/files/" + name;
		}

		/// <summary>
		/// Writes a zip of the given entries into the served folder and returns its download URL.
		/// </summary>
		public string AddZip(string name, params string[] entryNames)
		{
			using (var zip = new ZipFile())
			{
				foreach (var entryName in entryNames)
				{
					zip.AddEntry(entryName, Content(entryName));
				}
				zip.Save(Path.Combine(Folder, name));
			}
			return Url(name);
		}

		/// <summary>
		/// Each entry holds its own name many times over, so an extracted file can be checked.
		/// </summary>
		public static byte[] Content(string entryName)
		{
			var text = new StringBuilder();
			for (int i = 0; i < 20000; i++)
			{
				text.Append(entryName).Append(i);
			}
			return Encoding.UTF8.GetBytes(text.ToString());
		}

		/// <summary>
		/// What the stand-in recorded for a serial number: its log, progress and status lines.
		/// </summary>
		public string Recorded(string serialNumber)
		{
			string path = Path.Combine(Folder, serialNumber + ".log");
			return File.Exists(path) ? File.ReadAllText(path) : "";
		}

		public static void WaitFor(Func<bool> condition)
		{
			var deadline = DateTime.UtcNow.AddSeconds(60);
			while (!condition() && DateTime.UtcNow < deadline)
			{
				Thread.Sleep(20);
			}
			Assert.True(condition());
		}

		public void Dispose()
		{
			Server.Stop();
			Directory.Delete(Folder, true);
		}
	}

	[CollectionDefinition("Registry")]
	public class RegistryCollection : ICollectionFixture<RegistryFixture>
	{
	}
}
