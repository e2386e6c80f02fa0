using System;
using System.Collections.Generic;
using System.Linq;
using BridgeApp.BLE;
using BridgeApp.BLE.IR;
using BridgeApp.BLE.IR.ControlElements;
using BridgeApp.Database;
using BridgeApp.Model;
using BridgeApp.Model.RelationModel;
using BridgeApp.Utils;
using BridgeApp.Resources.Values.Locations;
using BridgeApp.Resources.Values.Remotes;
using BridgeApp.View.Pages;
using Phone;
using Xunit;
using static BridgeApp.Tests.App;
using Strings = BridgeApp.Resources.Values.Strings;

namespace BridgeApp.Tests
{
	/// <summary>The remote-control jobs (J22-J27): a placement's parameters page, its dialogs, what is
	/// stored for the placement and the IR frames the simulated bridge receives.</summary>
	public class RemoteTests
	{
		private const string Dali = "2000000000015", Tw = "2000000000022", Pdi = "2000000000039", Unlisted = "2000000000053";

		private static readonly Dictionary<string, string> Titles = new Dictionary<string, string>
		{
			{ Dali, "Presence detector DALI, 4 light channels" }, { Tw, "Light controller DALI, 16 groups" },
			{ Pdi, "Presence detector, 2 light channels" }, { Unlisted, "Motion detector, wall mounted" }
		};

		/// <summary>Dashboard bridge item → BridgeListPage → the simulated bridge (a firmware offer refused).</summary>
		private static void Connect(Screen screen)
		{
			if (BLEManager.GetInstance().bridge != null)
				return;
			screen.Tap(Strings.NoConnection);
			screen.WaitFor("Bridge-4A21", 20000);
			screen.Tap("Bridge-4A21");
			WaitForBridge(screen);
			screen.Settle();
			if (screen.Find(Strings.UPDATE_REFUSE) != null)
				screen.Tap(Strings.UPDATE_REFUSE);
			Assert.NotNull(BLEManager.GetInstance().bridge);
			App.Home();
		}

		/// <summary>The product in the catalogue (Products → + → Scan code), back on the dashboard.</summary>
		private static void Product(Screen screen, string gtin)
		{
			var title = Titles[gtin];
			var known = DBConnector<Device>.GetInstance().Connection.Table<Device>().Where(d => d.name == title).CountAsync().Result;
			if (known > 0)
				return;
			screen.Tap(Strings.DashboardPanelProductRed.ToUpper());
			screen.Tap(Strings.AddProduct);
			screen.Tap(Strings.ScanQR);
			screen.Scan(gtin);
			screen.WaitFor(Titles[gtin]);
			App.Home();
		}

		/// <summary>A new placement of the product (project, floor, room, device) opened on its
		/// DeviceDetailPage; returns its RoomDeviceRelation id.</summary>
		private static long Place(Screen screen, string gtin)
		{
			Product(screen, gtin);
			var name = "D" + Guid.NewGuid().ToString("N").Substring(0, 6);
			screen.Tap(Strings.DashboardPanelProjectRed);
			screen.Tap(Strings.ADD_PROJECT);
			WaitForPage<ProjectDetailPage>(screen);
			for (var picker = 0; picker < 2; picker++)
			{
				screen.Tap(Nth(screen, "picker", picker).Number + 1);
				screen.Type(Nth(screen, "entry").Number, name + picker);
				screen.Tap(Strings.OK);
			}
			screen.Tap(Nth(screen, "picker", 2).Number + 1);
			screen.Tap(Strings.NEW_DEVICE);
			screen.Type(Nth(screen, "entry").Number, name);
			screen.Tap(Nth(screen, "image").Number);
			screen.Tap(Titles[gtin]);
			screen.Tap(Strings.OK);
			screen.Tap(Nth(screen, "picker", 2).Number + 3);
			WaitForPage<DeviceDetailPage>(screen);
			return DBConnector<RoomDeviceRelation>.GetInstance().Connection.Table<RoomDeviceRelation>().Where(r => r.definition == name).FirstAsync().Result.id;
		}

