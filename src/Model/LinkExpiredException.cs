using System;

namespace TelveLin.Installer.Model
{
	/// <summary>
	/// Thrown when a download link no longer serves the package
	/// </summary>
	public class LinkExpiredException : Exception
	{
		public LinkExpiredException()
			: base("The download link has expired")
		{
		}
	}
}
