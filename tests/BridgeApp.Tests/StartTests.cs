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

		[Fact]
		public void J1_WithBluetoothOffTheDashboardAsksToSwitchItOn()
		{
			var screen = App.Home();
			var adapter = Android.Bluetooth.BluetoothAdapter.DefaultAdapter;
			typeof(Android.Bluetooth.BluetoothAdapter).GetProperty("IsEnabled").SetValue(adapter, false);
			// the dashboard asks at most once in ten seconds
			typeof(BridgeApp.View.Pages.DashboardPage).GetField("STARTTIME", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(screen.Page, 0L);
			screen.Tap(BridgeApp.Resources.Values.Strings.DashboardPanelProjectRed.ToUpper());
			screen.Back();
			Assert.NotNull(screen.Find(BridgeApp.Resources.Values.Strings.BluetoothDialog));
			screen.Tap(BridgeApp.Resources.Values.Strings.OK);
			Assert.True(adapter.IsEnabled);
		}
	}
}