		/// <summary>DeviceDetailPage → options → Parameters, waiting for the page (its remote is found
		/// after a database read), the not-connected alert closed.</summary>
		private static void Parameters(Screen screen)
		{
			screen.Tap("ic_arrow_right_white.svg");
			screen.Tap(Strings.Parameters);
			WaitForPage<DeviceConfigPage>(screen);
			if (screen.Dialog?.Title == Strings.NotConnectedAlertTitle)
				screen.Tap(Strings.OK);
		}

		private static void Ready()
		{
			for (var i = 0; i < 300 && !CommandManager.Instance.IsReady; i++)
				System.Threading.Thread.Sleep(100);
			Assert.True(CommandManager.Instance.IsReady);
		}

		/// <summary>Connects the bridge, places the product and opens its parameters page.</summary>
		private static long Open(Screen screen, string gtin)
		{
			Connect(screen);
			var placement = Place(screen, gtin);
			Parameters(screen);
			return placement;
		}

		/// <summary>Taps the row of the control (in the Advanced list when advanced), with a bridge once the device is ready.</summary>
		private static void Row(Screen screen, string key, bool advanced = false)
		{
			if (advanced)
				screen.Tap(Strings.Advanced.ToUpper());
			if (BLEManager.GetInstance().bridge != null)
				Ready();
			screen.Tap(RemoteStrings.ResourceManager.GetString(key));
		}

		/// <summary>An IR frame as the bridge shows it: protocol, words, code (id, argument), value, CRC.</summary>
		private static string F(byte protocol, CommandIdentifier id, int argument = 0, int? value = null) =>
			value == null ? string.Format("ir: {0:X2} 01 {1:X2} {2:X2} 00", protocol, (byte)id, argument)
				: string.Format("ir: {0:X2} 02 {1:X2} {2:X2} {3:X2} {4:X2} 00", protocol, (byte)id, argument, value >> 8, value & 0xFF);

		/// <summary>Acts and returns the IR frames the bridge receives up to the lock.</summary>
		private static List<string> Frames(Screen screen, byte protocol, Action act)
		{
			var mark = screen.Lines.Count;
			act();
			var clock = System.Diagnostics.Stopwatch.StartNew();
			List<string> frames;
			while ((frames = screen.Lines.Skip(mark).Where(l => l.StartsWith("ir: ")).ToList()).LastOrDefault() != F(protocol, CommandIdentifier.PROGRAMMER_OFF)
				&& clock.ElapsedMilliseconds < 40000)
				System.Threading.Thread.Sleep(100);
			return frames;
		}

		/// <summary>unlock, the frames, lock</summary>
		private static string[] Locked(byte protocol, params string[] frames) =>
			new[] { F(protocol, CommandIdentifier.PROGRAMMER_ON) }.Concat(frames).Concat(new[] { F(protocol, CommandIdentifier.PROGRAMMER_OFF) }).ToArray();

		/// <summary>The setting stored for the placement under the command name.</summary>
		private static T Stored<T>(long placement, string command) where T : IInputType
		{
			for (var i = 0; i < 50; i++)
			{
				var found = DBConnectorNullable<DeviceInputRelation>.GetInstance().Connection.Table<DeviceInputRelation>().Where(r => r.deviceId == placement)
					.ToListAsync().Result.Select(r => r.controlElement).FirstOrDefault(c => c.commandName == command);
				if (found != null)
					return (T)found;
				System.Threading.Thread.Sleep(100);
			}
			throw new Xunit.Sdk.XunitException("Nothing stored for " + command);
		}

		private const byte DaliIr = BLEConstants.SOLDALIO_PROTOCOL_IDENTIFIER, PdiIr = BLEConstants.TALMETO_PROTOCOL_IDENTIFIER, TwIr = BLEConstants.SLI_PROTOCOL_IDENTIFIER;

		private static string Channel(int n) => SelectorStrings.CHANNEL + " " + n;

