/*
 * Runs a five-step scene editing wizard inside a popup: a fixed frame holds a title, a scene
 * label, a step caption, a swappable step area and two buttons. The constructor prepares the
 * shared SceneEditorInput, builds the frame, then shows step 1. UpdateContent swaps in a new step
 * view whenever the step number changes. The right button runs ApproveStep, which lets the view
 * and then its input object accept the step before moving on; on the last step it hands the whole
 * input to the callback and closes. The left button goes back a step, or on step 1 closes without
 * storing.
 */
using Rg.Plugins.Popup.Services;
using System;
using BridgeApp.BLE.IR.ControlElements;
using BridgeApp.BLE.IR.ControlElements.SceneEditor;
using BridgeApp.Model;
using BridgeApp.Model.RelationModel;
using BridgeApp.Resources.Values;
using BridgeApp.Resources.Values.Remotes;
using Rg.Plugins.Popup.Pages;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BridgeApp.View.ControlElements.SceneEditor
{
    /// <summary>
    /// Popup page that owns the step counter and the one SceneEditorInput that every step view
    /// reads from and writes to; the step number and the current step view are the state that
    /// changes between clicks.
    /// </summary>
    class SceneEditorDialog : PopupPage
    {
        private String _title = BridgeApp.Resources.Values.Remotes.RemoteStrings.SCENE_EDITOR;
        /// <summary>
        /// Only the initial label text; UpdateContent overwrites it before the label is made
        /// visible on step 2 or later.
        /// </summary>
        private String _sceneName = "Scene 1";
        /// <summary>
        /// Caption template; UpdateContent replaces {x} with the step number, {y} with 5 and {z}
        /// with the step name, so these placeholders must stay in the string.
        /// </summary>
        private String _step = BridgeApp.Resources.Values.Remotes.RemoteStrings.SCENE_EDITOR_STEP + " {x}/{y} - {z}";
        private String _stepName = "Unknown";
        /// <summary>
        /// Current step, kept between 1 and 5 by CancelClicked and ApproveStep; both UpdateContent
        /// and ApproveStep switch on it.
        /// </summary>
        private int _stepNr = 1;

        private ResourceProvider _resProvider;

        private StackLayout _stepContent;

        private Label sceneLabel;
        private Label stepLabel;
        private Button cancelBtn;
        private Button approveBtn;

        /// <summary>
        /// Shared wizard data; each step view is built from one of its step1 to step5 members, so
        /// entered values survive moving back and forward.
        /// </summary>
        private BridgeApp.BLE.IR.ControlElements.SceneEditorInput _input;
        /// <summary>
        /// The step view currently shown in _stepContent; it is replaced on every UpdateContent
        /// call, so it always matches _stepNr.
        /// </summary>
        private ISceneStepDialog _currentStepDialog;
        IControlElementCallback _callback;

        /// <summary>
        /// Handlers are kept in fields so BuildLayout attaches these same delegate instances to the
        /// buttons.
        /// </summary>
        EventHandler approveEvent;
        EventHandler cancelEvent;

        /// <summary>
        /// Passed only to the step 1 view, SceneSelectionStepDialog.
        /// </summary>
        public bool _fromProject;

        public SceneEditorDialog(String title, BridgeApp.BLE.IR.ControlElements.SceneEditorInput input, IControlElementCallback callback,bool fromProject=false)
        {
            _fromProject = fromProject;
            _callback = callback;
            approveEvent = (s, e) => ApproveClicked();
            cancelEvent = (s, e) => CancelClicked();
            _resProvider = ResourceProvider.GetInstance();

            // The input is prepared before any step view is created from it, because UpdateContent
            // builds the step 1 view from _input.step1.
            this._input = input;
            this._input.assignToSummary();
            this._input.updateAfterLoad();

            // BuildLayout must run before UpdateContent, which writes to sceneLabel, stepLabel and
            // both buttons and would hit null references otherwise.
            BuildLayout();

            UpdateContent();
        }

        private void BuildLayout()
        {
            _stepContent = new StackLayout();

            Label titleContent = new Label
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Text = _title,
                FontSize = 16,
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(0,0,0,0)
            };

            sceneLabel = new Label
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Text = _sceneName,
                FontSize = 14,
                Margin = new Thickness(0, 0, 0, 8),
                IsVisible = false
            };

            stepLabel = new Label
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Text = _step,
                FontSize = 16,
                Margin = new Thickness(0, 0, 0, 0)
            };

            // Button text starts empty; UpdateContent sets it to Next or Save.
            approveBtn = new Button
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                BackgroundColor = ResourceProvider.GetInstance().GetColor(BridgeApp.Resources.Values.Colors.AlmostWhite),
                Text = "",
                TextColor = ResourceProvider.GetInstance().GetColor(BridgeApp.Resources.Values.Colors.OBDAVORed),
                FontSize = 16
            };
            approveBtn.Clicked += approveEvent;

            cancelBtn = new Button
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                BackgroundColor = ResourceProvider.GetInstance().GetColor(BridgeApp.Resources.Values.Colors.AlmostWhite),
                Text = "",
                FontSize = 16
            };
            cancelBtn.Clicked += cancelEvent;

            // InputTransparent takes the value of ResourceProvider.Android, so whether the frame
            // itself takes touch input depends on that flag.
            Frame frame = new Frame
            {
                WidthRequest = 200,
                OutlineColor = ResourceProvider.GetInstance().GetColor(BridgeApp.Resources.Values.Colors.FrameShadow),
                BackgroundColor = ResourceProvider.GetInstance().GetColor(BridgeApp.Resources.Values.Colors.AlmostWhite),
                Padding = new Thickness(24, 24, 24, 0),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HasShadow = false,
                InputTransparent = ResourceProvider.Android
            };

            StackLayout content = new StackLayout
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
                Children = {
                    titleContent,
                    sceneLabel,
                    stepLabel,
                    _stepContent,
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Children = {
                            cancelBtn,
                            approveBtn
                        }
                    }
                }
            };

            frame.Content = content;
            this.Content = frame;
        }

        /// <summary>
        /// Left button: on steps 2 to 5 it goes back one step and rebuilds the step view; on step 1
        /// it closes the popup without calling the callback, so edits are not stored.
        /// </summary>
        private void CancelClicked()
        {
            if (_stepNr > 1)
            {
                _stepNr = (_stepNr - 1) >= 1 ? (_stepNr - 1) : _stepNr;
                UpdateContent();
            }
            else
            {
                PopupNavigation.Instance.PopAsync(true);
            }
        }

        private void ApproveClicked()
        {
            ApproveStep();
        }

        /// <summary>
        /// Refreshes everything that depends on _stepNr: scene label, button texts, the step view
        /// and the caption. A new step view is created on every call; for example, going from 2 to
        /// 3 and back to 2 makes a fresh SceneLightingStepDialog from the same _input.step2.
        /// </summary>
        private void UpdateContent()
        {
            if (_stepNr > 1)
            {
                sceneLabel.IsVisible = true;
                // Example: SelectedScene 3 and sceneName "Hall" give the SCENE text followed by "
                // 3 - Hall"; an empty sceneName drops the dash part. step1 must be a
                // SceneStepSelectionInput or the cast throws.
                sceneLabel.Text = SelectorStrings.SCENE + " " + ((SceneStepSelectionInput)_input.step1).SelectedScene + ((((SceneStepSelectionInput)_input.step1).sceneName != "") ? " - " + ((SceneStepSelectionInput)_input.step1).sceneName : "");
                cancelBtn.Text = Strings.PREVIOUS;
            }
            else
                cancelBtn.Text = Strings.Cancel;

            if (_stepNr == 5)
            {
                approveBtn.Text = Strings.Save;
            }
            else
            {
                approveBtn.Text = Strings.NEXT;
            }

            // Each case clears the step area first, so exactly one step view is shown.
            switch (_stepNr)
            {
                case 1:
                    _stepContent.Children.Clear();
                    _currentStepDialog = new SceneSelectionStepDialog((SceneStepSelectionInput)_input.step1,_fromProject);
                    _stepContent.Children.Add(((SceneSelectionStepDialog)_currentStepDialog));
                    _stepName = RemoteStrings.SCENE_EDITOR_STEP_SELECTION;
                    break;
                case 2:
                    _stepContent.Children.Clear();
                    _currentStepDialog = new SceneLightingStepDialog((SceneStepLightingInput)_input.step2);
                    _stepContent.Children.Add(((SceneLightingStepDialog)_currentStepDialog));
                    _stepName = RemoteStrings.SCENE_EDITOR_STEP_LIGHTING;
                    break;
                case 3:
                    _stepContent.Children.Clear();
                    _currentStepDialog = new SceneAdditionalLighingStepDialog((SceneStepAdditionalLightingInput)_input.step3);
                    _stepContent.Children.Add(((SceneAdditionalLighingStepDialog)_currentStepDialog));
                    _stepName = RemoteStrings.SCENE_EDITOR_STEP_ADDITIONAL;
                    break;
                case 4:
                    _stepContent.Children.Clear();
                    _currentStepDialog = new SceneDaliSwitchStepDialog((SceneStepDaliSwitchInput)_input.step4);
                    _stepContent.Children.Add(((SceneDaliSwitchStepDialog)_currentStepDialog));
                    _stepName = RemoteStrings.SCENE_EDITOR_STEP_SWITCHES;
                    break;
                case 5:
                    _stepContent.Children.Clear();
                    _currentStepDialog = new SceneSummaryStepDialog((SceneStepSummaryInput)_input.step5);
                    _stepContent.Children.Add(((SceneSummaryStepDialog)_currentStepDialog));
                    _stepName = RemoteStrings.SCENE_EDITOR_STEP_SUMMARY;
                    break;
            }

            // Example: on step 2 this gives the step prefix followed by " 2/5 - " and the lighting
            // step name.
            stepLabel.Text = _step.Replace("{x}", _stepNr.ToString()).Replace("{y}", "5").Replace("{z}", _stepName);

        }

        /// <summary>
        /// Right button: both buttons and the step view's inputs are disabled while the step is
        /// accepted, so a second click cannot start the async work again. The view's OnApproveStep
        /// runs before the input's OnAcceptStep.
        /// </summary>
        private async void ApproveStep()
        {
            cancelBtn.IsEnabled = false;
            approveBtn.IsEnabled = false;

            _currentStepDialog.DisableInputs();

            _currentStepDialog.OnApproveStep();
            switch (_stepNr)
            {
                case 1:
                    await _input.step1.OnAcceptStep();
                    break;
                case 2:
                    await _input.step2.OnAcceptStep();
                    break;
                case 3:
                    await _input.step3.OnAcceptStep();
                    break;
                case 4:
                    await _input.step4.OnAcceptStep();
                    break;
                case 5:
                    await _input.step5.OnAcceptStep();
                    break;
            }
            // Steps 1 to 4 advance and rebuild. Step 5 first passes the filled input to the
            // callback and then closes the popup.
            if (_stepNr < 5)
            {
                _stepNr = (_stepNr + 1) <= 5 ? (_stepNr + 1) : _stepNr;
                UpdateContent();
            }else
            {
                _callback.StoreInput(_input);
                PopupNavigation.Instance.PopAsync(true);
            }

            cancelBtn.IsEnabled = true;
            approveBtn.IsEnabled = true;

            // After an advance, _currentStepDialog is already the new view, so this enables the
            // new step's inputs; the old view has been removed from the layout.
            _currentStepDialog.EnableInputs();
        }

        /// <summary>
        /// Returning false keeps the popup open when the area outside it is tapped, so it closes
        /// only through Cancel on step 1 or Save on step 5.
        /// </summary>
        protected override bool OnBackgroundClicked()
        {
            return false;
        }
    }
}
