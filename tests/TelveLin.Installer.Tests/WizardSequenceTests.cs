/*
 * Walks a three-page WizardSequence forward and back. It checks that moves stop at either end and
 * that the pages before the current one are marked complete.
 */
using TelveLin.Installer.ViewModel;
using Xunit;

namespace TelveLin.Installer.Tests
{
	public class WizardSequenceTests
	{
		[Fact]
		public void NextAndPrevious_MoveTheCurrentPageAndMarkTheOnesBefore()
		{
			var sequence = new WizardSequence(null);
			var serial = new WizardPage("Serial Verification");
			var license = new WizardPage("License Agreement");
			var summary = new WizardPage("Summary");
			sequence.Pages.Add(serial);
			sequence.Pages.Add(license);
			sequence.Pages.Add(summary);
			sequence.CurrentPage = serial;

			Assert.False(sequence.GoToPreviousPage());
			Assert.Same(serial, sequence.CurrentPage);

			Assert.True(sequence.GoToNextPage());
			Assert.True(sequence.GoToNextPage());
			// On the last page a forward move returns false and the current page stays.
			Assert.False(sequence.GoToNextPage());
			Assert.Same(summary, sequence.CurrentPage);
			Assert.True(serial.IsComplete && license.IsComplete);
			Assert.True(summary.IsCurrent && !summary.IsComplete);

			Assert.True(sequence.GoToPreviousPage());
			// Moving back makes the earlier page current again and clears its complete flag, along
			// with both flags of the page left.
			Assert.True(license.IsCurrent && !license.IsComplete);
			Assert.False(summary.IsCurrent || summary.IsComplete || serial.IsCurrent);
			Assert.True(serial.IsComplete);
		}
	}
}
