/*
 * Remote-control row variant that reacts to CommandManager.Instance.MultiProgramm. While it is
 * true, the name turns light gray and the row background white; when it goes false, the triggers
 * restore the normal values.
 */
using BridgeApp.Resources.Values;
using Xamarin.Forms;

namespace BridgeApp.View.ItemTemplates
{
    class RemoteControlItemTemplateDisable : RemoteControlItemTemplate, IValueConverter
    {
        public RemoteControlItemTemplateDisable() : base()
        { 
        }

        public override void InsertBindings(Label lblName, StackLayout item, ViewCell vCell)
        {
            var trigger = new DataTrigger(typeof(Label));
            // The explicit source makes the trigger follow the shared command manager rather than
            // the row's own binding context.
            trigger.Binding = new Binding(path: "MultiProgramm", source: BLE.CommandManager.Instance);
            trigger.Value = true;
            trigger.Setters.Add(new Setter
            {
                Property = Label.TextColorProperty,
                Value = _resProvider.GetColor(Colors.LightGray)
            });
            // Runs for every created cell, so each label gets its own trigger instance.
            lblName.Triggers.Add(trigger);

            var triggerItem = new DataTrigger(typeof(StackLayout));
            triggerItem.Binding = new Binding(path: "MultiProgramm", source: BLE.CommandManager.Instance);
            triggerItem.Value = true;
            triggerItem.Setters.Add(new Setter
            {
                Property = StackLayout.BackgroundColorProperty,
                Value = _resProvider.GetColor(Colors.SolidWhite)
            });
            item.Triggers.Add(triggerItem);
        }
    }
}