		[Fact]
		public void J22_ParametersFindTheRemoteFromTheProductNumberOrLetTheUserPickIt()
		{
			var screen = App.Home();
			Place(screen, Dali);
			Parameters(screen);
			Assert.NotNull(screen.Find(RemoteStrings.SCENE_EDITOR));
			Assert.Null(screen.Find(RemoteStrings.CHANNEL_AUTOMATION_MODE));
			screen.Tap(Strings.Advanced.ToUpper());
			Assert.NotNull(screen.Find(RemoteStrings.CHANNEL_AUTOMATION_MODE));
			Assert.Null(screen.Find(RemoteStrings.SCENE_EDITOR));

			App.Home();
			Place(screen, Unlisted);
			screen.Tap("ic_arrow_right_white.svg");
			screen.Tap(Strings.Parameters);
			Assert.NotNull(screen.Find(Strings.ChooseRemote));
			screen.Tap(nameof(PDiPlus));
			if (screen.Dialog?.Title == Strings.NotConnectedAlertTitle)
				screen.Tap(Strings.OK);
			WaitForPage<DeviceConfigPage>(screen);
			Assert.NotNull(screen.Find(RemoteStrings.LIGHT_TARGET_VALUE));
		}

		[Fact]
		public void J23_WithoutABridgeTheParametersPageSaysNotConnectedAndASettingIsOnlyStored()
		{
			var screen = App.Home();
			if (BLEManager.GetInstance().bridge != null)
			{
				screen.Tap("Bridge-4A21");
				WaitForPage<BridgePreferencePage>(screen);
				screen.Tap(Nth(screen, "switch").Number);
				App.Home();
			}
			Assert.Null(BLEManager.GetInstance().bridge);
			try
			{
				var placement = Place(screen, Pdi);
				screen.Tap("ic_arrow_right_white.svg");
				Assert.Null(screen.Find(Strings.Sync));
				screen.Tap(Strings.Parameters);
				WaitForPage<DeviceConfigPage>(screen);
				Assert.Equal(Strings.NotConnectedAlertTitle, screen.Dialog?.Title);
				Assert.Equal(Strings.NotConnectedAlertContent, screen.Dialog.Message);
				screen.Tap(Strings.OK);
				var mark = screen.Lines.Count;
				Row(screen, "MOVEMENT_DETECTION", true);
				screen.Tap(Nth(screen, "switch").Number);
				screen.Tap(Strings.OK);
				Assert.Equal(1, Stored<ValueToggleInput>(placement, "MOVEMENT_DETECTION").ActiveValue);
				System.Threading.Thread.Sleep(1500);
				Assert.DoesNotContain(screen.Lines.Skip(mark), l => l.StartsWith("ir: "));
				screen.Back();
				Parameters(screen);
				Row(screen, "MOVEMENT_DETECTION", true);
				Assert.Equal("on", Nth(screen, "switch").Text);
			}
			finally
			{
				Connect(App.Home());
			}
		}

		[Fact]
		public void J23a_ToggleSendsChannelAndCommandThenTheDeviceCountsDown()
		{
			var screen = App.Home();
			var placement = Open(screen, Dali);
			Row(screen, "LIGHT_ON_OFF");
			screen.Type(Nth(screen, "picker").Number, Channel(2));
			screen.Tap(Nth(screen, "switch").Number);
			Assert.Equal(Locked(DaliIr, F(DaliIr, CommandIdentifier.CHANNEL_1, 2), F(DaliIr, CommandIdentifier.CH2_ON)), Frames(screen, DaliIr, () => screen.Tap(Strings.OK)));
			var stored = Stored<ToggleInput>(placement, "LIGHT_ON_OFF").GetSelected().Single();
			Assert.Equal(Channel(2) + "COMMAND_ON", stored.Item1.description + stored.Item2.description);

			screen.Tap(RemoteStrings.LIGHT_POWER);
			Assert.Equal(Strings.DelayTitle, screen.Dialog?.Title);
			Assert.Contains(Strings.Seconds, screen.Dialog.Message);
			screen.Tap(Strings.OK);

			// opened again, the dialog keeps the channel chosen before
			Row(screen, "LIGHT_ON_OFF");
			Assert.Equal(Channel(2), Nth(screen, "picker").Text);
			screen.Tap(Strings.Cancel);
		}

