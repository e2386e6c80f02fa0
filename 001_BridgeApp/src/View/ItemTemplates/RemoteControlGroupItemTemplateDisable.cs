/*
 * Group-heading counterpart of the disabled remote-control row. It keeps the group's padding and
 * 60-unit height, and while CommandManager.Instance.MultiProgramm is true it greys the name and
 * whitens the row; the triggers undo this when the flag turns false.
 */
using BridgeApp.Resources.Values;
using Xamarin.Forms;

namespace BridgeApp.View.ItemTemplates
{
    class RemoteControlGroupItemTemplateDisable : RemoteControlGroupItemTemplate, IValueConverter
    {
        public RemoteControlGroupItemTemplateDisable() : base()
        {
        }

        public override void InsertBindings(Label lblName, StackLayout item, ViewCell vCell)
        {
            var trigger = new DataTrigger(typeof(Label));
            // Bound to the shared command manager instead of the row item, so all such rows change
            // together when programming starts or stops.
            trigger.Binding = new Binding(path: "MultiProgramm", source: BLE.CommandManager.Instance);
            trigger.Value = true;
            trigger.Setters.Add(new Setter
            {
                Property = Label.TextColorProperty,
                Value = _resProvider.GetColor(Colors.LightGray)
            });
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
