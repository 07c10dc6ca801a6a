using System;
using System.IO;
using System.Linq;
using TelveLin.Installer.Model;
using Xunit;

namespace TelveLin.Installer.Tests
{
	/// <summary>
	/// Each test runs the Installer as MainViewModel does after a verified order, against the
	/// registry stand-in, with its own serial number, packages and destination.
	/// </summary>
	[Collection("Registry")]
	public class InstallerTests : IDisposable
	{
		private readonly RegistryFixture _registry;
		/// <summary>
		/// A new UIContext for each test instance; Dispose ends its thread.
		/// </summary>
		private readonly UIContext _ui = new UIContext();
		private readonly InstallLog _log = new InstallLog();
		private readonly string _destination = RegistryFixture.NewTempFolder();
		/// <summary>
		/// An example value is "T3FA0-AAAAA-BBBBB-CCCCC-DDDDD": "T", the first four hex digits of a
		/// new Guid upper-cased, then fixed groups. Package names are prefixed with it too, so
		/// tests never share files or records.
		/// </summary>
		private readonly string _serialNumber = "T" + Guid.NewGuid().ToString("N").Substring(0, 4).ToUpperInvariant() + "-AAAAA-BBBBB-CCCCC-DDDDD";
		private Installer.Installer _installer;
		private bool _completed;

		public InstallerTests(RegistryFixture registry)
		{
			_registry = registry;
		}

		private void Create(params string[] urls)
		{
			_installer = _ui.Invoke(() => new Installer.Installer(_serialNumber, _destination, urls, _log, () => ProductDatabase.SyncLog(_serialNumber, _log)));
			// Only sets a flag, which the test thread reads after Run or polls with WaitFor.
			_installer.Completed += (sender, e) => _completed = true;
		}

		/// <summary>
		/// Starts the installer and waits until its run has ended, whatever the outcome.
		/// </summary>
		private void Run()
		{
			_ui.Invoke(_installer.Start);
			// WaitFor polls every 20 ms for up to 60 s, then asserts the condition.
			RegistryFixture.WaitFor(() => !_installer.Running);
			// Then for the rest of the continuation that cleared Running, which raises Completed
			_ui.Invoke(() => { });
		}

		private void WaitForStatus(string status)
		{
			RegistryFixture.WaitFor(() => _registry.Recorded(_serialNumber).Contains("status " + status));
		}

		private void AssertExtracted(params string[] entryNames)
		{
			foreach (var entryName in entryNames)
			{
				// Content repeats the entry name with indices 0 to 19999, so a truncated or
				// mixed-up extraction fails the byte comparison.
				Assert.Equal(RegistryFixture.Content(entryName), File.ReadAllBytes(Path.Combine(_destination, entryName)));
			}
		}

		[Fact]
		public void Install_ExtractsEveryPackageAndRecordsInstalled()
		{
			Create(_registry.AddZip(_serialNumber + "-one.zip", "one/a.txt", "one/b.txt"),
				_registry.AddZip(_serialNumber + "-two.zip", "two/c.txt"));

			Run();

			Assert.True(_completed);
			Assert.True(_installer.Complete);
			Assert.Null(_installer.ErrorMessage);
			AssertExtracted("one/a.txt", "one/b.txt", "two/c.txt");
			// The names are sorted before comparing, so the order in which packages.txt lists them
			// does not matter.
			Assert.Equal(new[] { _serialNumber + "-one.zip", _serialNumber + "-two.zip" },
				File.ReadAllLines(Path.Combine(_destination, "packages.txt")).OrderBy(name => name));
			// After success, no downloaded .zip or unfinished .part is left in the destination.
			Assert.Empty(Directory.GetFiles(_destination, "*.zip").Concat(Directory.GetFiles(_destination, "*.part")));
			WaitForStatus("installed");
			// The log is synced apart from the status post, so it may arrive after it
			RegistryFixture.WaitFor(() => _registry.Recorded(_serialNumber).Contains("Installation complete."));
			// No exception escaped the work posted to the UI thread.
			Assert.Empty(_ui.Failures);
		}

