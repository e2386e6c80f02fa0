/*
 * Edits one scene step's on/off switching per channel. A channel picker selects the channel, a
 * mode picker sets its mode, and an Off/On switch sets its state, shown only when the selected
 * mode item's Value is 1. The constructor builds the controls, loads the first channel through
 * UpdateContent, then wires the handlers, so loading does not write back to _input. Every later
 * change is passed to _input at once, which is why OnApproveStep has nothing to store.
 */
using BridgeApp.BLE.IR.ControlElements;
using BridgeApp.BLE.IR.ControlElements.SceneEditor;
using BridgeApp.Resources.Values.Remotes;
using BridgeApp.Utils;
using System.Collections.Generic;
using Xamarin.Forms;

namespace BridgeApp.View.ControlElements.SceneEditor
{
    class SceneDaliSwitchStepDialog : StackLayout, ISceneStepDialog
    {
        private SceneStepDaliSwitchInput _input;
        /// <summary>
        /// Item source of the channel picker, built from _input.availableChannels. The picker's
        /// selected index is what gets passed to _input as the channel.
        /// </summary>
        private ObservableCollectionFast<KeyValuePair<string, int>> possibleChannels;
        private Picker modeSelection;
        private Picker switchChannel;
        private StackLayout stateContainer = new StackLayout();

        private Switch stateSwitch;

        public SceneDaliSwitchStepDialog(SceneStepDaliSwitchInput input)
        {
            _input = input;
            possibleChannels = new ObservableCollectionFast<KeyValuePair<string, int>>(_input.availableChannels);


            // Starts on channel 0 to match the picker's initial SelectedIndex.
            _input.ActiveChannel = 0;

            BuildLayout();

            UpdateContent();

            InitEvents();
        }

        private void BuildLayout()
        {
            switchChannel = new Picker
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
                SelectedIndex = 2
            };

            Label stateText = new Label()
            {
                Text = RemoteStrings.SCENE_EDITOR_SWITCH_STATE
            };

            stateSwitch = new Switch();

            // Horizontal row with the Off label pushed left, the switch in the middle and the On
            // label pushed right.
            StackLayout stateSelection = new StackLayout() {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            stateSelection.Children.Add(new Label()
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Text = RemoteStrings.COMMAND_OFF
            });
            stateSelection.Children.Add(stateSwitch);
            stateSelection.Children.Add(new Label()
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Text = RemoteStrings.COMMAND_ON
            });

            stateContainer.Children.Add(stateText);
            stateContainer.Children.Add(stateSelection);


            Children.Add(switchChannel);
            Children.Add(modeLabel);
            Children.Add(modeSelection);
            Children.Add(stateContainer);

        }

        /// <summary>
        /// Selects the stored mode index of the shown channel and shows the state row only for an
        /// item with Value 1. It then loads that channel's stored on/off state into the switch.
        /// </summary>
        private void UpdateContent()
        {

            modeSelection.SelectedIndex = _input.getMode(switchChannel.SelectedIndex);

            if (((TranslateRemoteKeyValuePair<string, int>)modeSelection.SelectedItem).Value == _input.ControllableMode)
            {
                stateContainer.IsVisible = true;
            }
            else
            {
                stateContainer.IsVisible = false;
            }

            if (stateContainer.IsVisible)
            {
                // When this changes IsToggled, Toggled fires and updateState stores and sends the same state
                // back for the same channel.
                stateSwitch.IsToggled = _input.getState(switchChannel.SelectedIndex);
            }
        }

        private void updateChannel()
        {
            _input.ActiveChannel = switchChannel.SelectedIndex;
            UpdateContent();
        }

        private void updateMode()
        {
            // Stores the picker index that getMode returns later. For the controllable mode, the
            // switch's current state is stored too, so the channel has a state right away. A change
            // made by UpdateContent to show another channel's stored mode stores nothing.
            if (_input.getMode(switchChannel.SelectedIndex) == modeSelection.SelectedIndex)
                return;
            _input.setMode(switchChannel.SelectedIndex, modeSelection.SelectedIndex);
            if (((TranslateRemoteKeyValuePair<string, int>)modeSelection.SelectedItem).Value == _input.ControllableMode)
            {
                _input.setState(switchChannel.SelectedIndex, stateSwitch.IsToggled);
            }
            UpdateContent();
        }

        private void updateState()
        {
            _input.setState(switchChannel.SelectedIndex, stateSwitch.IsToggled);
        }

        private void InitEvents()
        {
            switchChannel.SelectedIndexChanged += (s, e) =>
            {
                updateChannel();
            };
            modeSelection.SelectedIndexChanged += (s, e) =>
            {
                updateMode();
            };
            stateSwitch.Toggled += (s, e) =>
            {
                updateState();
            };
        }

        /// <summary>
        /// Nothing to store here, because updateState already wrote every toggle as it happened.
        /// </summary>
        public void OnApproveStep()
        {
        }

        public void DisableInputs()
        {
            switchChannel.IsEnabled = false;
            modeSelection.IsEnabled = false;
            stateSwitch.IsEnabled = false;
        }

        public void EnableInputs()
        {
            switchChannel.IsEnabled = true;
            modeSelection.IsEnabled = true;
            stateSwitch.IsEnabled = true;
        }
    }
}
