/*
 * Android launcher activity that sets up the app's platform libraries, stores screen metrics in
 * the shared ResourceProvider instance, and then starts the Forms App. OnCreate runs its setup in
 * order: Essentials and the image loader, then display metrics, then the Bluetooth adapter, Forms,
 * barcode and gesture renderers, with LoadApplication called last. Activity results go to the
 * Bluetooth adapter, and permission results go to the permission handlers.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using System;
using System.Threading.Tasks;
using Xamarin.Forms.Platform.Android;
using Xamarin.Essentials;
using Android.Util;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Permission = Android.Content.PM.Permission;

namespace BridgeApp.Droid
{
    [Activity(Label = "OBDAVO Control", 
        HardwareAccelerated = true, 
        Icon = "@drawable/icon", 
        Theme = "@style/AppTheme",
        MainLauncher = true, 
        ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, 
        ScreenOrientation = ScreenOrientation.Portrait)]
    public class MainActivity : FormsApplicationActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            //This is used for Image caching
            Xamarin.Essentials.Platform.Init(this, bundle);
            FFImageLoading.Forms.Droid.CachedImageRenderer.Init();
            // Turns off all four verbose log switches and sends the remaining image-loader
            // messages through CustomLogger.
            var config = new FFImageLoading.Config.Configuration
            {
                VerboseLogging = false,
                VerbosePerformanceLogging = false,
                VerboseMemoryCacheLogging = false,
                VerboseLoadingCancelledLogging = false,
                Logger = new CustomLogger()
            };
            FFImageLoading.ImageService.Instance.Initialize(config);

            DisplayMetrics displayMetrics = new DisplayMetrics();
            // Fills the metrics used by the scaling formulas below. For example, at 480 dpi
            // (Xxhigh) with Density 3.0, Density is stored as 3.0 / 4.8 = 0.625, times the
            // multiplier 2.0, which gives 1.25.
            WindowManager.DefaultDisplay.GetMetrics(displayMetrics);

            //Save a couple of Screen specific Metrics for later use, such as image scaling and GIF handling
            ResourceProvider.GetInstance().Density = (displayMetrics.Density / ((int)displayMetrics.DensityDpi / 100f)) * GetMetricsMultiplier(displayMetrics.DensityDpi);
            // Width in pixels is divided by Density plus 0.2, not by Density alone. For example,
            // 1080 px at Density 3.0 gives 1080 / 3.2 = 337.5, which Convert.ToInt32 rounds to the
            // even value 338.
            ResourceProvider.GetInstance().ScreenWidth = Convert.ToInt32(displayMetrics.WidthPixels / (displayMetrics.Density + .2f));
            ResourceProvider.GetInstance().ScreenHeight = Convert.ToInt32(displayMetrics.HeightPixels / (displayMetrics.Density + .2f));
            ResourceProvider.Android = true;

            nexus.protocols.ble.BluetoothLowEnergyAdapter.Init(this);
            Xamarin.Forms.Forms.Init(this, bundle);
            ZXing.Net.Mobile.Forms.Android.Platform.Init();
            ScnViewGestures.Plugin.Forms.Droid.Renderers.ViewGesturesRenderer.Init();
            // Runs after every Init call above, so the App is built with all renderers and
            // providers ready.
            LoadApplication(new App());
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // Runs after the base handling, so the Bluetooth adapter sees every activity result
            // the activity receives.
            nexus.protocols.ble.BluetoothLowEnergyAdapter.OnActivityResult(requestCode, resultCode, data);
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            //Needs special handling cause they dont use PermissionAsync and Task. 
            //Each handler completes only the request it made, so both get the result.
            if (permissions.Length > 0 && permissions[0].Equals("android.permission.CAMERA"))
            {
                // The ZXing handler is called only when the first permission in the request is
                // CAMERA, while Plugin.Permissions below gets every result.
                ZXing.Net.Mobile.Android.PermissionsHandler.OnRequestPermissionsResult(
                    requestCode, permissions, grantResults);
            }

            //Needed by NuGet package Plugin.Permissions
            PermissionsImplementation.Current.OnRequestPermissionsResult(
                  requestCode, permissions, grantResults);
        }

        //some values are hard coded in dps, so we have to get a multiplier
        private float GetMetricsMultiplier(Android.Util.DisplayMetricsDensity density)
        {
            // Only Xxhigh and Xxxhigh get a larger multiplier. Every other density, including
            // Xhigh, falls to the default of 1.
            switch (density)
            {
                case Android.Util.DisplayMetricsDensity.Xxhigh:
                    return 2.0f;

                case Android.Util.DisplayMetricsDensity.Xxxhigh:
                    return 3.0f;

                default:
                    return 1.0f;
            }
        }

        /// <summary>
        /// Writes image-loader debug and error messages to the Android log under a single tag.
        /// </summary>
        private sealed class CustomLogger : FFImageLoading.Helpers.IMiniLogger
        {
            private const string TAG = "FFImageSvgLogger";

            public void Debug(string message) => Android.Util.Log.Debug(TAG, message);


            public void Error(string errorMessage) => Android.Util.Log.Error(TAG, errorMessage);


            public void Error(string errorMessage, Exception ex) => Android.Util.Log.Error(TAG, errorMessage, ex);
        }
    }
}
