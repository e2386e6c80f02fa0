using System;
using System.Collections.Generic;
using System.Linq;
using BridgeApp.Database;
using BridgeApp.Model;
using BridgeApp.Model.RelationModel;
using BridgeApp.Utils;
using BridgeApp.View.Pages;
using Phone;
using Xunit;
using static BridgeApp.Tests.App;
using Strings = BridgeApp.Resources.Values.Strings;

namespace BridgeApp.Tests
{
	/// <summary>Projects, floors, rooms and placements (J2, J4-J16), driven from the dashboard.</summary>
	public class ProjectTests
	{
		private static string Uid() => Guid.NewGuid().ToString("N").Substring(0, 6);

		private static List<Project> Projects() =>
			DBConnector<Project>.GetInstance().Connection.Table<Project>().ToListAsync().Result;

		private static List<string> Rows(Screen screen) =>
			screen.Render().Where(i => i.Kind == "row" && !string.IsNullOrEmpty(i.Text)).Select(i => i.Text).ToList();

		private static List<T> All<T>() where T : BaseModel, new() =>
			DBConnector<T>.GetInstance().Connection.Table<T>().ToListAsync().Result;

		private static List<DeviceInputRelation> Inputs(long placement) =>
			DBConnectorNullable<DeviceInputRelation>.GetInstance().Connection.Table<DeviceInputRelation>().Where(d => d.deviceId == placement).ToListAsync().Result;

		private static void Until(Func<bool> condition)
		{
			for (var i = 0; i < 50 && !condition(); i++)
				System.Threading.Thread.Sleep(100);
			Assert.True(condition());
		}

		private const string Title = "Presence detector, 2 light channels";

		/// <summary>A new project with floor "F", room "R" (selected) and, placed there, "Lamp" of a new product.</summary>
		private static RoomDeviceRelation ProjectWithPlacement(Screen screen, string project)
		{
			CreateProject(screen, project);
			AddNamed(screen, 0, "F");
			AddNamed(screen, 1, "R");
			var device = App.StoreProduct(Title, "EP10427206", "2000000000039");
			TapIcon(screen, 2, 1);
			screen.Tap(Strings.NEW_DEVICE);
			screen.Type(Nth(screen, "entry").Number, "Lamp");
			screen.Tap("ic_circle_add.svg");
			WaitForPage<DeviceListPage>(screen);
			screen.Tap(screen.WaitFor(Title).Number); // the newest product is listed first
			screen.Tap(Strings.OK);
			WaitForPage<ProjectDetailPage>(screen);
			return All<RoomDeviceRelation>().Single(r => r.deviceId == device.id);
		}

		private static void OpenProjects(Screen screen)
		{
			screen.Tap(Strings.DashboardPanelProjectRed);
			WaitForPage<ProjectListPage>(screen);
		}

		/// <summary>Dashboard → Projects → FAB → rename the new project in the card header.</summary>
		private static Project CreateProject(Screen screen, string name)
		{
			OpenProjects(screen);
			screen.Tap(Strings.ADD_PROJECT);
			WaitForPage<ProjectDetailPage>(screen);
			screen.Type(Nth(screen, "entry").Number, name);
			Until(() => Projects().OrderBy(p => p.id).Last().name != Strings.NewProject);
			return Projects().OrderBy(p => p.id).Last();
		}

		/// <summary>The floor (0), room (1) or device (2) picker's icons: 1 add, 2 remove, 3 info.</summary>
		private static void TapIcon(Screen screen, int picker, int icon) =>
			screen.Tap(Nth(screen, "picker", picker).Number + icon);

		private static void AddNamed(Screen screen, int picker, string name)
		{
			TapIcon(screen, picker, 1);
			screen.Type(Nth(screen, "entry").Number, name);
			screen.Tap(Strings.OK);
		}

		[Fact]
		public void J2_LegalPagesShowTheirAddressInTheWebPage()
		{
			var screen = App.Home();
			foreach (var item in new[] { Strings.AGB, Strings.ContactForm, Strings.Regulations, Strings.Disclaimer })
			{
				screen.Tap(1);
				screen.Tap(item);
				WaitForPage<WebContentPage>(screen);
				Assert.StartsWith("https://www.manufacturer.example/", screen.WaitFor("https://").Text);
				Assert.NotNull(screen.Find(item));
				Assert.DoesNotContain(screen.TakeLines(), l => l.StartsWith("opened:"));
				screen.Back();
			}
		}

