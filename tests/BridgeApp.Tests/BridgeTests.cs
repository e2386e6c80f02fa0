using System;
using System.Linq;
using BridgeApp.BLE;
using nexus.protocols.ble;
using Phone;
using Xunit;
using Strings = BridgeApp.Resources.Values.Strings;

namespace BridgeApp.Tests
{
	public class BridgeTests
	{
		private static SimulatedBridge Bridge => (SimulatedBridge)BluetoothLowEnergyAdapter.Adapter.InRange[0];

		/// <summary>Connects the bridge through the pages unless it is connected; ends on the dashboard.</summary>
		private static Screen Connected(Screen screen)
		{
			if (BLEManager.GetInstance().bridge != null)
				return screen;
			screen.Tap(Strings.NoConnection);
			Assert.IsType<BridgeApp.View.Pages.BridgeListPage>(screen.Page);
			screen.WaitFor(Bridge.DeviceName, 20000);
			screen.Tap(Bridge.DeviceName);
			App.WaitForBridge(screen);
			return RefuseUpdate(screen);
		}

		/// <summary>On connect the app offers newer firmware; refused here.</summary>
		private static Screen RefuseUpdate(Screen screen)
		{
			screen.Settle();
			if (screen.Find(Strings.UPDATE_REFUSE) != null)
				screen.Tap(Strings.UPDATE_REFUSE);
			return screen;
		}

		/// <summary>Waits until an item shows exactly that text.</summary>
		private static void Shows(Screen screen, string text)
		{
			for (var i = 0; i < 50 && !screen.Render().Any(item => item.Text == text); i++)
				screen.Settle(100);
			Assert.Contains(text, screen.Render().Select(item => item.Text));
		}

		/// <summary>From the dashboard with the bridge connected: the bridge item opens its preferences.</summary>
		private static Screen Preferences()
		{
			var screen = Connected(App.Home());
			screen.Tap(Bridge.DeviceName);
			Assert.IsType<BridgeApp.View.Pages.BridgePreferencePage>(screen.Page);
			return screen;
		}

		[Fact]
		public void J28_FindAndConnectShowsTheBridgeAndSendsTheDate()
		{
			var screen = App.Home();
			if (BLEManager.GetInstance().bridge != null)
			{
				screen.Tap(Bridge.DeviceName);
				screen.Tap(screen.Render().First(i => i.Kind == "switch").Number);
				screen = App.Home();
			}
			var before = DateTime.Now.AddSeconds(-1);
			Connected(screen);
			Assert.IsType<BridgeApp.View.Pages.DashboardPage>(screen.Page);
			Shows(screen, Bridge.DeviceName);
			Assert.InRange(Bridge.ClockSetAt.Value, before, DateTime.Now);
		}

		[Fact]
		public void J29_PreferencesShowBatterySetIrPowerAndSwitchTheConnection()
		{
			var screen = Preferences();
			Shows(screen, Bridge.Battery + " %");
			var power = Bridge.IrPower == 75 ? 80 : 75;
			screen.Tap(Bridge.IrPower + " %");
			Assert.IsType<BridgeApp.View.DialogPages.ChangeValueDialog>(screen.Page);
			screen.Type(screen.Render().First(i => i.Kind == "slider").Number, power.ToString());
			screen.Tap(Strings.OK);
			Shows(screen, power + " %");
			Assert.Equal(power, Bridge.IrPower);

			var toggle = screen.Render().First(i => i.Kind == "switch").Number;
			screen.TakeLines();
			screen.Tap(toggle);
			Shows(screen, Strings.Connect);
			Assert.False(Bridge.IsConnected);
			Assert.Null(BLEManager.GetInstance().bridge);
			Assert.Equal(new[] { "toast: " + Strings.BluetoothDisconnected }, screen.TakeLines());
			screen.Tap(toggle);
			RefuseUpdate(screen);
			Assert.True(Bridge.IsConnected);
			Assert.Equal(Bridge.DeviceName, BLEManager.GetInstance().bridge?.name);
			Shows(screen, Strings.Disconnect);
		}

		[Fact]
		public void J30_SettingsSetDateTimeAndKeypadBrightnessAndShowLightAndVersions()
		{
			var screen = Preferences();
			screen.Tap("ic_bridge_prefs_active.svg");
			Assert.IsType<BridgeApp.View.Pages.BridgeConfigPage>(screen.Page);
			Shows(screen, "322 " + Strings.Lux);
			Shows(screen, Bridge.FirmwareVersion);
			Shows(screen, Bridge.SoftwareVersion);
			Shows(screen, Bridge.HardwareVersion);

			screen.Type(screen.Render().First(i => i.Kind == "date").Number, "2031-05-06");
			screen.Type(screen.Render().First(i => i.Kind == "time").Number, "10:20:30");
			Assert.Equal(new DateTime(2031, 5, 6, 10, 20, 30), Bridge.ClockSetAt);
			var brightness = Bridge.KeypadBrightness == 25 ? 100 : 25;
			screen.Type(screen.Render().First(i => i.Kind == "slider").Number, brightness.ToString());
			Shows(screen, brightness + "%");
			Assert.Equal(brightness, Bridge.KeypadBrightness);
		}

		[Fact]
		public void J31_FirmwareUpdateDownloadsAndFlashesTheNewVersion()
		{
			var screen = Preferences();
			screen.Tap("ic_bridge_prefs_active.svg");
			screen.WaitFor("ic_download_firm_red.svg");
			screen.Tap("ic_download_firm_red.svg");
			Assert.IsType<BridgeApp.View.DialogPages.FirmwareUpdateAlert>(screen.Page);
			Assert.NotNull(screen.Find("1.0.0"));
			Assert.NotNull(screen.Find("1.1.0"));
			screen.Tap(Strings.UPDATE_ACCEPT);
			screen.WaitFor("15%", 20000);
			for (var i = 0; i < 300 && screen.Dialog?.Title != Strings.FLASHING_FINISHED; i++)
				screen.Settle(100);
			Assert.Equal(Strings.FLASHING_FINISHED, screen.Dialog?.Title);
			screen.Tap(Strings.OK);
			Assert.Equal("1.1.0", Bridge.FirmwareVersion);

			screen = Preferences();
			screen.Tap("ic_bridge_prefs_active.svg");
			Shows(screen, "1.1.0");
			Assert.Null(screen.Find("ic_download_firm_red.svg"));
		}
	}
}
