/*
 * Collects a name and a device for a new entry in a popup that holds a name field, a device row
 * and OK/Cancel buttons. Tapping the add icon hides and pops the popup, then asks the navigation
 * listener to open a device list page, handing it this instance as the Bundle callback. OnReturn
 * later puts the same instance back on the popup stack, shows the chosen device's name and stores
 * the device, so the name typed earlier survives the round trip. OK passes the name and device to
 * the success callback only when both are set, and Cancel calls deny.
 */
using System;
using BridgeApp.Model;
using BridgeApp.Resources.Values;
using BridgeApp.Service;
using BridgeApp.View.Controls;
using BridgeApp.View.Pages;
using FFImageLoading.Svg.Forms;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Bundle = BridgeApp.Model.Bundle;
using Device = BridgeApp.Model.Device;
using BridgeApp.Transformations;

namespace BridgeApp.View.DialogPages
{
    public class AddDeviceDialog : PopupPage, Bundle.Callback<Device>
    {

        /// <summary>
        /// Shows the prompt text until OnReturn replaces it with the chosen device's name.
        /// </summary>
        private Label _deviceIdentifier;
        /// <summary>
        /// Stays null until OnReturn runs, and the OK handler refuses to succeed while it is null.
        /// </summary>
        private Device _device;

        /// <summary>
        /// Set through SetNavigationListener; without it the add-icon tap still closes the popup
        /// but opens no page.
        /// </summary>
        private IPageNavigation _navigationListener;

        private INotificationService _notificationService;

        /// <summary>
        /// success receives the entered name and the chosen device, and deny runs on Cancel;
        /// neither button handler pops the popup itself.
        /// </summary>
        public AddDeviceDialog(string title, Action<string, Device> success, Action deny)
        {
            this._notificationService = DependencyService.Get<INotificationService>();

            Animation = new Rg.Plugins.Popup.Animations.ScaleAnimation();

            var entry = new StyleableEntry
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Placeholder = Strings.NameHint,
                PlaceholderColor = ResourceProvider.GetInstance().GetColor(Colors.PrimaryTextColor).MultiplyAlpha(0.25),
                Mode = StyleableEntry.StyleMode.Red,
                Margin = new Thickness(0, 0, 0, 24),
            };

            var addImage = new SvgCachedImage
            {
                Source = ResourceProvider.GetInstance().GetSvgImageFromRes("ic_circle_add.svg"),
                HeightRequest = ResourceProvider.GetInstance().GetDimen(Dimensions.IconSizeSmall),
                WidthRequest = ResourceProvider.GetInstance().GetDimen(Dimensions.IconSizeSmall),
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center
            };

            addImage.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    // Fades the icon from gray to red as visible tap feedback just before the page
                    // change.
                    var colorFadeTransformation = new ColorFadeTransformation(addImage, Colors.IconGray, Colors.OBDAVORed, false);
                    colorFadeTransformation.Start();

                    var page = new DeviceListPage();
                    var bundle = new Bundle();
                    // Registers this dialog under the callback key, as the object whose OnReturn
                    // restores the popup with a chosen device.
                    bundle.Add(DeviceListPage.FROM_PROJECT, true);
                    bundle.Add<Bundle.Callback<Device>>(Bundle.CALLBACK_KEY, this);

                    page.SetArguments(bundle);

                    // The popup is hidden and made input-transparent rather than discarded,
                    // because the instance is kept as the callback and OnReturn undoes exactly
                    // these two settings.
                    IsVisible = false;
                    InputTransparent = true;

