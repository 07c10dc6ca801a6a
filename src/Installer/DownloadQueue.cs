using TelveLin.Installer.Model;
using System.IO;
using System.Threading;

namespace TelveLin.Installer.Installer
{
	/// <summary>
	/// Responsible for queuing and downloading installation packages.
	/// </summary>
	public class DownloadQueue : InstallationQueue
	{
		public DownloadQueue(string installationPath, CancellationToken cancellationToken)
			: base(installationPath, cancellationToken)
		{
		}

		protected override void ProcessPackage(InstallationPackage package, CancellationToken cancellationToken)
		{
			string outpath = Path.Combine(InstallationPath, package.Name + ".part");

			// FileMode.Append places the stream at the end of any existing .part file, so Position
			// equals the bytes already on disk, and the download resumes from there.
			using (var file = new FileStream(outpath, FileMode.Append, FileAccess.Write))
			{
				// Set the amount of bytes already downloaded - this is a bit redundant, but used to trigger a reprofiling of the estimated remaining time
				package.BytesDownloaded = file.Position;

				// Download the file to a temporary output file
				byte[] buffer = new byte[1024 * 1024]; // 1MB
				// The last argument is the range start, so a 40 MB .part file requests only the
				// bytes from offset 41943040 onward.
				HttpDownloader.OpenStream(package.URL, cancellationToken, (stream) =>
				{
					int bytesRead;
					while ((bytesRead = stream.Read(buffer, 0, buffer.Length)) > 0)
					{
						file.Write(buffer, 0, bytesRead);
						package.BytesDownloaded += bytesRead;

						// Notify the consumer
						RaiseProgress(package);
					}
				}, package.BytesDownloaded);
			}

			// The file is not considered valid until it has the proper filename, e.g. removed the .part extension
			File.Move(outpath, Path.Combine(InstallationPath, package.Name));
		}
	}
}
