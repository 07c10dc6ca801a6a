/*
 * Holds the product and order details returned for a serial number; the two URL collections start
 * empty and are filled by adding to them.
 */
using System.Collections.Generic;

namespace TelveLin.Installer.Model
{
	public class ProductData
	{
		public ProductData()
		{
			PackageURLs = new List<string>();
			LicenseURLs = new List<KeyValuePair<string, string>>();
		}

		public string CustomerFirstName { get; set; }
		public long InstalledSize { get; set; }
		public List<KeyValuePair<string, string>> LicenseURLs { get; private set; }
		public string LogoURL { get; set; }
		public string Name { get; set; }
		public OrderStatus OrderStatus { get; set; }
		public string OrderStatusMessage { get; set; }
		public ICollection<string> PackageURLs { get; private set; }
		public string SerialNumber { get; set; }

		public bool IsCustomerNameMangled
		{
			get
			{
				// True whenever the first name contains a question mark anywhere in it.
				return CustomerFirstName.Contains("?");
			}
		}
	}
}
