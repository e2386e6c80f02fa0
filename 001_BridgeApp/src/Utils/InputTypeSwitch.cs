using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BridgeApp.Utils
{
    public class InputTypeSwitch<H>
    {
        /* Defines a Custom SwitchAction which takes IInputType-based Input and any kind of Result-Input **/
        public delegate Task<bool> SwitchAction<IInputType>(IInputType input, H r);

        private Dictionary<Type, SwitchAction<object>> matches = new Dictionary<Type, SwitchAction<object>>();

        /* Let InputTypeSwitch match with an SwitchAction to IInputType and any kind of Result Input **/
        public InputTypeSwitch<H> Case<T>(SwitchAction<T> action)
        {
            matches.Add(typeof(T), (x, r) => action.Invoke((T)x, r));
            return this;
        }

        /* Switch for a matched SwitchAction of Input Type and Result Input **/
        public async Task<bool> Switch(object x, H r)
        {
            await matches[x.GetType()](x, r);

            return true;
        }
    }
}
