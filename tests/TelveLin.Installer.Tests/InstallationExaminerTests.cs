using System.IO;
using TelveLin.Installer.Installer;
using Xunit;

namespace TelveLin.Installer.Tests
{
	public class InstallationExaminerTests
	{
		[Fact]
		public void Examine_TakesEachPackageFromWhatAnEarlierRunLeft()
		{
			string folder = RegistryFixture.NewTempFolder();
			var listed = new InstallationPackage { Name = "listed.zip", Size = 10 };
			var downloaded = new InstallationPackage { Name = "downloaded.zip", Size = 10 };
			var oversized = new InstallationPackage { Name = "oversized.zip", Size = 10 };
			var partial = new InstallationPackage { Name = "partial.zip", Size = 10 };
			File.WriteAllLines(Path.Combine(folder, "packages.txt"), new[] { "listed.zip" });
			File.WriteAllBytes(Path.Combine(folder, "listed.zip.part"), new byte[4]);
			File.WriteAllBytes(Path.Combine(folder, "downloaded.zip.part"), new byte[10]);
			File.WriteAllBytes(Path.Combine(folder, "oversized.zip.part"), new byte[11]);
			File.WriteAllBytes(Path.Combine(folder, "partial.zip.part"), new byte[4]);

			InstallationExaminer.Examine(folder, new[] { listed, downloaded, oversized, partial });

			// Listed in the manifest: installed, and its leftover .part removed
			Assert.Equal(10, listed.BytesDownloaded);
			Assert.Equal(10, listed.BytesUnzipped);
			Assert.False(File.Exists(Path.Combine(folder, "listed.zip.part")));
			// A complete .part: renamed, so it is unzipped without a download
			Assert.Equal(10, downloaded.BytesDownloaded);
			Assert.Equal(0, downloaded.BytesUnzipped);
			Assert.True(File.Exists(Path.Combine(folder, "downloaded.zip")));
			Assert.False(File.Exists(Path.Combine(folder, "downloaded.zip.part")));
			// A .part larger than the package: deleted, downloaded again from the start
			Assert.Equal(0, oversized.BytesDownloaded);
			Assert.False(File.Exists(Path.Combine(folder, "oversized.zip.part")));
			// A partial .part: counted, so the download resumes after it
			Assert.Equal(4, partial.BytesDownloaded);
			Assert.True(File.Exists(Path.Combine(folder, "partial.zip.part")));

			Directory.Delete(folder, true);
		}
	}
}
