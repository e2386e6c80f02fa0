/*
 * Shows a BLE toggle and a bind button whose enabled state and text follow two flags, BLE
 * connection and binding, and passes user taps on to listeners through events. Callers push state
 * through bleChanged, bindingChanged and bindingActive, which post their UI updates to the main
 * thread so they can be called from other threads. While the control itself is disabled, both
 * inner controls are disabled; enabling it again reapplies the stored flags.
 */
using BridgeApp.Resources.Values;
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BridgeApp.View.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceBridgeConnectControl : ContentView
    {
        public event Action onBindButtonClicked;
        public event Action<bool> onBleToggleChanged;
        
        private bool isBleConnected = false;
        private bool isBound = false;

        public DeviceBridgeConnectControl()
        {
            InitializeComponent();

            PropertyChanged += handleState;
        }

        /// <summary>
        /// Reacting to IsEnabled keeps the inner controls in step, because the update methods only
        /// set the children's IsEnabled while this control is enabled.
        /// </summary>
        private void handleState(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("IsEnabled"))
            {
                if (IsEnabled)
                {
                    updateBleToggle();
                    updateBindButton();
                }
                else
                {
                    connectBleToggle.IsEnabled = false;
                    bindDeviceButton.IsEnabled = false;
                }
            }
        }

        public void bleChanged(bool state)
        {
            isBleConnected = state;

            Device.BeginInvokeOnMainThread(() =>
            {
                updateBleToggle();
                updateBindButton();
            });
        }

        public void bindingChanged(bool state)
        {
            isBound = state;

            Device.BeginInvokeOnMainThread(() =>
            {
                updateBleToggle();
                updateBindButton();
            });
        }

        /// <summary>
        /// Only moves the toggle; neither stored flag changes.
        /// </summary>
        public void bindingActive(bool state)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                connectBleToggle.IsToggled = state;
            });
        }

        private void updateBleToggle()
        {
            // The toggle is usable only once bound, and losing the binding also forces it off.
            if (IsEnabled) connectBleToggle.IsEnabled = isBound;

            if (!isBound)
            {
                connectBleToggle.IsToggled = false;
            }
        }

        private void updateBindButton()
        {
            if (IsEnabled)
            {
                if (isBound)
                {
                    bindDeviceButton.IsEnabled = true;
                    bindDeviceButton.Text = Strings.BridgeRemove;
                }
                else
                {
                    // When unbound, the add button needs a BLE connection first: isBleConnected
                    // false leaves it disabled.
                    bindDeviceButton.IsEnabled = isBleConnected;
                    bindDeviceButton.Text = Strings.BridgeAdd;
                }
            }
        }

        private void bindButtonClicked(object sender, EventArgs e)
        {
            this.onBindButtonClicked?.Invoke();
        }

        private void bleToggleClicked(object sender, ToggledEventArgs e)
        {
            this.onBleToggleChanged?.Invoke(connectBleToggle.IsToggled);
        }
    }
}
