/*
 * Edits one scene step's additional-lighting settings per channel. A channel picker chooses the
 * channel, a mode picker sets that channel's mode, and a 0–100 slider sets its light power. The
 * slider is shown only when the selected mode item's Value is 1. The constructor builds the
 * controls, loads the first channel's stored values through UpdateContent, and only then wires the
 * handlers, so the initial load is not written back to _input. After that, every picker or slider
 * change goes straight into _input, and UpdateContent re-reads the stored mode and power whenever
 * the channel or mode changes.
 */
using System;
using BridgeApp.BLE.IR.ControlElements;
using BridgeApp.BLE.IR.ControlElements.SceneEditor;
using Xamarin.Forms;
using BridgeApp.Utils;
using BridgeApp.Resources.Values.Remotes;

namespace BridgeApp.View.ControlElements.SceneEditor
{
    class SceneAdditionalLighingStepDialog : StackLayout, ISceneStepDialog
    {
        private SceneStepAdditionalLightingInput _input;
        private Picker modeSelection;
        private Picker daliChannel;
        private StackLayout sliderContainer = new StackLayout();
        private Label lightPowerValueLabel;
        private Slider lightPowerSlider;
        /// <summary>
        /// Last power written to _input or loaded into the slider. A slider event that lands on the same whole number, such
        /// as the second event raised by rounding, makes no extra setLightPower call.
        /// </summary>
        private int lastLightPowerValue = 0;

        public SceneAdditionalLighingStepDialog(SceneStepAdditionalLightingInput input)
        {
            _input = input;

            // Starts on channel 0 to match the channel picker's initial SelectedIndex, so _input
            // and the picker agree before any handler is wired.
            _input.ActiveChannel = 0;

            BuildLayout();

            UpdateContent();

            InitEvents();
        }

        private void BuildLayout()
        {
            daliChannel = new Picker
            {
                ItemsSource = _input.availableChannels,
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
                SelectedIndex = 4
            };

            Label lightPowerValueText = new Label()
            {
                Text = RemoteStrings.SCENE_EDITOR_LIGHT_POWER
            };

            lightPowerValueLabel = new Label()
            {
                Text = "25%"
            };

            lightPowerSlider = new Slider
            {
                Minimum = 0,
                Maximum = 100,
                Value = 100
            };

            sliderContainer.Children.Add(lightPowerValueText);
            sliderContainer.Children.Add(lightPowerValueLabel);
            sliderContainer.Children.Add(lightPowerSlider);


            Children.Add(daliChannel);
            Children.Add(modeLabel);
            Children.Add(modeSelection);
            Children.Add(sliderContainer);

        }

        /// <summary>
        /// Selects the mode index stored for the shown channel. It shows the slider only for an
        /// item whose Value is 1, then loads that channel's stored power into the slider and label.
        /// </summary>
        private void UpdateContent()
        {

            modeSelection.SelectedIndex = _input.getMode(daliChannel.SelectedIndex);

            if (((TranslateRemoteKeyValuePair<string, int>)modeSelection.SelectedItem).Value == _input.ControllableMode)
            {
                sliderContainer.IsVisible = true;
            }
            else
            {
                sliderContainer.IsVisible = false;
            }

            if (sliderContainer.IsVisible)
            {
                lightPowerSlider.Value = _input.getLightPowerValue(daliChannel.SelectedIndex);
                lightPowerValueLabel.Text = lightPowerSlider.Value + " %";
                lastLightPowerValue = (int)lightPowerSlider.Value;
            }
        }

        private void updateChannel()
        {
            _input.ActiveChannel = daliChannel.SelectedIndex;
            UpdateContent();
        }

        private void updateLightPower()
        {
            // Rounding re-sets Value, which raises ValueChanged again. The nested call finds the
            // value already whole; for example, 42.6 becomes 43 and the label reads "43 %".
            lightPowerSlider.Value = Math.Round(lightPowerSlider.Value);
            lightPowerValueLabel.Text = lightPowerSlider.Value + " %";
            if (lastLightPowerValue != lightPowerSlider.Value)
            {
                lastLightPowerValue = (int)lightPowerSlider.Value;
                _input.setLightPower(daliChannel.SelectedIndex, (int)lightPowerSlider.Value);
            }
        }

        private void updateMode()
        {
            // The picker index, not the item's Value, is stored, and getMode later hands it back
            // to UpdateContent. For the controllable mode, the slider's current power is stored as
            // well, so the channel has a level at once. A change made by UpdateContent to show
            // another channel's stored mode stores nothing.
            if (_input.getMode(daliChannel.SelectedIndex) == modeSelection.SelectedIndex)
                return;
            _input.setMode(daliChannel.SelectedIndex, modeSelection.SelectedIndex);
            if(((TranslateRemoteKeyValuePair<string, int>)modeSelection.SelectedItem).Value == _input.ControllableMode)
            {
                _input.setLightPower(daliChannel.SelectedIndex, (int)lightPowerSlider.Value);
            }
            UpdateContent();
        }

        private void InitEvents()
        {
            daliChannel.SelectedIndexChanged += (s, e) =>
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
        }

        /// <summary>
        /// Stores the slider's final whole value for the shown channel when the step is approved.
        /// </summary>
        public void OnApproveStep()
        {
            _input.setLightPower(daliChannel.SelectedIndex, (int)lightPowerSlider.Value);
        }

        public void DisableInputs()
        {
            lightPowerSlider.IsEnabled = false;
            daliChannel.IsEnabled = false;
            modeSelection.IsEnabled = false;
        }

        public void EnableInputs()
        {
            lightPowerSlider.IsEnabled = true;
            daliChannel.IsEnabled = true;
            modeSelection.IsEnabled = true;
        }
    }
}
