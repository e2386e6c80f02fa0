using System.Threading;
using BridgeApp.BLE;
using BridgeApp.Handler;
using BridgeApp.Model;
using BridgeApp.View.Controls;
using BridgeApp.View.Pages;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Syncfusion.Licensing;
using Xamarin.Forms;

namespace BridgeApp
{
	public class App : Application
	{
		public static double DisplayScaleFactor;

        public App()
        {
            SyncfusionLicenseProvider.RegisterLicense("YOUR-SYNCFUSION-LICENSE-KEY");

            var commandManager = CommandManager.Instance;

            // The root page of your application
            MainPage = new BaseNavigationPage(new DashboardPage());

            ConnectEventHandler.InitInstance((IPageNavigation)MainPage);
        }

        public static SemaphoreSlim updateBridgeValues = new SemaphoreSlim(1, 1);

        protected override void OnStart()
        {
            // Handle when your app starts
        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps
        }

        protected override void OnResume()
        {
            // Handle when your app resumes
        }
	}
}
