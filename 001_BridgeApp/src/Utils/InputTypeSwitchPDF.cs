using Syncfusion.Pdf.Graphics;
using System;
using System.Collections.Generic;

namespace BridgeApp.Utils
{
    public class InputTypeSwitchPDF
    {
        /* Defines a Custom SwitchAction which takes IInputType-based Input and returns a PdfTemplate **/
        public delegate PdfTemplate SwitchAction<IInputType>(IInputType input);

        private Dictionary<Type, SwitchAction<object>> matches = new Dictionary<Type, SwitchAction<object>>();

        /* Let InputTypeSwitch match with an SwitchAction to PdfTemplate **/
        public InputTypeSwitchPDF Case<T>(SwitchAction<T> action)
        {
            matches.Add(typeof(T), x => action.Invoke((T)x));
            return this;
        }

        /* Switch for a matched SwitchAction of PdfTemplate **/
        public PdfTemplate Switch(object x)
        {
            return matches[x.GetType()](x);
        }
    }
}
