/*
 * Group-heading row: 30 above, 10 below and a 60-unit cell height set apart the entry that starts
 * a group.
 */
using BridgeApp.Resources.Values;
using Xamarin.Forms;

namespace BridgeApp.View.ItemTemplates
{
    class RemoteControlGroupItemTemplate : RemoteControlItemTemplate, IValueConverter
    {
        public RemoteControlGroupItemTemplate() : base()
        {
            padding = new Thickness(0, 30, 0, 10);
            vheight = 60;

        }
    }
}
