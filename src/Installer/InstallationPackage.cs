using System;

namespace TelveLin.Installer.Installer
{
	/// <summary>
	/// A package in an installation queue
	/// </summary>
	public class InstallationPackage
	{
		/// <summary>
		/// Gets or sets the filename of the package
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Gets or sets the URL of the package
		/// </summary>
		public string URL { get; set; }

		/// <summary>
		/// Gets or sets the size of the downloaded zip package
		/// </summary>
		public long Size { get; set; }

		/// <summary>
		/// Gets or sets the number of downloaded bytes so far
		/// </summary>
		public long BytesDownloaded { get; set; }

		/// <summary>
		/// Gets or sets the number of unzipped bytes so far
		/// </summary>
		public long BytesUnzipped { get; set; }

		/// <summary>
		/// Gets or sets the number of times this package has been attempted to install
		/// </summary>
		public int DownloadAttempts { get; set; }

		/// <summary>
		/// Gets or sets the number of times this package has been attempted unzipped
		/// </summary>
		public int UnzipAttempts { get; set; }

		/// <summary>
		/// Gets or sets the error that occured when trying to install it
		/// </summary>
		public Exception Error { get; set; }
	}
}
