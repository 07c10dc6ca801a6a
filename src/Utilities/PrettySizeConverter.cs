/*
 * Turns a bound byte count into display text by dividing by 1024 until the value fits a unit;
 * converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace TelveLin.Installer.Utilities
{
	/// <summary>
	/// Writes a byte count as B, KB, MB or GB, e.g. 1536 gives "1.5 KB".
	/// </summary>
	public class PrettySizeConverter : IValueConverter
	{
		private static readonly string[] UNITS = { "B" , "KB" , "MB" , "GB" };

		public object Convert(object value , Type targetType , object parameter , CultureInfo culture)
		{
			double size = System.Convert.ToDouble(value , culture);
			int unit = 0;

			// Stops at GB, so 5 TB shows as 5120 GB; values below 1024, including zero and
			// negatives, stay in B.
			while(size >= 1024 && unit < UNITS.Length - 1)
			{
				size /= 1024;
				unit++;
			}

			return String.Format(culture , "{0:0.#} {1}" , size , UNITS[unit]);
		}

		public object ConvertBack(object value , Type targetType , object parameter , CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