		[Fact]
		public void Install_ResumesAnInterruptedDownloadWithARangeRequest()
		{
			string name = _serialNumber + "-resumed.zip";
			Create(_registry.AddZip(name, "resumed/a.txt", "resumed/b.txt"));
			byte[] package = File.ReadAllBytes(Path.Combine(_registry.Folder, name));
			File.WriteAllBytes(Path.Combine(_destination, name + ".part"), package.Take(package.Length / 2).ToArray());

			Run();

			Assert.True(_completed);
			AssertExtracted("resumed/a.txt", "resumed/b.txt");
			string log = _registry.Recorded(_serialNumber) + string.Join("\n", _log.Messages);
			Assert.Contains(string.Format("Package '{0}' size {1} downloaded {2} unzipped 0", name, package.Length, package.Length / 2), log);
			Assert.DoesNotContain("Failed", log);
		}

		[Fact]
		public void Stop_CancelsTheRunAndStartCompletesIt()
		{
			Create(_registry.AddZip(_serialNumber + "-paused.zip", "paused/a.txt"));

			// As the pause button does, on the UI thread while the run is going
			_ui.Invoke(() =>
			{
				_installer.Start();
				// Stop runs in the same work item as Start, so no continuation of the run can
				// reach the UI thread before it is canceled.
				_installer.Stop();
			});
			RegistryFixture.WaitFor(() => !_installer.Running);
			WaitForStatus("canceled");
			// A canceled run leaves Completed unraised.
			Assert.False(_completed);

			// A second Run on the same Installer must then finish the package.
			Run();

			Assert.True(_completed);
			AssertExtracted("paused/a.txt");
			WaitForStatus("installed");
		}

		[Fact]
		public void StartRightAfterStop_IsNotEndedByTheStoppedRun()
		{
			Create(_registry.AddZip(_serialNumber + "-restarted.zip", "restarted/a.txt"));

			// Started again before the stopped run's continuation has run on the UI thread
			_ui.Invoke(() =>
			{
				_installer.Start();
				_installer.Stop();
				// This Start is queued in the same work item, ahead of the stopped run's
				// continuation.
				_installer.Start();
			});

			// Read on the UI thread: the stopped run's ending must not clear Running for the run
			// started after it.
			Assert.True(_ui.Invoke(() => _installer.Running));
			RegistryFixture.WaitFor(() => _completed);
			AssertExtracted("restarted/a.txt");
		}

		[Fact]
		public void ExpiredLinks_SetLinksExpiredAndRecordFailed()
		{
			_registry.AddZip(_serialNumber + "-expired.zip", "expired/a.txt");
			Create(RegistryFixture.Url(_serialNumber + "-expired.zip") + "?expires=1000000000");

			Run();

			Assert.True(_installer.LinksExpired);
			Assert.False(_completed);
			WaitForStatus("failed");
		}

		[Fact]
		public void APackageThatIsNoZip_FailsAfterTwoUnzipAttempts()
		{
			string name = _serialNumber + "-broken.zip";
			// Content returns plain text bytes, so the downloaded file cannot be read as a zip.
			File.WriteAllBytes(Path.Combine(_registry.Folder, name), RegistryFixture.Content("not a zip"));
			Create(RegistryFixture.Url(name));

			Run();

			Assert.False(_completed);
			Assert.False(_installer.LinksExpired);
			Assert.Contains(string.Format("Failed to unzip '{0}' after 2 attempts", name), _installer.ErrorMessage);
			WaitForStatus("failed");
		}

		public void Dispose()
		{
			// CompleteAdding lets the UI thread finish queued work and leave its loop.
			_ui.Dispose();
			Directory.Delete(_destination, true);
		}
	}
}
