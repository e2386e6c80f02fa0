/*
 * Wraps an Action so that a tap can run it through the parameterless OnTap.
 */
using System;

namespace BridgeApp.View.Controls
{
    public class OnTapListener : IOnTapListener
    {

        private Action<Func<string, object>> _action;
        private Action _method;

        public OnTapListener(Action method) 
        { 

            this._method = method;
        }

        

        public void OnTap()
        {
            // If null was passed to the constructor, this call does nothing.
            _method?.Invoke();
        }

        public void OnTap(Func<string,object> method)
        {
            _action?.Invoke(method);
        }

     
    }
}