		[Fact]
		public void J23b_TriggerShowsItsInfoTextAndSendsItsCommand()
		{
			var screen = App.Home();
			var placement = Open(screen, Dali);
			Row(screen, "RESET_PARAMS", true);
			Assert.NotNull(screen.Find(RemoteStrings.RESET_PARAMS_INFO));
			Assert.Equal(Locked(DaliIr, F(DaliIr, CommandIdentifier.RESET)), Frames(screen, DaliIr, () => screen.Tap(Strings.OK)));
			Assert.Single(Stored<TriggerInput>(placement, "RESET_PARAMS").GetSelected());
		}

		[Fact]
		public void J23c_CommandSliderSendsTheCommandOfItsStep()
		{
			var screen = App.Home();
			var placement = Open(screen, Pdi);
			Row(screen, "LIGHT_TARGET_VALUE");
			screen.Type(Nth(screen, "picker").Number, Channel(2));
			screen.Type(Nth(screen, "slider").Number, "30");
			Assert.NotNull(screen.Find(RemoteStrings.COMMAND_250_LUX));
			Assert.Equal(Locked(PdiIr, F(PdiIr, CommandIdentifier.CHANNEL_1, 2), F(PdiIr, CommandIdentifier.LUX_250)), Frames(screen, PdiIr, () => screen.Tap(Strings.OK)));
			Assert.Equal("COMMAND_250_LUX", Stored<CommandSliderInput>(placement, "LIGHT_TARGET_VALUE").GetSelected().Single().Item2.description);
		}

		[Fact]
		public void J23d_ValueSliderShowsUnitsAndSendsItsValue()
		{
			var screen = App.Home();
			var placement = Open(screen, Tw);
			Row(screen, "ALLGROUPS_CCT_VALUE");
			screen.Type(Nth(screen, "slider").Number, "30");
			Assert.NotNull(screen.Find("3000 K"));
			Assert.Equal(Locked(TwIr, F(TwIr, CommandIdentifier.TUNABLE_WHITE_PANEL, 0, 30)), Frames(screen, TwIr, () => screen.Tap(Strings.OK)));
			Assert.Equal(30, Stored<IntValueSliderInput>(placement, "ALLGROUPS_CCT_VALUE").CommandDescriptor().range.def);
		}

		[Fact]
		public void J23e_ValueToggleSendsItsMaximumWhenOn()
		{
			var screen = App.Home();
			var placement = Open(screen, Pdi);
			Row(screen, "MOVEMENT_DETECTION", true);
			screen.Tap(Nth(screen, "switch").Number);
			Assert.Equal(Locked(PdiIr, F(PdiIr, CommandIdentifier.MOTION_SENSOR, 0, 1)), Frames(screen, PdiIr, () => screen.Tap(Strings.OK)));
			Assert.Equal(1, Stored<ValueToggleInput>(placement, "MOVEMENT_DETECTION").ActiveValue);
		}

		[Fact]
		public void J23f_ValueDropdownSendsTheChosenValue()
		{
			var screen = App.Home();
			var placement = Open(screen, Pdi);
			Row(screen, "PIR_SENSITIVITY", true);
			screen.Type(Nth(screen, "picker").Number, RemoteStrings.PIR_75);
			Assert.Equal(Locked(PdiIr, F(PdiIr, CommandIdentifier.SENSIBILITY, 0, 2)), Frames(screen, PdiIr, () => screen.Tap(Strings.OK)));
			Assert.Equal(2, Stored<ValueDropdownInput>(placement, "PIR_SENSITIVITY").ActiveValue);
		}

