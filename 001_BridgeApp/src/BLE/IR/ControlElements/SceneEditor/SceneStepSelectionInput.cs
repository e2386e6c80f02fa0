/*
 * Chooses which scene the editor works on and keeps a name for each scene. SelectedScene caps the
 * choice at the selector's maximum and raises _sceneChangeHandler. OnAcceptStep unlocks the device
 * and sends the chosen scene through sceneSelector. LoadScene and StoreScene move a scene's name
 * between sceneNames and the edited sceneName.
 */
using BridgeApp.Utils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BridgeApp.BLE.IR.ControlElements.SceneEditor
{
    internal class SceneStepSelectionInput : ISceneStep
    {
        [Newtonsoft.Json.JsonProperty]
        public int _selectedScene;
        [Newtonsoft.Json.JsonProperty]
        public int _selectedPushButton;
        [Newtonsoft.Json.JsonProperty]
        public Dictionary<int, string> sceneNames;

        [Newtonsoft.Json.JsonProperty]
        private IRemoteControls _remote;
        [Newtonsoft.Json.JsonProperty]
        public CommandDescriptor sceneSelector;
        [Newtonsoft.Json.JsonProperty]
        public string sceneName = "";

        [Newtonsoft.Json.JsonIgnore]
        public EventHandler _sceneChangeHandler;

        /// <summary>
        /// Only the upper bound is capped; with range.max 16, setting 20 stores 16.
        /// _sceneChangeHandler must be assigned before any set, as it is invoked without a null
        /// check.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public int SelectedScene
        {
            get => _selectedScene;
            set
            {
                if (value > sceneSelector.range.max) _selectedScene = sceneSelector.range.max;
                else _selectedScene = value;

                _sceneChangeHandler.Invoke(this, new EventArgs());
            }
        }

        public SceneStepSelectionInput(IRemoteControls remote, CommandDescriptor loadScenes)
        {
            _remote = remote;
            sceneSelector = loadScenes;
            sceneNames = new Dictionary<int, string>();
        }

        /// <summary>
        /// The device is unlocked here, before the scene is chosen; SceneStepSummaryInput locks it
        /// again after storing.
        /// </summary>
        public async Task OnAcceptStep()
        {
            await CommandManager.Instance.UnlockDevice(_remote);
            await CommandManager.Instance.SendValueCommand(_remote, sceneSelector, _selectedScene);
            await Task.Delay(_remote.DelayCommandFinishShort);
        }

        /// <summary>
        /// Returns an empty string for a scene with no saved name.
        /// </summary>
        public string GetSceneName(int scene)
        {
            return sceneNames.ContainsKey(scene) ? sceneNames[scene] : "";
        }
        public void LoadScene(int scene)
        {
            if (sceneNames.ContainsKey(scene))
            {
                sceneName = sceneNames[scene];
            }
            else
            {
                sceneName = "";
            }
        }

        public void StoreScene(int scene)
        {
            sceneNames[scene] = sceneName;
        }
    }
}
