using System.Collections.Generic;
using System.IO;
using TelveLin.Installer.ViewModel;

namespace TelveLin.Installer.Utilities
{
	/// <summary>
	/// A file in the temp folder that marks a started installation: its serial number on the
	/// first line and its destination path on the second. It stays until the installation
	/// completes, so the next launch can resume it.
	/// </summary>
	public static class MarkerFile
	{
		private static readonly string PATH = Path.Combine(Path.GetTempPath() , "TelveLin.Installer.marker");

		public static void Write(MainViewModel parent)
		{
			Delete();
			FileUtilities.TryAppendLineToFile(PATH , parent.ProductData.SerialNumber);
			FileUtilities.TryAppendLineToFile(PATH , parent.DestinationSelectViewModel.DestinationPath);
		}

		public static void Delete()
		{
			FileUtilities.TryDeleteFile(PATH);
		}

		/// <summary>
		/// Returns false when there is no marker or it does not hold both lines.
		/// </summary>
		public static bool TryRead(out string serialNumber , out string destinationPath)
		{
			var lines = new List<string>();
			FileUtilities.TryReadLinesFromFile(PATH , lines);

			serialNumber    = lines.Count == 2 ? lines[0] : null;
			destinationPath = lines.Count == 2 ? lines[1] : null;
			return lines.Count == 2;
		}
	}
}