		[Fact]
		public void J23g_PerChannelToggleSendsTheSwitchChannelAndItsState()
		{
			var screen = App.Home();
			var placement = Open(screen, Dali);
			Row(screen, "DALI_SWITCH_CONNECTED", true);
			screen.Type(Nth(screen, "picker").Number, SelectorStrings.SWITCH_CHANNEL + " 2");
			screen.Tap(Nth(screen, "switch").Number);
			Assert.Equal(Locked(DaliIr, F(DaliIr, CommandIdentifier.CHANNEL_1, 6), F(DaliIr, CommandIdentifier.SWITCH_ENABLE)), Frames(screen, DaliIr, () => screen.Tap(Strings.OK)));
			Assert.True(Stored<SelectorValueToggleInput>(placement, "DALI_SWITCH_CONNECTED").IsActive);
		}

		[Fact]
		public void J23h_BitFlagsSendTheSumOfTheChosenBits()
		{
			var screen = App.Home();
			var placement = Open(screen, Dali);
			Row(screen, "CHANNEL_AUTOMATION_MODE", true);
			screen.Tap(Channel(2));
			screen.Tap(Channel(4));
			Assert.Equal(Locked(DaliIr, F(DaliIr, CommandIdentifier.FOLLOWUP_CH1_TO_CH4, 0, 10)), Frames(screen, DaliIr, () => screen.Tap(Strings.OK)));
			Assert.Equal(10, Stored<BitToggleInput>(placement, "CHANNEL_AUTOMATION_MODE").commandValue);
		}

		[Fact]
		public void J23i_MappingSendsTheFieldsPackedIntoOneValue()
		{
			var screen = App.Home();
			var placement = Open(screen, Dali);
			Row(screen, "SET_ORIENT_LIGHT_MODE", true);
			screen.Type(Nth(screen, "picker", 2).Number, RemoteStrings.OL_MODE_2);
			screen.Type(Nth(screen, "slider").Number, "55");
			var value = 2 << 4 | 55 << 8;
			Assert.Equal(Locked(DaliIr, F(DaliIr, CommandIdentifier.MODE_AFTERGLOW1_TO_AFTERGLOW4, 0, value)), Frames(screen, DaliIr, () => screen.Tap(Strings.OK)));
			Assert.Equal(value, Stored<MappingInput>(placement, "SET_ORIENT_LIGHT_MODE").commandValue);
		}

		[Fact]
		public void J23j_CalendarSendsTheDateAndTimeInSixParts()
		{
			var screen = App.Home();
			var placement = Open(screen, Tw);
			Row(screen, "CALENDAR", true);
			screen.Type(Nth(screen, "date").Number, "2031-05-17");
			screen.Type(Nth(screen, "time").Number, "08:09");
			Assert.Equal(Locked(TwIr, F(TwIr, CommandIdentifier.YEAR_BYTE, 0, 31), F(TwIr, CommandIdentifier.MONTH_BYTE, 0, 5), F(TwIr, CommandIdentifier.DAY_BYTE, 0, 17),
				F(TwIr, CommandIdentifier.HOUR_BYTE, 0, 8), F(TwIr, CommandIdentifier.MINUTE_BYTE, 0, 9), F(TwIr, CommandIdentifier.SECOND_BYTE, 0, 0)),
				Frames(screen, TwIr, () => screen.Tap(Strings.OK)));
			Assert.Equal(new DateTime(2031, 5, 17, 8, 9, 0), Stored<CalendarInput>(placement, "CALENDAR").DateTime);
		}

		[Fact]
		public void J24_DaylightCurveSendsTheCityCurveWithTheOffBits()
		{
			var screen = App.Home();
			var placement = Open(screen, Tw);
			Row(screen, "SET_BELRIREL_MODE");
			screen.Type(Nth(screen, "picker", 0).Number, Locations.CONTINENT_EUROPE);
			screen.Type(Nth(screen, "picker", 1).Number, Locations.STATE_GERMANY);
			screen.Type(Nth(screen, "picker", 2).Number, Locations.CITY_BERLIN);
			screen.Type(Nth(screen, "picker", 3).Number, Strings.ResourceManager.GetString("VALUE_CIRCADIAN"));
			screen.Tap(Nth(screen, "switch", 0).Number);
			screen.Tap(Nth(screen, "switch", 1).Number);
			Assert.Equal(Locked(TwIr, F(TwIr, CommandIdentifier.BIOLOGICAL_LIGHT, 0, 28 | 64 | 128)), Frames(screen, TwIr, () => screen.Tap(Strings.OK)));
			var stored = Stored<BelriRelCurveSelection>(placement, "SET_BELRIREL_MODE");
			Assert.Equal("CITY_BERLIN" + (28 | 64 | 128), stored._city + stored.commandValue);
		}

