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
			Assert.Equal("TorreNex", app.Ui(() => app.Form.Text));
			Assert.True(app.Ui(() => app.Form.unlockMenuItem.Available));
		}
	}
}
