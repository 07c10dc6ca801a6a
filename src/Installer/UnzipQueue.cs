using Ionic.Zip;
using System.IO;
using System.Threading;

namespace TelveLin.Installer.Installer
{
	/// <summary>
	/// Responsible for queuing and unzipping downloaded installation packages.
	/// </summary>
	public class UnzipQueue : InstallationQueue
	{
		public UnzipQueue(string installationPath, CancellationToken cancellationToken)
			: base(installationPath, cancellationToken)
		{
		}

		protected override void ProcessPackage(InstallationPackage package, CancellationToken cancellationToken)
		{
			package.BytesUnzipped = 0;

			using (var zip = ZipFile.Read(Path.Combine(InstallationPath, package.Name)))
			{
				foreach (var entry in zip)
				{
					cancellationToken.ThrowIfCancellationRequested();

					entry.Extract(InstallationPath, ExtractExistingFileAction.OverwriteSilently);

					// Progress is counted in compressed bytes, so it adds up to the size of the package
					package.BytesUnzipped += entry.CompressedSize;

					// Notify the consumer
					RaiseProgress(package);
				}
			}

			package.BytesUnzipped = package.Size;
		}
	}
}