                    // The pop is started without awaiting it, so the page change below begins
                    // while the popup is still animating out.
                    PopupNavigation.Instance.PopAsync(true);
                    // With no listener set, the null-conditional call does nothing and raises no
                    // exception.
                    _navigationListener?.ChangePage(page, true);
                })
            });

            _deviceIdentifier = new Label
            {

                Text = Strings.ChooseDevice
            };


            // On iOS the caption gets three spaces on each side ("   " + OK text + "   "), while
            // Android and WinPhone show the bare text; the cancel button uses the same padding.
            var okButton = new Button
	        {
	            VerticalOptions = LayoutOptions.Center,
	            HorizontalOptions = LayoutOptions.End,
                    BackgroundColor = ResourceProvider.GetInstance().GetColor(Colors.AlmostWhite),
                    WidthRequest=50,
                    Text = Xamarin.Forms.Device.OnPlatform(iOS: "   ", Android: string.Empty, WinPhone: string.Empty)
                        + Strings.OK
                        + Xamarin.Forms.Device.OnPlatform(iOS: "   ", Android: string.Empty, WinPhone: string.Empty), 
                    TextColor = ResourceProvider.GetInstance().GetColor(Colors.OBDAVORed)
            };

            var cancelButton = new Button
	        {
	            VerticalOptions = LayoutOptions.Center,
	            HorizontalOptions = LayoutOptions.FillAndExpand,
	            BackgroundColor = ResourceProvider.GetInstance().GetColor(Colors.AlmostWhite),
                    Text = Xamarin.Forms.Device.OnPlatform(iOS: "   ", Android: string.Empty, WinPhone: string.Empty)
                        + Strings.Cancel
                        + Xamarin.Forms.Device.OnPlatform(iOS: "   ", Android: string.Empty, WinPhone: string.Empty), 
                    TextColor = ResourceProvider.GetInstance().GetColor(Colors.IconGray)
              };

	          okButton.Clicked+= (s, e) =>
	          {
	              // The trim is used only for the emptiness check, so a name made only of spaces
	              // is rejected, but a valid name is passed on as typed, surrounding spaces
	              // included.
	              if (!string.IsNullOrEmpty(entry.Text?.Trim()) && _device != null)
	              {
	                  success.Invoke(entry.Text, _device);
	              }
	              else
	              {
	                  // A blank name and a missing device lead to the same alert, and the popup
	                  // stays open for another try.
	                  DisplayAlert(Strings.NameOrProductNotSetTitle, Strings.NameOrProductNotSet, Strings.OK);
	              }
	          };

	           cancelButton.Clicked+= (s, e) => { deny.Invoke(); };

            var frame = new Frame
            {
                Padding = new Thickness(24, 24, 24, 0),
                WidthRequest = 200,
                OutlineColor = ResourceProvider.GetInstance().GetColor(Colors.FrameShadow),
                BackgroundColor = ResourceProvider.GetInstance().GetColor(Colors.AlmostWhite),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HasShadow = false,
                InputTransparent = ResourceProvider.Android,
                Content = new StackLayout
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.Transparent,
                    Children =
                    {
                        new Label
                        {
                            VerticalOptions = LayoutOptions.Start,
                            HorizontalOptions = LayoutOptions.StartAndExpand,
                            Text = title,
                            TextColor = ResourceProvider.GetInstance().GetColor(Colors.SolidBlack),
                            Margin = new Thickness(0, 0, 0, 16)
                        },
                        entry,
                        new StackLayout
                        {
                            Orientation =  StackOrientation.Horizontal,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            Margin = new Thickness(0, 0, 0, 24),
                            Children =
                            {
                                    _deviceIdentifier,addImage
                                }
                        },
                        new StackLayout
                        {
                            Orientation =  StackOrientation.Horizontal,
                            HorizontalOptions = LayoutOptions.End,
                            Children =
                            {
                                cancelButton,
                                okButton
                            }
                        }
                    }
                }
            };

            Content = frame;

        }

        public void SetNavigationListener(IPageNavigation navigationListener)
        {
            _navigationListener = navigationListener;
        }

        public void OnReturn(Device device)
        {
            // Re-pushes this same instance, which was popped when the add icon was tapped, so the
            // entry still holds the name typed before leaving.
            PopupNavigation.Instance.PushAsync(this);
            IsVisible = true;
            InputTransparent = false;
            // Replaces the prompt with the device name; a later call overwrites both the label and
            // the stored device.
            _deviceIdentifier.Text = device.name;
            _device = device;
        }
                
	    /// <summary>
	    /// Returning false keeps the popup open when the area outside the frame is tapped.
	    /// </summary>
	    protected override bool OnBackgroundClicked() => false;
	    
    }
}
