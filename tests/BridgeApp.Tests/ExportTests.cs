using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using BridgeApp.BLE.IR;
using BridgeApp.BLE.IR.ControlElements;
using BridgeApp.BLE.IR.ControlElements.SceneEditor;
using BridgeApp.Database;
using BridgeApp.Model;
using BridgeApp.Model.RelationModel;
using BridgeApp.Utils;
using Newtonsoft.Json.Linq;
using Phone;
using Xunit;

namespace BridgeApp.Tests
{
	public class ExportTests
	{
		/// <summary>Dashboard → Projects → add project → floor → room → one placement per product title;
		/// returns the placements (deviceRelationID = their RoomDeviceRelation id), left on ProjectDetailPage.</summary>
		private static Device[] CreateProject(Screen screen, string project, params string[] productTitles)
		{
			screen.Tap("PROJECTS");
			screen.Tap("Add project");
			screen.Type(3, project);
			screen.Tap(7);
			screen.Type(2, "Ground");
			screen.Tap("OK");
			screen.Tap(10);
			screen.Type(2, "Kitchen");
			screen.Tap("OK");
			return productTitles.Select((title, i) =>
			{
				var name = project + " lamp " + i;
				screen.Tap(13);
				screen.Tap("New device");
				screen.Type(2, name);
				screen.Tap(4);
				screen.Tap(title);
				screen.Tap("OK");
				var rdr = DBConnector<RoomDeviceRelation>.GetInstance().Connection.Table<RoomDeviceRelation>().Where(r => r.definition == name).FirstAsync().Result;
				return new Device { name = name, deviceRelationID = rdr.id };
			}).ToArray();
		}

		/// <summary>Stores the inputs as the device config page does, and waits for the rows.</summary>
		private static void Store(Screen screen, Device placement, params IInputType[] inputs)
		{
			foreach (var input in inputs)
				ProjectParameterManager.Instance.handleCommand(placement, input);
			var id = placement.deviceRelationID.Value;
			for (var i = 0; i < 50 && DBConnectorNullable<DeviceInputRelation>.GetInstance().Connection.Table<DeviceInputRelation>().Where(d => d.deviceId == id).CountAsync().Result < inputs.Length; i++)
				screen.Settle();
		}

		/// <summary>The options of the project header (its arrow), then one of them.</summary>
		private static string Export(Screen screen, string option, string prefix)
		{
			screen.Tap("ic_arrow_right_white.svg");
			screen.Tap(option);
			screen.WaitFor(prefix, 20000);
			return screen.TakeLines().Single(l => l.StartsWith(prefix));
		}

		[Fact]
		public void J32_ShareWritesTheProjectAsJsonAndHandsItToTheShareSheet()
		{
			var screen = App.Home();
			var project = "Share " + Guid.NewGuid().ToString("N").Substring(0, 6);
			App.StoreProduct("Presence detector DALI, 4 light channels", "EP10427619", "2000000000015");
			var placement = CreateProject(screen, project, "Presence detector DALI, 4 light channels")[0];
			var slider = new DaliPlus().GetControlElements().Values.OfType<IntValueSliderInput>().First(s => s.commandName == "LIGHT_POWER");
			slider.Options[1].range.def = 70;
			slider.SetActive(1);
			Store(screen, placement, slider);

			var path = Export(screen, "Share", "shared: ").Substring("shared: ".Length);
			Assert.Equal(Path.Combine(screen.DataFolder, "sdcard", "OBDAVO-Control_Exports"), Path.GetDirectoryName(path));
			Assert.StartsWith(project + "_", Path.GetFileName(path));
			var json = JObject.Parse(File.ReadAllText(path));
			Assert.Equal(project, (string)json["name"]);
			var floor = json["floors"].Single();
			Assert.Equal("Ground", (string)floor["name"]);
			var room = floor["rooms"].Single();
			Assert.Equal("Kitchen", (string)room["name"]);
			var device = room["devices"].Single();
			Assert.Equal(placement.name, (string)device["name"]);
			Assert.Equal("EP10427619", (string)device["deviceOrderNumber"]);
			var stored = device["storedInputs"].Single()["controlElement"];
			Assert.Equal("LIGHT_POWER", (string)stored["_commandName"]);
			Assert.Equal(1, (int)stored["_selected"].Single());
			Assert.Equal(70, (int)stored["_commandDescriptors"][1]["range"]["def"]);
		}

