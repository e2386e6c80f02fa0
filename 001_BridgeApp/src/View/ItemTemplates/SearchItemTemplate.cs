/*
 * Builds the list cell for search results, where each cell stacks a device title above a smaller
 * order number, both filled by binding to the row's item.
 */
using BridgeApp.Model;
using BridgeApp.Resources.Values;
using BridgeApp.View.Controls;
using FFImageLoading.Svg.Forms;
using Xamarin.Forms;

namespace BridgeApp.View.ItemTemplates
{
    internal class SearchItemTemplate : BaseItemTemplate
    {
        protected override void BuildTemplate()
        {
            // The factory runs once for every cell created, so each cell gets its own labels
            // instead of sharing one set.
            _template = new DataTemplate(() =>
            {
                var deviceLabel = new Label
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    TextColor = _resProvider.GetColor(Colors.PrimaryTextColor),
                    LineBreakMode = LineBreakMode.TailTruncation,
                    Margin = new Thickness(4, 0, 4, 0)
                };

                // Binds by property name on the cell's binding context; a name that does not match
                // leaves the label empty rather than throwing.
                deviceLabel.SetBinding(Label.TextProperty, "deviceTitle");

                // The font size of 12 sets the order number apart from the title, and long values
                // are cut with an ellipsis at the end.
                var orderNumberLabel = new Label
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    TextColor = _resProvider.GetColor(Colors.PrimaryTextColor),
                    LineBreakMode = LineBreakMode.TailTruncation,
                    FontSize=12,
                    Margin = new Thickness(4, 0, 4, 0)
                };

                orderNumberLabel.SetBinding(Label.TextProperty, "deviceOrderNumber");

                // The bottom padding of 8 separates consecutive rows.
                var layout = new StackLayout
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(0, 0, 0, 8),
                    Children =
                    {
                        deviceLabel,orderNumberLabel

                    }
                };

                return new ViewCell { View = layout };
            });
        }
    }
}
