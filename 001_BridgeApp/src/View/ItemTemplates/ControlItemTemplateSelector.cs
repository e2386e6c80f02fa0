/*
 * Picks one of four prebuilt remote-control row templates for each dictionary entry. NewGroup
 * selects the taller group-heading layout, and NotDuringProgramming selects the variant that greys
 * out while multi-programming runs.
 */
using System.Collections.Generic;
using BridgeApp.BLE.IR.ControlElements;

using Xamarin.Forms;


namespace BridgeApp.View.ItemTemplates
{
    class ControlItemTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// The same four instances are returned on every call, so the list sees a fixed set of
        /// templates.
        /// </summary>
        RemoteControlItemTemplate controlEntry = new RemoteControlItemTemplate();
        RemoteControlItemTemplateDisable controlEntryDisable = new RemoteControlItemTemplateDisable();

        RemoteControlGroupItemTemplate controlGroupEntry = new RemoteControlGroupItemTemplate();
        RemoteControlGroupItemTemplateDisable controlGroupEntryDisable = new RemoteControlGroupItemTemplateDisable();

        /// <summary>
        /// These templates do not build themselves on construction, so BuildTemplate must run here;
        /// otherwise GetTemplate would return an empty DataTemplate.
        /// </summary>
        public ControlItemTemplateSelector()
        {
            controlEntry.BuildTemplate();
            controlEntryDisable.BuildTemplate();

            controlGroupEntry.BuildTemplate();
            controlGroupEntryDisable.BuildTemplate();
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Items must be KeyValuePair<string, IInputType> entries; any other item type makes
            // the cast throw.
            var inp = (KeyValuePair<string, IInputType>)item;

            if (inp.Value.NewGroup)
            {
                if(!inp.Value.NotDuringProgramming)
                    return controlGroupEntry.GetTemplate();
                else
                    return controlGroupEntryDisable.GetTemplate();
            }
            else
            {  
                if (!inp.Value.NotDuringProgramming)
                    return controlEntry.GetTemplate();
                else
                    return controlEntryDisable.GetTemplate();
            }
            

        }
    }
}
