/*
 * Stores the edited scene on the device. OnAcceptStep raises _sceneStoreHandler, sends the store
 * command with the scene number, waits the long delay and then locks the device, closing the
 * unlock done by SceneStepSelectionInput. The step references it holds are not serialized.
 */
using BridgeApp.Utils;
using System;
using System.Threading.Tasks;

namespace BridgeApp.BLE.IR.ControlElements.SceneEditor
{
    internal class SceneStepSummaryInput : ISceneStep
    {
        [Newtonsoft.Json.JsonIgnore]
        public ISceneStep _stepLighting;
        [Newtonsoft.Json.JsonIgnore]
        public ISceneStep _stepAddionalLighting;
        [Newtonsoft.Json.JsonIgnore]
        public ISceneStep _stepSwitches;
        [Newtonsoft.Json.JsonProperty]
        public CommandDescriptor _storeScene;
        [Newtonsoft.Json.JsonProperty]
        private IRemoteControls _remote;
        [Newtonsoft.Json.JsonProperty]
        private int _selectedScene;

        [Newtonsoft.Json.JsonIgnore]
        public EventHandler _sceneStoreHandler;

        public SceneStepSummaryInput(IRemoteControls remote, CommandDescriptor storeScene, int sceneNumber, ISceneStep stepLighting, ISceneStep stepAdditionalLighting, ISceneStep stepSwitches)
        {
            _remote = remote;
            _storeScene = storeScene;
            _selectedScene = sceneNumber;
            _stepLighting = stepLighting;
            _stepAddionalLighting = stepAdditionalLighting;
            _stepSwitches = stepSwitches;
        }

        public void LoadScene(int scene)
        {
        }

        /// <summary>
        /// _sceneStoreHandler must be set, as it is invoked without a null check, and it runs
        /// before the store command is sent.
        /// </summary>
        public async Task OnAcceptStep()
        {
            _sceneStoreHandler.Invoke(this, new EventArgs());
            await CommandManager.Instance.SendValueCommand(_remote, _storeScene, _selectedScene);
            await Task.Delay(_remote.DelayCommandFinishLong);
            await CommandManager.Instance.LockDevice(_remote);
        }

        /// <summary>
        /// Only records which scene number OnAcceptStep will store; LoadScene has nothing to
        /// restore.
        /// </summary>
        public void StoreScene(int scene)
        {
            _selectedScene = scene;
        }
    }
}
