/*
 * Receives an IInputType from control elements, either as a selection or to store.
 */
using BridgeApp.BLE.IR.ControlElements;


namespace BridgeApp.View.ControlElements
{
    interface IControlElementCallback
    {
        void SelectionMade(IInputType input);
        void StoreInput(IInputType input);
    }
}
