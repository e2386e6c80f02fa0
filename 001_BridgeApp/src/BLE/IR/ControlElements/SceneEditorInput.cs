/*
 * Builds a five-step scene editor from descriptor fields that callers fill in. InitSteps turns
 * those fields into selection, lighting, additional-lighting, DALI-switch and summary steps, and
 * every step gets the same remote. updateAfterLoad connects the events of step1 and step5 back to
 * SceneChanged and SaveScene. Those two methods then read the scene currently selected in step1
 * and either load that scene into the steps or store it from them. The steps share state: the
 * summary keeps references to steps 2–4 and to step1's selected scene.
 */
using BridgeApp.BLE.IR.ControlElements.SceneEditor;
using Newtonsoft.Json;
using Syncfusion.Pdf;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace BridgeApp.BLE.IR.ControlElements
{
    class SceneEditorInput : IInputType
    {
        [JsonProperty]
        private Mode _mode;
        [JsonProperty]
        private string _commandName;

        /// <summary>
        /// This field is private and has no JsonProperty, so Json.NET leaves it out. The remote
        /// comes only from the constructor.
        /// </summary>
        private IRemoteControls _remote;
        public ISceneStep step1, step2, step3, step4, step5;
        public CommandDescriptor loadScene;
        public Dictionary<int, CommandDescriptor> lightPowers;
        public Dictionary<int, CommandDescriptor> cctValues;
        public CommandDescriptor lightMapping;
        public Dictionary<int, CommandDescriptor> daliOverwriteValues;
        public CommandDescriptor daliMapping;
        public CommandDescriptor daliOn;
        public CommandDescriptor daliOff;
        public CommandDescriptor switchMode;
        public CommandDescriptor saveScene;

        public bool Save { get; set; } = true;

        public SceneEditorInput(string name, IRemoteControls remote, Mode mode)
        {
            _commandName = name;
            _mode = mode;
            _remote = remote;
        }

        /// <summary>
        /// Call this only after assigning loadScene, lightPowers, cctValues, lightMapping, the DALI
        /// fields, switchMode and saveScene, because their current values go into the step
        /// constructors. step1 must be built before step5, since the summary reads step1's
        /// _selectedScene at construction time.
        /// </summary>
        public void InitSteps()
        {
            step1 = new SceneStepSelectionInput(_remote, loadScene);
            step2 = new SceneStepLightingInput(_remote, lightPowers, cctValues, lightMapping);
            step3 = new SceneStepAdditionalLightingInput(_remote, daliOverwriteValues, daliMapping);
            step4 = new SceneStepDaliSwitchInput(_remote, daliOn, daliOff, switchMode);
            step5 = new SceneStepSummaryInput(_remote, saveScene, ((SceneStepSelectionInput)step1)._selectedScene, step2, step3, step4);
        }

        /// <summary>
        /// Points the summary back at whatever objects step2–step4 hold now. This keeps it in line
        /// if those fields have been reassigned since InitSteps.
        /// </summary>
        public void assignToSummary()
        {
            ((SceneStepSummaryInput)step5)._stepLighting = step2;
            ((SceneStepSummaryInput)step5)._stepAddionalLighting = step3;
            ((SceneStepSummaryInput)step5)._stepSwitches = step4;
        }
        
        /// <summary>
        /// Both lambdas capture this editor, so when step1 raises its event all steps reload, and
        /// when the summary raises its event all steps store.
        /// </summary>
        public void updateAfterLoad()
        {
            ((SceneStepSelectionInput)step1)._sceneChangeHandler = new EventHandler((s, e) => { SceneChanged(); });
            ((SceneStepSummaryInput)step5)._sceneStoreHandler = new EventHandler((s, e) => { SaveScene(); });
        }

        [JsonIgnore]
        public Mode Mode
        {
            get
            {
                return _mode;
            }
        }

        [JsonIgnore]
        public string commandName
        {
            get { return _commandName; }
        }

        public bool NewGroup { get; set; }
        public bool HasControlChannels { get; set; }
        public bool NotDuringProgramming { get; set; }

        /// <summary>
        /// The editor exposes no single descriptor, selection or selector. All three methods return
        /// null and leave the work to the steps.
        /// </summary>
        public CommandDescriptor CommandDescriptor()
        {
            return null;
        }

        public List<Tuple<CommandDescriptor, CommandDescriptor>> GetSelected()
        {
            return null;
        }

        /// <summary>
        /// The selected scene is read again for each call. step5 is not reloaded here.
        /// </summary>
        public void SceneChanged()
        {
            step1.LoadScene(((SceneStepSelectionInput)step1)._selectedScene);
            step2.LoadScene(((SceneStepSelectionInput)step1)._selectedScene);
            step3.LoadScene(((SceneStepSelectionInput)step1)._selectedScene);
            step4.LoadScene(((SceneStepSelectionInput)step1)._selectedScene);
        }

        /// <summary>
        /// Stores the selected scene through all five steps in order, with the summary last.
        /// </summary>
        public void SaveScene()
        {
            step1.StoreScene(((SceneStepSelectionInput)step1)._selectedScene);
            step2.StoreScene(((SceneStepSelectionInput)step1)._selectedScene);
            step3.StoreScene(((SceneStepSelectionInput)step1)._selectedScene);
            step4.StoreScene(((SceneStepSelectionInput)step1)._selectedScene);
            step5.StoreScene(((SceneStepSelectionInput)step1)._selectedScene);
        }

        public Selector Selector()
        {
            return null;
        }
    }
}
