/*
 * Presents a popup barcode scanner and hands each scan result to a caller-supplied callback on the
 * main thread. One shared page is built on the first request and reused after that, with only the
 * callback swapped on each GetInstance call. Construction builds the scanner view and its overlay,
 * then checks camera permission; if permission is still not granted, an alert is shown and every
 * popup is closed. Scanning runs only while the page is visible: OnAppearing switches it on and
 * OnDisappearing switches it off.
 */
using System;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using ZXing;
using ZXing.Net.Mobile.Forms;
using BridgeApp.Resources.Values;
using XLabs.Forms.Controls;
using Rg.Plugins.Popup.Pages;

namespace BridgeApp.View.Pages
{
	public class BarcodeScanPage : PopupPage
	{
		private ZXingScannerView _scannerView;
		private ZXingDefaultOverlay _overlay;
		private BarcodeScannedCallback _callback;
		private static BarcodeScanPage _instance;

		/// <summary>
		/// Sets the callback on every call, including when the existing page is reused, so results
		/// always go to the most recent caller.
		/// </summary>
		public static BarcodeScanPage GetInstance (BarcodeScannedCallback callback)
		{
			if (_instance == null)
			{ 
				_instance = new BarcodeScanPage(callback);
			}
			_instance._callback = callback;
            return _instance;
		}

		private BarcodeScanPage (BarcodeScannedCallback callback)
		{
			_callback = callback;
			BuildView();
			RequestCameraPermission();
		}

        /// <summary>
        /// Prompts only when the permission is not already granted. If the request result has no
        /// camera entry, the earlier non-granted status is kept, which leads to the alert. The
        /// catch swallows any failure so it does not escape this async void method.
        /// </summary>
        private async void RequestCameraPermission()
        {
            try
            {
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);
                if (status != PermissionStatus.Granted)
                {
                    var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Camera);
                    if (results.ContainsKey(Permission.Camera))
                        status = results[Permission.Camera];
                }

                if (status == PermissionStatus.Granted)
                {
                    return;
                }

                // Closing all popups removes the scanner and anything stacked above it, not just
                // this page.
                await DisplayAlert(Strings.CameraAlertTitle, Strings.CameraAlertContent, Strings.OK);
                await PopupNavigation.Instance.PopAllAsync();
            }
            catch (Exception)
            {
                //Something went wrong
            }
        }

		private void BuildView ()
		{
			ExtendedButton ExitButton = new ExtendedButton() { 
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.EndAndExpand,
				VerticalContentAlignment = TextAlignment.Center,
				Text = Strings.Cancel,
				TextColor = ResourceProvider.GetInstance().GetColor(Colors.SolidWhite)
			};
			ExitButton.BackgroundColor = BridgeApp.ResourceProvider.GetInstance().GetColor (Colors.LightGray);
			ExitButton.Clicked += (s, e) => {
				PopupNavigation.Instance.PopAsync();
            };

			_scannerView = new ZXingScannerView() { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };
			_scannerView.OnScanResult += OnScanResult;
			_overlay = new ZXingDefaultOverlay() { TopText = Strings.CameraFocus, ShowFlashButton = true };
			_overlay.Children.Add(ExitButton);
			// Each tap toggles the torch between on and off.
			_overlay.FlashButtonClicked += (Button sender, EventArgs e) => {
				_scannerView.IsTorchOn = !_scannerView.IsTorchOn;
			};

			var grid = new Grid
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
			};

			// The overlay is added after the scanner, so it is drawn on top of it in the same grid
			// cell.
			grid.Children.Add(_scannerView);
			grid.Children.Add(_overlay);
			Content = grid;

		}

		/// <summary>
		/// Posts the callback to the main thread so the receiver can update the UI directly.
		/// </summary>
		void OnScanResult (Result result)
		{
			Device.BeginInvokeOnMainThread (() => {
				_callback.OnBarcodeScanned (result);
			});
		}

		/// <summary>
		/// Because the page is reused, scanning has to be resumed each time it appears, not only
		/// when it is first built.
		/// </summary>
		protected override void OnAppearing ()
		{
			if (_scannerView != null) {
				_scannerView.IsScanning = true;
			}
			base.OnAppearing ();
		}

		protected override void OnDisappearing ()
		{
			if (_scannerView != null) {
				_scannerView.IsScanning = false;
			}
			base.OnDisappearing ();
		}
	}
}
