/*
 * One scene editor step: OnAcceptStep sends its commands, and LoadScene and StoreScene exchange
 * per-scene state.
 */
using System.Threading.Tasks;

namespace BridgeApp.BLE.IR.ControlElements.SceneEditor
{
    internal interface ISceneStep
    {
        Task OnAcceptStep();
        void LoadScene(int scene);
        void StoreScene(int scene);
    }
}
