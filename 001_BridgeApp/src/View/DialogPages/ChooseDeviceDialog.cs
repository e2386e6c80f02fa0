/*
 * Lets the user choose one device from a project by working through three linked pickers: floor,
 * then room, then device. The constructor builds the pickers and buttons and, as its last step,
 * starts FillPickers. FillPickers loads the project data asynchronously and fills only the floor
 * picker. Picking a floor fills the room picker, and picking a room fills the device picker. OK
 * looks up the device in project using the three selected indices and passes its name and the
 * device to success. Cancel calls deny. Because of that lookup, each picker's items must be the
 * same list object the indices refer to.
 */
using BridgeApp.Model;
using static BridgeApp.Model.Bundle;
using BridgeApp.Resources.Values;
using BridgeApp.Service;
using BridgeApp.Utils;
using BridgeApp.View.Pages;
using FFImageLoading.Svg.Forms;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Interfaces.Animations;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;

namespace BridgeApp.View.DialogPages
{
    class ChooseDeviceDialog : PopupPage, Callback<Model.Device>
    {
        private Label _deviceIdentifier;
        private Model.Device _device;
        private IPageNavigation _navigationListener;
        private INotificationService _notificationService;
        Picker floorPicker;
        Picker roomPicker;
        Picker devicePicker;
        /// <summary>
        /// Replaced in FillPickers by the loaded copy. The change handlers and the OK lookup all
        /// index into this field, so they see the loaded data.
        /// </summary>
        Project project;
        public ChooseDeviceDialog(string title, Action<string, Model.Device> success, Action deny, Project project)
        {
            this._notificationService = DependencyService.Get<INotificationService>();
            this.project = project;
            var success_btn = new Button()
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                Text = Xamarin.Forms.Device.OnPlatform("   ", string.Empty, string.Empty) + Strings.OK + Xamarin.Forms.Device.OnPlatform("   ", string.Empty, string.Empty),
                TextColor = ResourceProvider.GetInstance().GetColor(Colors.OBDAVORed),
                BackgroundColor = ResourceProvider.GetInstance().GetColor(Colors.AlmostWhite),
                WidthRequest = 50
            };

            var cancelButton = new Button()
            {
                Text = Xamarin.Forms.Device.OnPlatform("   ", string.Empty, string.Empty) + Strings.Cancel + Xamarin.Forms.Device.OnPlatform("   ", string.Empty, string.Empty),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = ResourceProvider.GetInstance().GetColor(Colors.IconGray),
                BackgroundColor = ResourceProvider.GetInstance().GetColor(Colors.AlmostWhite),

            };

            // OK reads the three pickers' indices only at the moment it is tapped. Nothing is
            // cached by the change handlers.
            success_btn.Clicked += (s, e) =>
            {
                // The device picker can be enabled while no device is chosen, so SelectedIndex >
                // -1 is checked as well.
                if(this.devicePicker.IsEnabled && this.devicePicker.SelectedIndex > -1)
                {
                    // Walks floor, then room, then device by index. This is only valid because
                    // each picker's ItemsSource is the matching list from project.
                    Model.Device selectedDevice = project.floors[floorPicker.SelectedIndex].rooms[roomPicker.SelectedIndex].devices[devicePicker.SelectedIndex];                    
                    success.Invoke(selectedDevice.name, selectedDevice);
                } else
                {
                    // The "select a device" toast is shown everywhere except iOS. On iOS, tapping
                    // OK without a device does nothing visible.
                    if(ResourceProvider.iOS == false)
                       this._notificationService.ShortAlert(Strings.SELECT_DEVICE_ALERT);
                }
            };

            // Cancel only invokes deny. Closing the popup is left to that action.
            cancelButton.Clicked += (s, e) =>
            {
                deny.Invoke();
            };         

            // Set up the picker to show floors of selected project
            floorPicker = new Picker
            {
                Margin = 4,
                VerticalOptions = LayoutOptions.Center,
                Title = Strings.ChooseFloor
            };
            // On iOS, WhenFinished commits the selection, and raises SelectedIndexChanged, only
            // when the picker is dismissed, not while the wheel scrolls.
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Picker.SetUpdateMode(floorPicker, Xamarin.Forms.PlatformConfiguration.iOSSpecific.UpdateMode.WhenFinished);
            // FloorChanged fills the room picker from the selected floor.
            floorPicker.SelectedIndexChanged += FloorChanged;

