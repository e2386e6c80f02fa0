using System.Collections.Generic;
using Xamarin.Forms;

namespace BridgeApp.View.Controls
{
    /// <summary>
    /// Bar at the bottom of a page holding its BottomBarItems side by side
    /// </summary>
    public class BottomBar : StackLayout
    {
        public BottomBar()
        {
            Orientation = StackOrientation.Horizontal;
            HorizontalOptions = LayoutOptions.FillAndExpand;
            Spacing = 0;
        }

        public void AddItem(BottomBarItem item)
        {
            item.HorizontalOptions = LayoutOptions.FillAndExpand;
            Children.Add(item);
        }

        public void AddItems(List<BottomBarItem> items)
        {
            foreach (var item in items)
            {
                AddItem(item);
            }
        }
    }
}