		[Fact]
		public void J4_ProjectsListFiltersByNameFromTwoCharacters()
		{
			var screen = App.Home();
			var uid = Uid();
			CreateProject(screen, "Alpha " + uid);
			screen.Back();
			screen.Tap(Strings.ADD_PROJECT);
			screen.Type(Nth(screen, "entry").Number, "Beta " + uid);
			screen.Back();
			screen.Tap("ic_search_red.svg");
			var search = Nth(screen, "entry").Number;
			screen.Type(search, "alpha " + uid);
			Assert.Equal(new[] { "Alpha " + uid }, Rows(screen));
			screen.Type(search, "a");
			Assert.Equal(Projects().Count, Rows(screen).Count);
			screen.Type(search, "zz" + uid);
			Assert.Empty(Rows(screen));
		}

		[Fact]
		public void J5_TheFabCreatesAProjectAndOpensIt()
		{
			var screen = App.Home();
			OpenProjects(screen);
			var before = Projects().Count;
			screen.Tap(Strings.ADD_PROJECT);
			WaitForPage<ProjectDetailPage>(screen);
			Assert.Equal(before + 1, Projects().Count);
			Assert.Equal(Strings.NewProject, Nth(screen, "entry").Text);
		}

		[Fact]
		public void J6_TappingAProjectOpensIt()
		{
			var screen = App.Home();
			var name = "Open " + Uid();
			CreateProject(screen, name);
			screen.Back();
			screen.Tap(name);
			WaitForPage<ProjectDetailPage>(screen);
			Assert.Equal(name, Nth(screen, "entry").Text);
		}

		[Fact]
		public void J7_LongPressAndConfirmDeletesTheProject()
		{
			var screen = App.Home();
			var name = "Gone " + Uid();
			CreateProject(screen, name);
			screen.Back();
			screen.Hold(name);
			Assert.NotNull(screen.Find(name));
			screen.Tap(Strings.OK);
			Assert.DoesNotContain(name, Rows(screen));
			Assert.DoesNotContain(Projects(), p => p.name == name);
		}

		[Fact]
		public void J8_HeaderRenamesCleansAndRestoresTheNameAndDescription()
		{
			var screen = App.Home();
			var uid = Uid();
			var id = CreateProject(screen, "A/B:C " + uid).id;
			Assert.Equal("A B C " + uid, Projects().Single(p => p.id == id).name);
			screen.Type(Nth(screen, "entry").Number, "");
			Assert.Equal("A B C " + uid, Nth(screen, "entry").Text);
			screen.Type(Nth(screen, "entry", 1).Number, "About " + uid);
			screen.Type(Nth(screen, "entry", 1).Number, "");
			Assert.Equal("About " + uid, Nth(screen, "entry", 1).Text);
			var stored = Projects().Single(p => p.id == id);
			Assert.Equal(("A B C " + uid, "About " + uid), (stored.name, stored.description));
		}

		[Fact]
		public void J9_ProjectInfoCountsFloorsRoomsAndDevices()
		{
			var screen = App.Home();
			ProjectWithPlacement(screen, "Info " + Uid());
			AddNamed(screen, 0, "F2");
			screen.Tap("ic_arrow_right_white.svg");
			screen.Tap(Strings.ProjectInfoTitle);
			WaitForPage<ProjectInfoPage>(screen);
			var items = screen.Render().Select(i => i.Text).ToList();
			for (var i = 0; i < 50 && items[items.IndexOf(Strings.DeviceCount) + 1] == "0"; i++) // the counts load after the page shows
			{
				screen.Settle();
				items = screen.Render().Select(t => t.Text).ToList();
			}
			Assert.Equal("2", items[items.IndexOf(Strings.FloorCount) + 1]);
			Assert.Equal("1", items[items.IndexOf(Strings.RoomCount) + 1]);
			Assert.Equal("1", items[items.IndexOf(Strings.DeviceCount) + 1]);
		}

		[Fact]
		public void J10_AddFloorTypedOrFromPresetsAndRefuseAnEmptyName()
		{
			var screen = App.Home();
			var id = CreateProject(screen, "Floors " + Uid()).id;
			TapIcon(screen, 0, 1);
			screen.Tap(Strings.OK);
			Assert.Equal(Strings.NameNotSetTitle, screen.Dialog?.Title);
			screen.Tap(Strings.OK);
			screen.Tap("ic_circle_add.svg");
			var preset = screen.Dialog.Choices.First(c => c != Strings.Cancel);
			screen.Tap(preset);
			screen.Tap(Strings.OK);
			AddNamed(screen, 0, "Attic");
			Assert.Equal("Attic", Nth(screen, "picker").Text);
			Assert.Equal(new[] { preset, "Attic" }, All<Floor>().Where(f => f.projectId == id).Select(f => f.name));
		}

