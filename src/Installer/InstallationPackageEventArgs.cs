/*
 * Carries the single package that a queue event concerns to its handlers.
 */
using System;

namespace TelveLin.Installer.Installer
{
	public class InstallationPackageEventArgs : EventArgs
	{
		public InstallationPackageEventArgs(InstallationPackage package)
		{
			Package = package;
		}

		public InstallationPackage Package { get; private set; }
	}
}