		[Fact]
		public void J33_PdfHoldsRoomsDevicesAndEverySettingAndOpensOutside()
		{
			var screen = App.Home();
			var project = "Pdf " + Guid.NewGuid().ToString("N").Substring(0, 6);
			App.StoreProduct("Presence detector DALI, 4 light channels", "EP10427619", "2000000000015");
			App.StoreProduct("Light controller DALI, 16 groups", "EP10428111", "2000000000022");
			var placements = CreateProject(screen, project, "Presence detector DALI, 4 light channels", "Light controller DALI, 16 groups");

			var scene = new DaliPlus().GetControlElements().Values.OfType<SceneEditorInput>().Single();
			var selection = (SceneStepSelectionInput)scene.step1;
			selection._selectedScene = 3;
			scene.SceneChanged();
			selection.sceneName = "Evening";
			((SceneStepLightingInput)scene.step2).setMode(0, 1);
			scene.SaveScene();
			var slider = new DaliPlus().GetControlElements().Values.OfType<IntValueSliderInput>().First(s => s.commandName == "LIGHT_POWER");
			slider.Options[1].range.def = 70;
			slider.SetActive(1);
			Store(screen, placements[0], scene, slider);
			var curve = new XLightControlTW().GetControlElements().Values.OfType<BelriRelCurveSelection>().Single();
			curve._continent = "CONTINENT_AFRICA";
			curve._state = "STATE_ALGERIA";
			curve._city = "CITY_ALGER";
			curve._curveMode = "VALUE_OFFICE";
			curve._cctOff = true;
			Store(screen, placements[1], curve);

			var opened = Export(screen, "PDF", "opened: ");
			Assert.EndsWith(" (application/pdf)", opened);
			var file = opened.Substring(0, opened.Length - " (application/pdf)".Length).Split('/').Last();
			Assert.StartsWith(project + "_", file);
			var pdf = Path.Combine(screen.DataFolder, "sdcard", "OBDAVO-Control_Exports", file);
			var text = Text(pdf);
			foreach (var row in new[] { "Project " + project, "Floor GROUND Room KITCHEN", "Device " + placements[0].name.ToUpper(),
				"Product name Presence detector DALI, 4 light channels", "Order number EP10427619", "Parameter Light output", "Value 70 %",
				"Parameter Scene editor", "Scene 3 - Evening", "Channel 1 Override", "Switch channel 2 No change",
				"Device " + placements[1].name.ToUpper(), "Order number EP10428111", "Parameter Light curve mode",
				"Location Africa, Algeria, Alger", "Curve Office", "Brightness curve off No" })
				Assert.Contains(row, text);
			// the footer "n / N" on every page; the scene block does not fit on the first
			var footers = Regex.Matches(text, @"(?m)^\d+ / \d+$").Select(m => m.Value).ToList();
			Assert.Equal(Enumerable.Range(1, footers.Count).Select(n => n + " / " + footers.Count), footers);
			Assert.True(footers.Count > 1);
		}

		/// <summary>The PDF's text, as poppler's pdftotext reads it in content order (a row's label, then its value).</summary>
		private static string Text(string pdf)
		{
			using (var process = Process.Start(new ProcessStartInfo("pdftotext", "-raw \"" + pdf + "\" -") { RedirectStandardOutput = true }))
			{
				var text = process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				return text;
			}
		}
	}
}