		[Fact]
		public void J25_SceneEditorSavesTheChosenSceneAndLocks()
		{
			var screen = App.Home();
			var placement = Open(screen, Dali);
			Row(screen, "SCENE_EDITOR");
			var frames = Frames(screen, DaliIr, () =>
			{
				screen.Type(Nth(screen, "picker", 1).Number, SelectorStrings.SCENE + " 3");
				screen.Tap(Strings.NEXT);
				screen.Type(Nth(screen, "picker", 1).Number, RemoteStrings.MAPPING_OVERRIDE);
				screen.Type(Nth(screen, "slider").Number, "40");
				// channel 2 set too, channel 3 (another mode) shown, then channel 1 again: each keeps its power
				screen.Type(Nth(screen, "picker", 0).Number, Channel(2));
				screen.Type(Nth(screen, "picker", 1).Number, RemoteStrings.MAPPING_OVERRIDE);
				screen.Type(Nth(screen, "slider").Number, "70");
				screen.Type(Nth(screen, "picker", 0).Number, Channel(3));
				screen.Type(Nth(screen, "picker", 0).Number, Channel(1));
				screen.Tap(Strings.NEXT);
				screen.Type(Nth(screen, "picker", 1).Number, RemoteStrings.MAPPING_OVERRIDE);
				screen.Type(Nth(screen, "slider").Number, "60");
				screen.Tap(Strings.NEXT);
				screen.Type(Nth(screen, "picker", 1).Number, RemoteStrings.MAPPING_OVERRIDE);
				screen.Tap(Nth(screen, "switch").Number);
				screen.Tap(Strings.NEXT);
				Assert.NotNull(screen.Find(SelectorStrings.CHANNEL + " 1: 40%"));
				Assert.NotNull(screen.Find(SelectorStrings.CHANNEL + " 2: 70%"));
				Assert.NotNull(screen.Find(SelectorStrings.DALI_CHANNEL + " 1: 60%, " + RemoteStrings.MAPPING_OVERRIDE));
				Assert.NotNull(screen.Find(SelectorStrings.SWITCH_CHANNEL + " 1: " + RemoteStrings.COMMAND_ON + ", " + RemoteStrings.MAPPING_OVERRIDE));
				screen.Tap(Strings.Save);
			});
			var expected = Locked(DaliIr, F(DaliIr, CommandIdentifier.SCENE_CALL, 0, 3), F(DaliIr, CommandIdentifier.CH1_LIGHT_INTENSITY, 0, 40),
				F(DaliIr, CommandIdentifier.DALI_CH1_MAP, 0, 1 | 1 << 2), F(DaliIr, CommandIdentifier.LIGHT_VALUE, 1, 60), F(DaliIr, CommandIdentifier.DALI_CH2_MAP, 0, 1),
				F(DaliIr, CommandIdentifier.SWITCH_OFF, 0, 0), F(DaliIr, CommandIdentifier.SWITCH_ON, 0, 0), F(DaliIr, CommandIdentifier.MODE_SWITCH_CH1, 0, 1), F(DaliIr, CommandIdentifier.SCENE_SAVE, 0, 3));
			Assert.Equal(expected, frames.Where(expected.Contains).Distinct());
			Assert.Equal(expected.Last(), frames.Last());
			var stored = Stored<SceneEditorInput>(placement, "SCENE_EDITOR");
			stored.step2.LoadScene(3);
			Assert.Equal(40, ((BridgeApp.BLE.IR.ControlElements.SceneEditor.SceneStepLightingInput)stored.step2).getLightPowerValue(0));
		}

