using System;
using System.IO;
using System.Linq;
using BridgeApp.Database;
using BridgeApp.Model;
using BridgeApp.Model.RelationModel;
using Phone;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BridgeApp.Tests
{
	/// <summary>
	/// The app, started once per test run as the phone starts it, on a fresh data folder and the
	/// stand-in servers; every test begins on the dashboard.
	/// </summary>
	public static class App
	{
		private static readonly Lazy<Screen> Started = new Lazy<Screen>(() =>
			Screen.Start(Path.Combine(Path.GetTempPath(), "bridgeapp-tests-" + Guid.NewGuid().ToString("N"))));

		public static Screen Home()
		{
			var screen = Started.Value;
			if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0)
				screen.Looper.Send(() => { Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAllAsync(false); });
			screen.Settle();
			for (var i = 0; i < 10 && !(screen.Dialog == null && screen.Page is BridgeApp.View.Pages.DashboardPage); i++)
				screen.Back();
			Assert.IsType<BridgeApp.View.Pages.DashboardPage>(screen.Page);
			screen.TakeLines();
			return screen;
		}

		/// <summary>The index-th item of the kind on the screen.</summary>
		public static ScreenItem Nth(Screen screen, string kind, int index = 0) =>
			screen.Render().Where(i => i.Kind == kind).ElementAt(index);

		/// <summary>A tapped bridge row connects once the list page's scan has stopped.</summary>
		public static void WaitForBridge(Screen screen)
		{
			for (var i = 0; i < 100 && BridgeApp.BLE.BLEManager.GetInstance().bridge == null; i++)
				screen.Settle(100);
		}

		/// <summary>Lets the app settle until the page of type T is on top.</summary>
		public static void WaitForPage<T>(Screen screen)
		{
			for (var i = 0; i < 50 && !(screen.Page is T); i++)
				screen.Settle();
			Assert.IsType<T>(screen.Page);
		}

		/// <summary>A catalogue product stored as DeviceListPage.ProcessDevice stores a search hit, with
		/// the attributes the pages read (its definition made unique, so the catalogue's own duplicate
		/// check is not touched).</summary>
		public static Device StoreProduct(string title, string orderNumber, string gtin)
		{
			var device = new Device { name = title, definition = title + " " + Guid.NewGuid().ToString("N") };
			device.attributes.Add(new ResultSV { name = "Product title", type = "web_product_title", identifier = "title", value = title });
			device.attributes.Add(new ResultSV { name = "Order number", type = "web_product_order_number", identifier = "artikelnummer", value = orderNumber });
			device.attributes.Add(new ResultSV { name = "GTIN", type = "web_product_gtin_number", identifier = "gtin", value = gtin });
			device.attributes.Add(new ResultSV { name = "Series group", type = "web_series_group_title", identifier = "seriesGroup", value = "Ceiling mounted" });
			DBConnector<Device>.GetInstance().Connection.InsertAsync(device).Wait();
			foreach (var sv in device.attributes)
			{
				DBConnector<ResultSV>.GetInstance().Connection.InsertAsync(sv).Wait();
				DBConnector<SVDeviceRelation>.GetInstance().Connection.InsertAsync(new SVDeviceRelation { deviceId = device.id, showValueId = sv.id }).Wait();
			}
			return device;
		}
	}
}