		[Fact]
		public void J11_AddRoomToTheSelectedFloor()
		{
			var screen = App.Home();
			var id = CreateProject(screen, "Rooms " + Uid()).id;
			AddNamed(screen, 0, "Ground");
			AddNamed(screen, 0, "Top");
			screen.Type(Nth(screen, "picker").Number, "Ground");
			AddNamed(screen, 1, "Hall");
			Assert.Equal("Hall", Nth(screen, "picker", 1).Text);
			var ground = All<Floor>().Single(f => f.projectId == id && f.name == "Ground");
			Assert.Contains(All<Room>(), r => r.name == "Hall" && r.floorId == ground.id);
		}

		[Fact]
		public void J12_DeleteRoomAndFloorAfterConfirming()
		{
			var screen = App.Home();
			var id = CreateProject(screen, "Del " + Uid()).id;
			AddNamed(screen, 0, "F");
			AddNamed(screen, 1, "R");
			var floor = All<Floor>().Single(f => f.projectId == id);
			TapIcon(screen, 1, 2);
			screen.Tap(Strings.OK);
			Assert.DoesNotContain(All<Room>(), r => r.floorId == floor.id);
			TapIcon(screen, 0, 2);
			screen.Tap(Strings.OK);
			Assert.DoesNotContain(All<Floor>(), f => f.projectId == id);
			Assert.Equal("(" + Strings.ChooseFloor + ") (disabled)", Nth(screen, "picker").Text);
		}

		[Fact]
		public void J13_PlaceADeviceWithNameAndProductButNotWithoutProduct()
		{
			var screen = App.Home();
			var placement = ProjectWithPlacement(screen, "Place " + Uid());
			Assert.Equal("Lamp", placement.definition);
			Assert.Equal("Lamp", Nth(screen, "picker", 2).Text);
			var count = All<RoomDeviceRelation>().Count;
			TapIcon(screen, 2, 1);
			screen.Tap(Strings.NEW_DEVICE);
			screen.Type(Nth(screen, "entry").Number, "Without");
			screen.Tap(Strings.OK);
			Assert.Equal(Strings.NameOrProductNotSetTitle, screen.Dialog?.Title);
			screen.Tap(Strings.OK);
			screen.Tap(Strings.Cancel);
			Assert.Equal(count, All<RoomDeviceRelation>().Count);
		}

		[Fact]
		public void J14_CopyAPlacementWithItsStoredSettings()
		{
			var screen = App.Home();
			var source = ProjectWithPlacement(screen, "Copy " + Uid());
			AddNamed(screen, 0, "F2");
			AddNamed(screen, 1, "R2");
			var device = new Device { deviceRelationID = source.id };
			var input = new BridgeApp.BLE.IR.PDiPlus().GetControlElements().Values.First(i => i.Save);
			ProjectParameterManager.Instance.SaveParameterInput(device, input);
			Until(() => Inputs(source.id).Count == 1);
			TapIcon(screen, 2, 1);
			screen.Tap(Strings.COPY_DEVICE);
			// ChooseDeviceDialog's pickers hold the tree TempProjectHelper.FillProjectData reads from the tables (issue 4)
			screen.Type(Nth(screen, "picker").Number, "F");
			screen.Type(Nth(screen, "picker", 1).Number, "R");
			screen.Type(Nth(screen, "picker", 2).Number, "Lamp");
			screen.Tap(Strings.OK);
			Assert.Equal("Lamp Copy", Nth(screen, "entry").Text);
			screen.Tap(Strings.OK);
			var copy = All<RoomDeviceRelation>().Single(r => r.definition == "Lamp Copy" && r.deviceId == source.deviceId);
			Assert.Equal("R2", All<Room>().Single(r => r.id == copy.roomId).name);
			Until(() => Inputs(copy.id).Count == 1);
			Assert.Equal(Inputs(source.id)[0].controlElementJson, Inputs(copy.id)[0].controlElementJson);
			Assert.Equal("Lamp Copy", Nth(screen, "picker", 2).Text);
		}

		[Fact]
		public void J15_RemoveAPlacementAfterConfirming()
		{
			var screen = App.Home();
			var placement = ProjectWithPlacement(screen, "Remove " + Uid());
			TapIcon(screen, 2, 2);
			screen.Tap(Strings.OK);
			Assert.DoesNotContain(All<RoomDeviceRelation>(), r => r.id == placement.id);
			Assert.Equal("(" + Strings.ChooseDevice + ") (disabled)", Nth(screen, "picker", 2).Text);
		}

		[Fact]
		public void J16_InfoIconOpensThePlacedDevice()
		{
			var screen = App.Home();
			ProjectWithPlacement(screen, "Detail " + Uid());
			TapIcon(screen, 2, 3);
			WaitForPage<DeviceDetailPage>(screen);
			Assert.NotNull(screen.WaitFor(Title));
		}
	}
}
