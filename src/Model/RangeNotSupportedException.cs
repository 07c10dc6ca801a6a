using System;

namespace TelveLin.Installer.Model
{
	/// <summary>
	/// Thrown when Range is not supported
	/// </summary>
	public class RangeNotSupportedException : Exception
	{
		/// <summary>
		/// Thrown when Accept-Ranges is not "bytes", because a download could not resume.
		/// </summary>
		public RangeNotSupportedException()
			: base("The HTTP server does not support HTTP/1.1 ranges (byte serving)")
		{
		}
	}
}
