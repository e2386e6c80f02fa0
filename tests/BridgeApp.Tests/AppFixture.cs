using System;
using System.IO;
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
	}
}
