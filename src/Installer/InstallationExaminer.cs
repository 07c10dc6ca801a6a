using TelveLin.Installer.Utilities;
using System.Collections.Generic;
using System.IO;

namespace TelveLin.Installer.Installer
{
	/// <summary>
	/// Checks an installation directory to investigate where downloads and unzipping needs to be performed.
	/// </summary>
	public static class InstallationExaminer
	{
		/// <summary>
		/// Examines the specified installation directory and packages
		/// </summary>
		/// <param name="installationPath">The installation path to examine</param>
		/// <param name="packages">The packages to examine</param>
		public static void Examine(string installationPath, IEnumerable<InstallationPackage> packages)
		{
			// Names in packages.txt are matched exactly against package.Name.
			var manifest = new List<string>();
			FileUtilities.TryReadLinesFromFile(Path.Combine(installationPath, "packages.txt"), manifest);

			foreach (var package in packages)
			{
				// A .part file holds a download in progress. The bare name holds a finished
				// download, matching the rename at the end of DownloadQueue.ProcessPackage.
				string packagePath = Path.Combine(installationPath, package.Name + ".part");
				string unzippedPath = Path.Combine(installationPath, package.Name);

				// If the file is listed proper in the manifest, we will assume the installation completed successfully
				if (manifest.Contains(package.Name))
				{
					package.BytesDownloaded = package.Size;
					package.BytesUnzipped = package.Size;

					// We do not expect to have a .part file when the file is already unzipped, so we will clean it up if present
					FileUtilities.TryDeleteFile(packagePath);
					// This file may also optionally exist, and we have no need for it here
					FileUtilities.TryDeleteFile(unzippedPath);
				}
				else if (File.Exists(unzippedPath))
				{
					long unzippedPackageSize;
					if (FileUtilities.TryGetFileSize(unzippedPath, out unzippedPackageSize) &&
						unzippedPackageSize == package.Size)
					{
						package.BytesDownloaded = package.Size;
					}
					else if (unzippedPackageSize > package.Size)
					{
						// This file is incompatible with this installation - it must be incomplete
						FileUtilities.TryDeleteFile(unzippedPath);
					}
					else
					{
						// A short file is moved back to the .part name, where the download resumes after it
						FileUtilities.TryRenameFile(unzippedPath, packagePath);
						package.BytesDownloaded = unzippedPackageSize;
					}

					// This is reached only when the size matched exactly. After a rename back to
					// .part, that file is the resumable download and must stay.
					if (package.BytesDownloaded == package.Size)
					{
						// We do not expect to have a .part file when the file is already unzipped, so we will clean it up if present
						FileUtilities.TryDeleteFile(packagePath);
					}
				}
				else if (File.Exists(packagePath))
				{
					// The file has not yet been unzipped, however it may be partially downloaded

					long downloadedPackageSize;
					// A file larger than expected, or one whose size can't be read, cannot be
					// resumed with a range request, so the download starts over.
					if (!FileUtilities.TryGetFileSize(packagePath, out downloadedPackageSize) || downloadedPackageSize > package.Size)
					{
						// Remove the file, since it's incompatible with the installation
						FileUtilities.TryDeleteFile(packagePath);
					}
					else if (downloadedPackageSize == package.Size)
					{
						// Download complete but incomplete unzipping - move file to supress download later
						File.Move(packagePath, unzippedPath);
						package.BytesDownloaded = package.Size;
					}
					else
					{
						package.BytesDownloaded = downloadedPackageSize;
					}
				}
			}
		}
	}
}