            // Set up the picker to show rooms of selected project
            roomPicker = new Picker
            {
                Margin = 4,
                VerticalOptions = LayoutOptions.Center,
                Title = Strings.ChooseRoom
            };
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Picker.SetUpdateMode(roomPicker, Xamarin.Forms.PlatformConfiguration.iOSSpecific.UpdateMode.WhenFinished);
            // RoomChanged fills the device picker from the selected floor and room.
            roomPicker.SelectedIndexChanged += RoomChanged;

            // Set up the picker to show devices of selected project
            devicePicker = new Picker
            {
                Margin = 4,
                VerticalOptions = LayoutOptions.Center,
                Title = Strings.ChooseDevice
            };
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Picker.SetUpdateMode(devicePicker, Xamarin.Forms.PlatformConfiguration.iOSSpecific.UpdateMode.WhenFinished);
            devicePicker.SelectedIndexChanged += DeviceChanged;

            Content = new Frame()
            {
                Padding = new Thickness(24, 24, 24, 0),
                WidthRequest = 200,
                OutlineColor = ResourceProvider.GetInstance().GetColor(Colors.FrameShadow),
                BackgroundColor = ResourceProvider.GetInstance().GetColor(Colors.AlmostWhite),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HasShadow = false,
                InputTransparent = ResourceProvider.Android,
                Content = new StackLayout()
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
                            Margin = new Thickness(0,0,0,16)
                        },
                        floorPicker,
                        roomPicker,
                        devicePicker,
                        new StackLayout
                        {
                            Orientation = StackOrientation.Horizontal,
                            HorizontalOptions = LayoutOptions.End,
                            Children =
                            {
                                cancelButton,
                                success_btn
                            }
                        }
                    }

                },

            };
            // Runs last so that floorPicker already exists when FillPickers assigns its items. It
            // is not awaited, so the dialog first appears with empty pickers.
            FillPickers();
        }

        /// <summary>
        /// async void: the constructor cannot await it, and the floor list appears once
        /// TempProjectHelper.FillProjectData completes.
        /// </summary>
        private async void FillPickers()
        {
            project = await TempProjectHelper.FillProjectData(project);
            // Only floors are set here. Rooms and devices are filled later by the change handlers.
            floorPicker.ItemsSource = project.floors;
        }

        /// <summary>
        /// Shows the selected floor's rooms. It enables both the room and device pickers only when
        /// that floor has at least one room, e.g. a floor with 0 rooms disables both.
        /// </summary>
        private void FloorChanged(object sender, EventArgs e)
        {
            var selectedFloorIndex = floorPicker.SelectedIndex;

            // Check if floor has any room            
            roomPicker.ItemsSource = project.floors[selectedFloorIndex].rooms;
            roomPicker.IsEnabled = project.floors[selectedFloorIndex].rooms.Count > 0;
            // Enables the device picker even before a room is chosen. Its items are set only by
            // RoomChanged.
            this.devicePicker.IsEnabled = project.floors[selectedFloorIndex].rooms.Count > 0;
        }

        /// <summary>
        /// Shows the selected room's devices, or clears and disables the device picker when no room
        /// is selected.
        /// </summary>
        private void RoomChanged(object sender, EventArgs e)
        {
            var selectedFloorIndex = floorPicker.SelectedIndex;
            var selectedRoomIndex = roomPicker.SelectedIndex;
            // SelectedIndex is -1 when no room is selected. That case is handled separately so no
            // list is indexed with -1.
            if (selectedRoomIndex > -1)
            {
                devicePicker.ItemsSource = project.floors[selectedFloorIndex].rooms[selectedRoomIndex].devices;
                // A room with no devices leaves the picker disabled, so OK then shows the alert
                // instead of returning a device.
                this.devicePicker.IsEnabled = project.floors[selectedFloorIndex].rooms[selectedRoomIndex].devices.Count > 0;
            } else
            {
                devicePicker.ItemsSource = null;
                // Disabling the device picker also makes OK reject the tap until a room with
                // devices is chosen.
                this.devicePicker.IsEnabled = false;
            }
       
        }

        /// <summary>
        /// Has no body. The device choice is read only when OK is tapped.
        /// </summary>
        private void DeviceChanged(object sender, EventArgs e)
        {
           
        }

        public void SetNavigationListener(IPageNavigation navigationListener)
        {
            _navigationListener = navigationListener;
        }

        public void OnReturn(Model.Device device)
        {
            
        }
               
        protected override bool OnBackgroundClicked()
        {
            // Returning false keeps the dialog open when the user taps outside the frame.
            return false;

        }
    }
}
