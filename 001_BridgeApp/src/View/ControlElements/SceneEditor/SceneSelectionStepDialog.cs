/*
 * Lets the user pick a push-button type and a scene number for a scene step, and writes each
 * choice straight into the shared SceneStepSelectionInput. The push-button picker's selected entry
 * carries an inclusive scene range, and UpdateScenePicker refills the scene picker with the fixed
 * scenes that fall inside that range, reselecting the stored scene when it is still in range. The
 * constructor must run BuildLayout, then UpdateContent, then InitEvents, because the filter reads
 * the push-button picker's selected item. Picking a scene loads that scene's name into the name
 * entry, and edits to the entry are copied back to the input.
 */
using BridgeApp.BLE.IR.ControlElements.SceneEditor;
using BridgeApp.Resources.Values.Remotes;
using BridgeApp.Utils;
using BridgeApp.View.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace BridgeApp.View.ControlElements.SceneEditor {
    class SceneSelectionStepDialog :StackLayout, ISceneStepDialog {


        /// <summary>
        /// Filtered copy of availableScenes that is bound to the scene picker; it is cleared and
        /// refilled in place, so the picker's ItemsSource reference stays the same.
        /// </summary>
        private ObservableCollectionFast<KeyValuePair<string, int>> possibleScenes;

        private Picker pushButtons;
        private Picker sceneSelection;

        private SceneStepSelectionInput _input;
        /// <summary>
        /// Kept as one delegate instance so it can be detached and reattached by reference; a fresh
        /// lambda would not match on removal.
        /// </summary>
        private EventHandler sceneEvent;

        private StyleableEntry customScenenName;

        private bool _fromProject;

        /// <summary>
        /// Inclusive bounds on scene numbers; the one-argument form allows exactly one scene.
        /// </summary>
        private class SceneRange {
            public int min;
            public int max;

            public SceneRange(int min, int max) {
                this.min = min;
                this.max = max;
            }

            public SceneRange(int value) {
                this.min = value;
                this.max = value;
            }
        }

        /// <summary>
        /// The position in this list is what _input._selectedPushButton stores, so reordering
        /// entries changes which type a saved index means; for example, index 4 allows scenes 5 to
        /// 8 and index 5 allows only scene 13.
        /// </summary>
        private List<TranslateSelectorKeyValuePair<string, SceneRange>> pushButtonList = new List<TranslateSelectorKeyValuePair<string, SceneRange>>() {
            new TranslateSelectorKeyValuePair<string, SceneRange>(new KeyValuePair<string, SceneRange>( "PUSH_BUTTON_NONE", new SceneRange( 1, 15) )),
            new TranslateSelectorKeyValuePair<string, SceneRange>(new KeyValuePair<string, SceneRange>( "PUSH_BUTTON_230_V", new SceneRange(1, 4)  )),
            new TranslateSelectorKeyValuePair<string, SceneRange>(new KeyValuePair<string, SceneRange>( "PUSH_BUTTON_x8_ELC", new SceneRange(1, 4)  )),
            new TranslateSelectorKeyValuePair<string, SceneRange>(new KeyValuePair<string, SceneRange>( "PUSH_BUTTON_x8_TW_ELC", new SceneRange(1, 4)  )),
            new TranslateSelectorKeyValuePair<string, SceneRange>(new KeyValuePair<string, SceneRange>( "PUSH_BUTTON_x8_CLASSROOM_ELC", new SceneRange(5, 8)  )  ),
            new TranslateSelectorKeyValuePair<string, SceneRange>(new KeyValuePair<string, SceneRange>( "PUSH_BUTTON_x4_PATIENT_ROOM_ELC", new SceneRange(13)  )  ),
            new TranslateSelectorKeyValuePair<string, SceneRange>(new KeyValuePair<string, SceneRange>( "PUSH_BUTTON_x8_PATIENT_ROOM_ELC", new SceneRange(9, 12)  )  ),
        };

        /// <summary>
        /// Master list of scenes 1 to 15; each key is the display text and each value is the scene
        /// number stored in the input.
        /// </summary>
        private List<KeyValuePair<string, int>> availableScenes = new List<KeyValuePair<string, int>>() {
            new KeyValuePair<string, int>( SelectorStrings.SCENE + " 1", 1 ),
            new KeyValuePair<string, int>( SelectorStrings.SCENE + " 2", 2 ),
            new KeyValuePair<string, int>( SelectorStrings.SCENE + " 3", 3 ),
            new KeyValuePair<string, int>( SelectorStrings.SCENE + " 4", 4 ),
            new KeyValuePair<string, int>( SelectorStrings.SCENE + " 5", 5 ),
            new KeyValuePair<string, int>( SelectorStrings.SCENE + " 6", 6 ),
            new KeyValuePair<string, int>( SelectorStrings.SCENE + " 7", 7 ),
            new KeyValuePair<string, int>( SelectorStrings.SCENE + " 8", 8 ),
            new KeyValuePair<string, int>( SelectorStrings.SCENE + " 9", 9 ),
            new KeyValuePair<string, int>( SelectorStrings.SCENE + " 10", 10 ),
            new KeyValuePair<string, int>( SelectorStrings.SCENE + " 11", 11 ),
            new KeyValuePair<string, int>( SelectorStrings.SCENE + " 12", 12 ),
            new KeyValuePair<string, int>( SelectorStrings.SCENE + " 13", 13 ),
            new KeyValuePair<string, int>( SelectorStrings.SCENE + " 14", 14 ),
            new KeyValuePair<string, int>( SelectorStrings.SCENE + " 15", 15 ),
        };


        public SceneSelectionStepDialog(SceneStepSelectionInput input, bool fromProject = false) {
            _fromProject = fromProject;

            this._input = input;
            // Starts with every scene; UpdateContent narrows it to the selected push-button range
            // right after the layout exists.
            possibleScenes = new ObservableCollectionFast<KeyValuePair<string, int>>(availableScenes);

            this.sceneEvent = new EventHandler((object s, EventArgs e) =>
            {
                SceneChanged();
            });

            BuildLayout();
            UpdateContent();
            InitEvents();
        }

        private void BuildLayout() {
            this.pushButtons = new Picker();


            pushButtons.ItemsSource = pushButtonList;
            pushButtons.ItemDisplayBinding = new Binding("GetTranslatedKey"); //Make Bindings work
            // Restores the saved type; the index must address an entry here, since
            // UpdateScenePicker casts SelectedItem without a null check.
            pushButtons.SelectedIndex = _input._selectedPushButton;

            this.sceneSelection = new Picker();

            sceneSelection.ItemsSource = possibleScenes;
            sceneSelection.ItemDisplayBinding = new Binding("Key"); //Make Bindings work
            sceneSelection.SelectedIndex = 0;

            // The name row exists even when hidden, so the entry is still filled and wired when
            // _fromProject is false.
            StackLayout customSceneNameLayout = new StackLayout() {
                IsVisible = _fromProject,
                Children = {
                    new Label() { Text = RemoteStrings.SCENE_EDITOR_SCENE_NAME, FontSize = 14 },
                    (customScenenName = new StyleableEntry() { Placeholder = RemoteStrings.SCENE_EDITOR_SCENE_NAME_PLACEHOLDER, FontSize = 14, Mode = StyleableEntry.StyleMode.Red })
                }
            };

            if(_input.sceneName != "") {
                customScenenName.Text = _input.sceneName;
            }

            this.Children.Add(pushButtons);
            this.Children.Add(sceneSelection);
            this.Children.Add(customSceneNameLayout);
        }

        private void UpdateContent() {
            UpdateScenePicker();
        }

        private void InitEvents() {

            this.pushButtons.SelectedIndexChanged += new EventHandler((object s, EventArgs e) =>{
                PushButtonChanged();
            });

            // Removing first keeps the handler attached only once, because UpdateScenePicker
            // already attached it during UpdateContent.
            this.sceneSelection.SelectedIndexChanged -= this.sceneEvent;
            this.sceneSelection.SelectedIndexChanged += this.sceneEvent;

            this.customScenenName.TextChanged += new EventHandler<TextChangedEventArgs>(
                (object s, TextChangedEventArgs e) => {
                    SceneNameChanged();
                }
                );
        }

        private void UpdateScenePicker() {
            // Detached while the list is cleared and refilled, so index changes caused by swapping
            // the items do not reach SceneChanged and overwrite the stored scene.
            this.sceneSelection.SelectedIndexChanged -= this.sceneEvent;

            SceneRange pushButton = ((TranslateSelectorKeyValuePair<string, SceneRange>)pushButtons.SelectedItem).storedPair.Value;
            possibleScenes.Clear();

            possibleScenes.AddRange(availableScenes.Where(x => (x.Value <= pushButton.max && x.Value >= pushButton.min)).ToList());

            // Falls back to the first scene in range when the stored scene lies outside it; stored
            // scene 6 with range 5..8 gives the list 5,6,7,8 and idx 1, while range 9..12 gives
            // idx 0, which is scene 9.
            int idx = 0;
            for (int i = 0; i < possibleScenes.Count; i++) {

                if(possibleScenes[i].Value == this._input.SelectedScene) {
                    idx = i;
                }
            }

            // Reattached before the index is set, so that when the index actually changes,
            // SceneChanged stores the scene now shown.
            this.sceneSelection.SelectedIndexChanged += this.sceneEvent;
            this.sceneSelection.SelectedIndex = idx;
        }

        private void PushButtonChanged() {
            // Saves the type before refiltering, so the stored index and the visible scene list
            // match.
            _input._selectedPushButton = pushButtons.SelectedIndex;
            UpdateScenePicker();
        }

        private void SceneChanged() {
            _input.SelectedScene = ((KeyValuePair<string, int>)sceneSelection.SelectedItem).Value;
            // Replaces any typed name with the name stored for the new scene; once InitEvents has
            // run, this also raises TextChanged and so reaches SceneNameChanged.
            customScenenName.Text = _input.GetSceneName(_input.SelectedScene);
        }

        private void SceneNameChanged() {
            _input.sceneName = customScenenName.Text;
        }

        public void OnApproveStep() {

        }

        public void DisableInputs() {
            this.pushButtons.IsEnabled = false;
            this.sceneSelection.IsEnabled = false;
            this.customScenenName.IsEnabled = false;
        }

        public void EnableInputs() {
            this.pushButtons.IsEnabled = true;
            this.sceneSelection.IsEnabled = true;
            this.customScenenName.IsEnabled = true;
        }
    }
}
