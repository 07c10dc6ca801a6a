using System.Net;
using TelveLin.Installer.Model;
using Xunit;

namespace TelveLin.Installer.Tests
{
	[Collection("Registry")]
	public class ProductDatabaseTests
	{
		private readonly RegistryFixture _registry;

		public ProductDatabaseTests(RegistryFixture registry)
		{
			_registry = registry;
		}

		[Fact]
		public void GetInstallationData_RefusedSerialAndUnreachableRegistry()
		{
			var database = new ProductDatabase();

			Assert.Throws<SerialNumberNotFoundException>(() => database.GetInstallationData("ABCDE-FGHIJ-KLMNO-PQRST-UVWXY"));

			// With the listener closed, the request fails to connect. The finally block restarts
			// the server so later tests in the collection find it running.
			_registry.Server.Stop();
			try
			{
				// The view models show this one as a communication error
				Assert.Throws<WebException>(() => database.GetInstallationData("ABCDE-FGHIJ-KLMNO-PQRST-UVWXY"));
			}
			finally
			{
				_registry.Server.Start();
			}
		}

		[Fact]
		public void SyncLog_SendsTheLinesAndEmptiesTheLog()
		{
			const string serialNumber = "SYNCS-AAAAA-BBBBB-CCCCC-DDDDD";
			var log = new InstallLog();
			log.Info("Installer launched");
			log.Error("Failed to download '{0}': {1}", "one.zip", "timed out");

			ProductDatabase.SyncLog(serialNumber, log);

			// Lines that were sent are popped from the log.
			Assert.Empty(log.Messages);
			string recorded = _registry.Recorded(serialNumber);
			Assert.Contains("Installer launched", recorded);
			Assert.Contains("Failed to download 'one.zip': timed out", recorded);

			// Synced again and again, as during an installation, each post gives its connection back
			for (int i = 0; i < 3; i++)
			{
				log.Info("Sync {0}", i);
				ProductDatabase.SyncLog(serialNumber, log);
			}
			// "Sync 2" comes from the last pass, so it shows the third post was recorded too.
			Assert.Contains("Sync 2", _registry.Recorded(serialNumber));
		}
	}
}
