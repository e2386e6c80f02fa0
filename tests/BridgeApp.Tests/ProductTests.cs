using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BridgeApp.Database;
using BridgeApp.Firmware.REST;
using BridgeApp.Resources.Values;
using Phone;
using Xunit;
using BridgeApp.Model;
using BridgeApp.Model.RelationModel;
using Device = BridgeApp.Model.Device;

namespace BridgeApp.Tests
{
	public class ProductTests
	{
		private static Device Stored(string name) =>
			DBConnector<Device>.GetInstance().Connection.Table<Device>().Where(d => d.name == name).FirstOrDefaultAsync().Result;

		/// <summary>Takes the product out of the catalogue wherever an earlier test stored it.</summary>
		private static void Forget(string name) =>
			DBConnector<Device>.GetInstance().Connection.Table<Device>().DeleteAsync(d => d.name == name).Wait();

		/// <summary>Scans the code on the products page (stored now, or "already exists").</summary>
		private static void Scan(Screen screen, string gtin, string name)
		{
			Forget(name);
			OpenAdd(screen);
			screen.Tap(Strings.ScanQR);
			Assert.IsType<BridgeApp.View.Pages.BarcodeScanPage>(screen.Page);
			screen.Scan(gtin);
			screen.WaitFor(name);
			Assert.IsType<BridgeApp.View.Pages.DeviceListPage>(screen.Page);
		}

		/// <summary>The order number stored with the product (its attributes are rows of their own).</summary>
		private static string OrderNumber(Device device)
		{
			var ids = DBConnector<SVDeviceRelation>.GetInstance().Connection.Table<SVDeviceRelation>().Where(r => r.deviceId == device.id).ToListAsync().Result.Select(r => r.showValueId).ToList();
			return DBConnector<ResultSV>.GetInstance().Connection.Table<ResultSV>().ToListAsync().Result
				.Single(a => ids.Contains(a.id) && a.identifier == "artikelnummer").value;
		}

		/// <summary>Types into the entry and watches the screen while the app still works on it (the
		/// options page shows its key state for two seconds only).</summary>
		private static void TypeAndSee(Screen screen, string entry, string value, string shown)
		{
			var typing = Task.Run(() => screen.Type(entry, value));
			var clock = Stopwatch.StartNew();
			while (screen.Find(shown) == null)
			{
				Assert.True(clock.ElapsedMilliseconds < 10000, "\"" + shown + "\" did not show:\n" + screen.Text());
				Thread.Sleep(20);
			}
			typing.Wait();
		}

		private static void OpenOptions(Screen screen)
		{
			screen.Tap("ic_burger_open.svg");
			screen.Tap(Strings.Options);
			Assert.IsType<BridgeApp.View.Pages.OptionsPage>(screen.Page);
		}