		[Fact]
		public void J26_SyncSendsEveryStoredSettingOfThePlacement()
		{
			var screen = App.Home();
			Connect(screen);
			var placement = Place(screen, Dali);
			var remote = new DaliPlus();
			var toggle = (ToggleInput)remote.GetControlElements()["LIGHT_ON_OFF"];
			toggle.Selector().SetActiveCommandDescriptor(1);
			toggle.IsActive = true;
			var slider = (IntValueSliderInput)remote.GetControlElements()["LIGHT_POWER"];
			slider.CommandDescriptor().range.def = 30;
			slider.SetActive(0);
			var device = new Device { deviceRelationID = placement };
			ProjectParameterManager.Instance.handleCommand(device, toggle);
			Stored<ToggleInput>(placement, "LIGHT_ON_OFF");
			ProjectParameterManager.Instance.handleCommand(device, slider);
			Stored<IntValueSliderInput>(placement, "LIGHT_POWER");
			var connected = (SelectorValueToggleInput)remote.GetControlElements()["DALI_SWITCH_CONNECTED"];
			connected.Selector().SetActiveCommandDescriptor(1);
			connected.IsActive = true;
			ProjectParameterManager.Instance.handleCommand(device, connected);
			Stored<SelectorValueToggleInput>(placement, "DALI_SWITCH_CONNECTED");
			Ready();
			screen.Tap("ic_arrow_right_white.svg");
			Assert.Equal(Locked(DaliIr, F(DaliIr, CommandIdentifier.CHANNEL_1, 2), F(DaliIr, CommandIdentifier.CH2_ON), F(DaliIr, CommandIdentifier.CHANNEL_1, 1), F(DaliIr, CommandIdentifier.CH1_LIGHT_INTENSITY, 0, 30),
				F(DaliIr, CommandIdentifier.CHANNEL_1, 6), F(DaliIr, CommandIdentifier.SWITCH_ENABLE)),
				Frames(screen, DaliIr, () => screen.Tap(Strings.Sync)));

			// a product no remote supports has nothing to sync before its remote is picked
			App.Home();
			Place(screen, Unlisted);
			Ready();
			var mark = screen.Lines.Count;
			screen.Tap("ic_arrow_right_white.svg");
			screen.Tap(Strings.Sync);
			System.Threading.Thread.Sleep(1500);
			screen.Settle();
			Assert.IsType<DeviceDetailPage>(screen.Page);
			Assert.DoesNotContain(screen.Lines.Skip(mark), l => l.StartsWith("ir: "));
		}

		[Fact]
		public void J27_ParametersPageReadsTheBridgeBatteryWhileShown()
		{
			var screen = App.Home();
			Connect(screen);
			Place(screen, Pdi);
			var ble = BLEManager.GetInstance();
			string service = BLEConstants.GetCustomUUID(BLEConstants.SERVICE_SELDEREN_COM), output = BLEConstants.GetCustomUUID(BLEConstants.CHARACTERISTICS_SELDEREN_OUTPUT);
			ble.SendReadCommand(service, BLEConstants.GetCustomUUID(BLEConstants.CHARACTERISTICS_SELDEREN_INPUT), 0x41).Wait();
			Assert.Equal(0x41, ble.ReadValues(service, output).Result[0]);
			Parameters(screen);
			var answer = ble.ReadValues(service, output).Result;
			Assert.Equal(new byte[] { 0x30, 1 }, answer.Take(2));
			Assert.True(answer[2] > 0);
			var page = screen.Page;
			var loop = typeof(DeviceConfigPage).GetField("_updateLoopActive", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
			Assert.Equal(60000, typeof(DeviceConfigPage).GetField("UPDATE_CYCLE", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetRawConstantValue());
			Assert.True((bool)loop.GetValue(page));
			screen.Back();
			Assert.False((bool)loop.GetValue(page));
		}
	}
}
