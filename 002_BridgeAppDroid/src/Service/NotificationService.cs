using Android.Widget;
using BridgeApp.Service;
using Xamarin.Forms;

[assembly: Dependency(typeof(BridgeApp.Droid.Service.NotificationService))]

namespace BridgeApp.Droid.Service
{
	class NotificationService : INotificationService
	{
		public bool LongAlert(string msg)
		{
			Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
			{
				Toast.MakeText(Android.App.Application.Context, msg, ToastLength.Long).Show();
			});
			return true;
		}

		public bool ShortAlert(string msg)
		{
			Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
			{
				Toast.MakeText(Android.App.Application.Context, msg, ToastLength.Short).Show();
			});
			return true;
		}
	}
}
