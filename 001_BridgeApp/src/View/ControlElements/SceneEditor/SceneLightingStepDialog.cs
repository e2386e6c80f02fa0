/*
 * Edits one scene step's lighting per channel. A channel picker selects the channel, a mode picker
 * sets its mode, and sliders set light power (0–100 %) and, when _input.HasCCT is true, colour
 * temperature. The value sliders appear only when the selected mode item's Value is 1, and the CCT
 * part sits inside them, so it shows only when both conditions hold. The constructor builds the
 * controls, loads channel 0 through UpdateContent and wires the handlers last, so the load is not
 * written back. Each later change goes to _input at once, which leaves OnApproveStep empty.
 */
using BridgeApp.BLE.IR.ControlElements;
using BridgeApp.BLE.IR.ControlElements.SceneEditor;
using BridgeApp.Resources.Values.Remotes;
using BridgeApp.Utils;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace BridgeApp.View.ControlElements.SceneEditor
{
    class SceneLightingStepDialog : StackLayout, ISceneStepDialog
    {
        private SceneStepLightingInput _input;
        private ObservableCollectionFast<KeyValuePair<string, int>> possibleChannels;
        private Picker modeSelection;
        private Picker channelSelection;
        private StackLayout valueSliders = new StackLayout();
        private StackLayout cctContainer = new StackLayout();
        private Label lightPowerValueLabel;
        private Label cctValueLabel;
        private Slider lightPowerSlider;
        private Slider cctSlider;
        /// <summary>
        /// Last power and CCT values written to _input (the power also as loaded); repeats of the same whole value, such as
        /// the extra event raised by rounding, are not stored again. lastCCTValue starts at 0,
        /// below the slider minimum of 27, so the first whole CCT value is always stored.
        /// </summary>
        private int lastLightPowerValue = 0;
        private int lastCCTValue;

        public SceneLightingStepDialog(SceneStepLightingInput input)
        {
            _input = input;
            possibleChannels = new ObservableCollectionFast<KeyValuePair<string, int>>(_input.availableChannels);

            _input.ActiveChannel = 0;

            BuildLayout();

            UpdateContent();

            InitEvents();
        }

        private void BuildLayout()
        {
            channelSelection = new Picker
            {
                ItemsSource = possibleChannels,
                ItemDisplayBinding = new Binding("Key"),
                SelectedIndex = 0
            };

            Label modeLabel = new Label()
            {
                Text = RemoteStrings.SCENE_EDITOR_MODE
            };

            modeSelection = new Picker
            {
                ItemsSource = _input.availableModes,
                ItemDisplayBinding = new Binding("GetTranslatedKey"),
                SelectedIndex = 3
            };

            Label lightPowerValueText = new Label()
            {
                Text = RemoteStrings.SCENE_EDITOR_LIGHT_POWER
            };

            lightPowerValueLabel = new Label()
            {
                Text = "25%"
            };

            lightPowerSlider = new Slider()
            {
                Minimum = 0,
                Maximum = 100,
                Value = 100
            };

            Label cctValueLabelText = new Label()
            {
                Text = RemoteStrings.SCENE_EDITOR_CCT_VALUE
            };

            cctValueLabel = new Label()
            {
                Text = "4000 K"
            };

            // CCT is kept in hundreds of kelvin, so the range 27–65 is shown as 2700–6500 K and
            // the starting value 40 as 4000 K.
            cctSlider = new Slider()
            {
                Maximum = 65,
                Minimum = 27,
                Value = 40
            };


            cctContainer.Children.Add(cctValueLabelText);
            cctContainer.Children.Add(cctValueLabel);
            cctContainer.Children.Add(cctSlider);

            valueSliders.Children.Add(lightPowerValueText);
            valueSliders.Children.Add(lightPowerValueLabel);
            valueSliders.Children.Add(lightPowerSlider);
            valueSliders.Children.Add(cctContainer);

            Children.Add(channelSelection);
            Children.Add(modeLabel);
            Children.Add(modeSelection);
            Children.Add(valueSliders);
        }

        private void UpdateContent()
        {

            // getMode returns a picker index for the shown channel. A Value of 1 on that item
            // shows the sliders.
            modeSelection.SelectedIndex = _input.getMode(channelSelection.SelectedIndex);

            if (((TranslateRemoteKeyValuePair<string, int>)modeSelection.SelectedItem).Value == _input.ControllableMode)
            {
                valueSliders.IsVisible = true;
            }
            else
            {
                valueSliders.IsVisible = false;
            }

            if (_input.HasCCT)
            {
                cctContainer.IsVisible = true;
            }
            else
            {
                cctContainer.IsVisible = false;
            }

            if (valueSliders.IsVisible)
            {
                lightPowerSlider.Value = _input.getLightPowerValue(channelSelection.SelectedIndex);
                lightPowerValueLabel.Text = lightPowerSlider.Value + " %";
                lastLightPowerValue = (int)lightPowerSlider.Value;
            }

            // This tests cctContainer's own flag, which follows HasCCT only, so the stored CCT is
            // loaded into the slider even while the value sliders are hidden.
            if (cctContainer.IsVisible)
            {
                cctSlider.Value = _input.getCCTValue(channelSelection.SelectedIndex);
                cctValueLabel.Text = (cctSlider.Value*100) + " K";
            }
        }

        private void updateChannel()
        {
            _input.ActiveChannel = channelSelection.SelectedIndex;
            UpdateContent();
        }

        private void updateLightPower()
        {
            // Rounding re-sets Value and raises ValueChanged again, and the nested call sees a
            // whole number. For example, 57.3 becomes 57 and the label reads "57 %".
            lightPowerSlider.Value = Math.Round(lightPowerSlider.Value);
            lightPowerValueLabel.Text = lightPowerSlider.Value + " %";
            if (lightPowerSlider.Value != lastLightPowerValue)
            {
                lastLightPowerValue = (int)lightPowerSlider.Value;
                _input.setLightPower(channelSelection.SelectedIndex, (int)lightPowerSlider.Value);
            }
        }

        private void updateCCTValue()
        {
            // CCT is rounded the same way: 41.6 becomes 42, shown as "4200 K" and stored as 42.
            cctSlider.Value = Math.Round(cctSlider.Value);
            cctValueLabel.Text = (cctSlider.Value*100) + " K";
            if (cctSlider.Value != lastCCTValue)
            {
                lastCCTValue = (int)cctSlider.Value;
                _input.setCCTValue(channelSelection.SelectedIndex, (int)cctSlider.Value);
            }
        }

        private void updateMode()
        {
            // Stores the picker index, which getMode hands back later. For the controllable mode,
            // the current power, and the CCT where supported, are stored with it so the channel
            // has values at once. A change made by UpdateContent to show another channel's stored
            // mode stores nothing.
            if (_input.getMode(channelSelection.SelectedIndex) == modeSelection.SelectedIndex)
                return;
            _input.setMode(channelSelection.SelectedIndex, modeSelection.SelectedIndex);
            if (((TranslateRemoteKeyValuePair<string, int>)modeSelection.SelectedItem).Value == _input.ControllableMode)
            {
                _input.setLightPower(channelSelection.SelectedIndex, (int)lightPowerSlider.Value);
                if (_input.HasCCT)
                {
                    _input.setCCTValue(channelSelection.SelectedIndex, (int)cctSlider.Value);
                }
            }
            UpdateContent();
        }

        private void InitEvents()
        {
            channelSelection.SelectedIndexChanged += (s, e) =>
            {
                updateChannel();
            };
            modeSelection.SelectedIndexChanged += (s, e) =>
            {
                updateMode();
            };

            lightPowerSlider.ValueChanged += (s, e) =>
            {
                updateLightPower();
            };
            cctSlider.ValueChanged += (s, e) =>
            {
                updateCCTValue();
            };
        }

        public void OnApproveStep()
        {
        }

        public void DisableInputs()
        {
            channelSelection.IsEnabled = false;
            modeSelection.IsEnabled = false;
            lightPowerSlider.IsEnabled = false;
            cctSlider.IsEnabled = false;

        }

        public void EnableInputs()
        {
            channelSelection.IsEnabled = true;
            modeSelection.IsEnabled = true;
            lightPowerSlider.IsEnabled = true;
            cctSlider.IsEnabled = true;
        }
    }
}
