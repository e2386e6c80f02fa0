using Xunit;

namespace BridgeApp.Tests
{
	public class StartTests
	{
		[Fact]
		public void J1_StartShowsTheDashboardWithItsCardsAndTheBridgeItem()
		{
			var screen = App.Home();
			var text = screen.Text();
			Assert.Contains(BridgeApp.Resources.Values.Strings.DashboardPanelProjectRed.ToUpper(), text);
			Assert.Contains(BridgeApp.Resources.Values.Strings.DashboardPanelProductRed.ToUpper(), text);
			Assert.Contains(BridgeApp.BLE.BLEManager.GetInstance().bridge?.name ?? BridgeApp.Resources.Values.Strings.NoConnection, text);
		}
	}
}
