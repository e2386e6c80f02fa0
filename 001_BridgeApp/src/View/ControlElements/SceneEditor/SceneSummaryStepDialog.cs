/*
 * Shows a read-only summary of the scene being edited, built once in the constructor from the
 * three step inputs held by SceneStepSummaryInput. Each of the lighting, additional lighting and
 * switch sections gets a heading, a short red rule, and one label per entry returned by that
 * step's GetChannelSummaries, keyed by channel number. The layout is never rebuilt, so later
 * changes to the inputs do not appear unless a new dialog is created.
 */
using BridgeApp.BLE.IR.ControlElements.SceneEditor;
using BridgeApp.Resources.Values;
using BridgeApp.Resources.Values.Remotes;
using BridgeApp.Utils;
using BridgeApp.View.Controls;
using System.Collections.Generic;
using Xamarin.Forms;

namespace BridgeApp.View.ControlElements.SceneEditor {
    class SceneSummaryStepDialog : ScrollView, ISceneStepDialog {

        SceneStepSummaryInput _input;

        public SceneSummaryStepDialog(SceneStepSummaryInput input) {
            _input = input;
            BuildLayout();
           
        }

        public void DisableInputs() {
            
        }

        public void EnableInputs() {
          
        }

        public void OnApproveStep() {
            
        }

        /// <summary>
        /// The summary stack becomes the ScrollView's content, so long channel lists scroll instead
        /// of being cut off.
        /// </summary>
        private void BuildLayout() {

            StackLayout summary = new StackLayout() { };

            summary.Children.Add(new Label() { FontSize = 16, Text = RemoteStrings.SCENE_EDITOR_STEP_LIGHTING, Margin = new Thickness(0,10,0,0) }); // Step Lighting

            //Create line
            summary.Children.Add(new BoxView() {
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.Start,
                WidthRequest = 70,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = ResourceProvider.GetInstance().GetColor(Colors.OBDAVORed)
            });
        
            StackLayout lightingStepLayout = new StackLayout() { };

            // The cast requires _stepLighting to hold a SceneStepLightingInput, or it throws
            // InvalidCastException; a pair with key 3 yields the CHANNEL string followed by " 3: "
            // and that channel's summary text.
            foreach (KeyValuePair<int, string> kvp in ((SceneStepLightingInput)_input._stepLighting).GetChannelSummaries()) {
                lightingStepLayout.Children.Add(new Label() { FontSize = 14, Text = SelectorStrings.CHANNEL + " " + kvp.Key + ": " + kvp.Value });
            }

            summary.Children.Add(lightingStepLayout);

            summary.Children.Add(new Label() { FontSize = 16, Text = RemoteStrings.SCENE_EDITOR_STEP_ADDITIONAL, Margin = new Thickness(0, 10, 0, 0) });// Step Additional
            
            //Create line
            summary.Children.Add(new BoxView() {
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.Start,
                WidthRequest = 70,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = ResourceProvider.GetInstance().GetColor(Colors.OBDAVORed)
            });

            StackLayout additionalLightingStepLayout = new StackLayout() { };

            // Same pattern with the DALI channel prefix; the cast here and in the other two
            // sections fixes the concrete input type each step field must hold.
            foreach (KeyValuePair<int, string> kvp in ((SceneStepAdditionalLightingInput)_input._stepAddionalLighting).GetChannelSummaries()) {
                additionalLightingStepLayout.Children.Add(new Label() { FontSize = 14, Text = SelectorStrings.DALI_CHANNEL + " " + kvp.Key + ": " + kvp.Value });
            }

            summary.Children.Add(additionalLightingStepLayout);

            summary.Children.Add(new Label() { FontSize = 16, Text = RemoteStrings.SCENE_EDITOR_STEP_SWITCHES, Margin = new Thickness(0, 10, 0, 0) }); //Step Switching
            //Create line
            summary.Children.Add(new BoxView() {
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.Start,
                WidthRequest = 70,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = ResourceProvider.GetInstance().GetColor(Colors.OBDAVORed)
            });

            StackLayout switchStepLayout = new StackLayout() { };

            // Switch entries use the switch-channel prefix but are built the same way, one label
            // per summary pair.
            foreach (KeyValuePair<int, string> kvp in ((SceneStepDaliSwitchInput)_input._stepSwitches).GetChannelSummaries()) {
                switchStepLayout.Children.Add(new Label() { FontSize = 14, Text = SelectorStrings.SWITCH_CHANNEL + " " + kvp.Key + ": " + kvp.Value });
            }

            summary.Children.Add(switchStepLayout);


            this.Content = summary;
        }
    }
}
