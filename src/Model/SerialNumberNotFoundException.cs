using System;

namespace TelveLin.Installer.Model
{
	/// <summary>
	/// The serial number specified by the customer was not found in the installation database
	/// </summary>
	public class SerialNumberNotFoundException : Exception
	{
		/// <summary>
		/// Thrown when the registry answers 404 for the serial number.
		/// </summary>
		public SerialNumberNotFoundException()
			: base("The specified serial number does not exist in the installation database")
		{
		}
	}
}
