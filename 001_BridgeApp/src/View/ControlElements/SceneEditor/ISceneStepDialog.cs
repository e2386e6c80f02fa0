/*
 * Lets a scene step dialog approve its step and turn inputs off or on.
 */
using BridgeApp.Model;

namespace BridgeApp.View.ControlElements.SceneEditor
{
    interface ISceneStepDialog
    {
        void OnApproveStep();
        void DisableInputs();
        void EnableInputs();
    }
}
