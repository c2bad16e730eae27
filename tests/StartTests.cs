/*
 * Checks the shared app at start: its main window is shown and titled TorreNex with the unlock
 * item available, and Find duplicates on a reset library reports none.
 */
using System.IO;
using Xunit;

namespace TorreNex.Tests
{
	[Collection("App")]
	public class StartTests
	{
		[Fact]
		public void MainWindowOpensPastTheTrialNoticeWithEnglishTexts()
		{
			App app = App.Get();
			Assert.True(app.Ui(() => app.Form.Visible));
			Assert.StartsWith("TorreNex", app.Ui(() => app.Form.Text));
			Assert.True(app.Ui(() => app.Form.unlockMenuItem.Available));
		}

		[Fact]
		public void FindDuplicatesSaysNoneInAnEmptyLibrary()
		{
			App app = App.Get();
			app.Reset();
			app.Click("menuItemFindDuplicates_Click", false);
			Assert.True(app.WaitFor(() => app.LastMessage == Resource.NoDuplicates, 10));
		}
	}
}
