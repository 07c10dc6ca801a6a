/*
 * Checks that HistoryWindow, once its time span has passed, drops older entries when a new one is
 * added but still keeps two of them.
 */
using System;
using System.Linq;
using System.Threading;
using TelveLin.Installer.Utilities;
using Xunit;

namespace TelveLin.Installer.Tests
{
	public class HistoryWindowTests
	{
		[Fact]
		public void Add_DropsOldEntriesButKeepsTwo()
		{
			var window = new HistoryWindow<long>(TimeSpan.FromMilliseconds(1));
			window.Add(1);
			window.Add(2);
			window.Add(3);
			Thread.Sleep(50);

			window.Add(4);

			Assert.Equal(new long[] { 2, 3, 4 }, window.Select(entry => entry.Item2));
		}
	}
}