		[Fact]
		public void J3_BetaKeyIsRefusedAndAStoredKeyIsCleared()
		{
			var screen = App.Home();
			OpenOptions(screen);
			TypeAndSee(screen, Strings.BETA_KEY_PLACEHOLDER, "beta-" + Guid.NewGuid().ToString("N"), Strings.BETA_KEY_INVALID);
			Assert.Equal("", FirmwareRestService.Instance.getBetaApiKey());

			// an empty key is refused before any request: with no server to ask, a request would end in "unknown state"
			var host = FirmwareRestConstants.firmwareRestHost;
			FirmwareRestConstants.firmwareRestHost = "http://127.0.0.1:9";
			try
			{
				TypeAndSee(screen, Strings.BETA_KEY_PLACEHOLDER, "", Strings.BETA_KEY_INVALID);
			}
			finally
			{
				FirmwareRestConstants.firmwareRestHost = host;
			}

			// a key stored by an earlier run (the stand-in accepts none), read as the app reads it at its start
			screen.Back();
			var key = "beta-" + Guid.NewGuid().ToString("N");
			screen.Looper.Send(() => Xamarin.Forms.Application.Current.Properties["BetaKey"] = key);
			typeof(FirmwareRestService).GetField("instance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
			OpenOptions(screen);
			Assert.NotNull(screen.Find(key));
			screen.Tap("ic_burger_close.svg");
			Assert.Equal(Strings.BETA_KEY_DELETE_QUESTION, screen.Dialog.Message);
			screen.Tap(Strings.Yes);
			Assert.Equal("", Xamarin.Forms.Application.Current.Properties["BetaKey"]);
			Assert.NotNull(screen.Find(Strings.BETA_KEY_PLACEHOLDER));
			Assert.Null(screen.Find("ic_burger_close.svg"));
		}

		/// <summary>Products → FAB + (opening Search and Scan).</summary>
		private static void OpenAdd(Screen screen)
		{
			screen.Tap(Strings.DashboardPanelProductRed.ToUpper());
			Assert.IsType<BridgeApp.View.Pages.DeviceListPage>(screen.Page);
			screen.Tap(Strings.AddProduct);
		}

		/// <summary>Products page → FAB + → Search → the term.</summary>
		private static void Search(Screen screen, string term)
		{
			screen.Tap(Strings.AddProduct);
			screen.Tap(Strings.SearchButton);
			Assert.IsType<BridgeApp.View.Pages.ProductSearchPage>(screen.Page);
			screen.Type(screen.Render().First(i => i.Kind == "entry").Number, term);
			// the page keeps its last hits and ignores a search while one runs: wait for the answer
			var searching = typeof(BridgeApp.View.Pages.ProductSearchPage).GetField("isSearching", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
			for (var i = 0; i < 200 && (bool)searching.GetValue(screen.Page); i++)
				Thread.Sleep(100);
			screen.Settle();
		}

		[Fact]
		public void J18_SearchListsRemoteControllableHitsAndStoresTheTappedOne()
		{
			var screen = App.Home();
			const string name = "Presence detector, 2 light channels";
			Forget(name);
			screen.Tap(Strings.DashboardPanelProductRed.ToUpper());
			Search(screen, "detector");
			screen.WaitFor(name);
			var rows = screen.Render().Where(i => i.Kind == "row").Select(i => i.Text).ToList();
			Assert.Equal(8, rows.Count); // four hits, title and order number each
			Assert.DoesNotContain("Presence detector, fixed settings", rows);
			screen.Tap(name);
			Assert.IsType<BridgeApp.View.Pages.DeviceListPage>(screen.Page);
			Assert.Equal("EP10427206", OrderNumber(Stored(name)));
			Assert.NotNull(screen.Find(name));

			Search(screen, "detector");
			screen.WaitFor(name);
			screen.TakeLines();
			screen.Tap(name);
			Assert.Contains("toast: " + Strings.ProductAlreadyExists, screen.TakeLines());
			Assert.Single(DBConnector<Device>.GetInstance().Connection.Table<Device>().Where(d => d.name == name).ToListAsync().Result);

			Search(screen, "no-such-" + Guid.NewGuid().ToString("N"));
			screen.WaitFor("toast: " + Strings.EmptySearchResult);
			Assert.DoesNotContain(screen.Render(), i => i.Kind == "row");
		}

		[Fact]
		public void J19_ScannedCodeIsLookedUpAndStored()
		{
			var screen = App.Home();
			const string name = "Light controller DALI, 16 groups";
			Forget(name);
			Scan(screen, "2000000000022", name);
			Assert.Equal("EP10428111", OrderNumber(Stored(name)));

			// a code the catalogue does not know: a toast, the spinner closed, the app still running
			screen.TakeLines();
			screen.Tap(Strings.ScanQR);
			screen.Scan("2000000000077");
			screen.WaitFor("toast: " + Strings.UnexpectedError);
			Assert.IsType<BridgeApp.View.Pages.DeviceListPage>(screen.Page);
		}

		[Fact]
		public void J17_CatalogueFiltersByNameAndShowsTheAttributes()
		{
			var screen = App.Home();
			Scan(screen, "2000000000046", "Presence detector, 1 light channel");
			screen.Back();
			Scan(screen, "2000000000053", "Motion detector, wall mounted");
			screen.Tap("ic_search_red.svg");
			screen.Type("(" + Strings.SearchHint + ")", "1 light");
			var rows = screen.Render().Where(i => i.Kind == "row").Select(i => i.Text).ToList();
			Assert.Equal(new[] { "Presence detector, 1 light channel" }, rows);
			screen.Type("1 light", "no such product");
			Assert.NotNull(screen.WaitFor(string.Format(Strings.EmptyText, Strings.Devices)));
			screen.Type("no such product", "1 light");
			screen.Tap("Presence detector, 1 light channel");
			Assert.IsType<BridgeApp.View.Pages.DeviceDetailPage>(screen.Page);
			var text = screen.Text();
			Assert.Contains(Strings.AttributeList.ToUpper(), text);
			Assert.Contains("EP10425288", text);
			Assert.Contains("Ceiling mounted", text);

			// the action bar's back closes the search and shows all again
			screen.Back();
			screen.Tap("ic_back_red.svg");
			Assert.IsType<BridgeApp.View.Pages.DeviceListPage>(screen.Page);
			Assert.NotNull(screen.Find("Motion detector, wall mounted"));
		}

		[Fact]
		public void J20_LongPressDeletesAProductAfterAConfirmation()
		{
			var screen = App.Home();
			const string name = "Motion detector, wall mounted";
			Scan(screen, "2000000000053", name);
			screen.Hold(name);
			Assert.NotNull(screen.Find(Strings.ProductDeleteQuestion.Replace("[product]", name)));
			screen.Tap(Strings.OK);
			Assert.Contains("toast: " + name + Strings.ProductDeleted, screen.TakeLines());
			Assert.Null(Stored(name));
			Assert.Null(screen.Find(name));
		}

		[Fact]
		public void J21_DocumentsOpenOutsideOrInTheWebPage()
		{
			var screen = App.Home();
			const string name = "Presence detector DALI, 4 light channels";
			Scan(screen, "2000000000015", name);
			screen.Tap(name);
			screen.Tap(Strings.Documents.ToUpper());
			screen.WaitFor("Operating manual");
			var documents = screen.Render().Select(i => i.Text).ToList();
			Assert.Contains("Operating manual", documents);
			Assert.Contains("Detailed operating manual", documents);
			Assert.Contains("Data sheet", documents);
			screen.Tap("Data sheet");
			Assert.Contains(screen.TakeLines(), l => l.StartsWith("opened: ") && l.EndsWith("docs/datasheet.pdf"));
			screen.Tap("Installation video");
			Assert.IsType<BridgeApp.View.Pages.WebContentPage>(screen.Page);
			Assert.EndsWith("docs/video.html", screen.WaitFor("docs/video.html").Text);
		}
	}
}
