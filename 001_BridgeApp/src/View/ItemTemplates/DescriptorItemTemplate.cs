/*
 * Builds a row for a descriptor, with its description on the left and the default value from its
 * range on the right, pushed to the far edge by EndAndExpand. The base constructor runs
 * BuildTemplate, so the template is ready as soon as an instance exists.
 */
using BridgeApp.Resources.Values;
using Xamarin.Forms;

namespace BridgeApp.View.ItemTemplates
{
    public class DescriptorItemTemplate : BaseItemTemplate
    {
        protected override void BuildTemplate()
        {
            _template = new DataTemplate(() =>
            {

                Label descLbl = new Label()
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Start,
                    TextColor = _resProvider.GetColor(Colors.PrimaryTextColor),
                    Margin = new Thickness(4, 0, 4, 0),
                };
                descLbl.SetBinding(Label.TextProperty, "description");


                Label defLbl = new Label()
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    TextColor = _resProvider.GetColor(Colors.PrimaryTextColor),
                    Margin = new Thickness(4, 0, 4, 0),
                };
                // The nested path reads def from the item's range object. If range is null the
                // binding yields nothing and the label stays empty.
                defLbl.SetBinding(Label.TextProperty, "range.def");


                // No padding or cell height is set, so row height comes from the list's settings
                // and the labels' own size.
                StackLayout item = new StackLayout()
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Orientation = StackOrientation.Horizontal,
                    Children =
                    {
                        descLbl,
                        defLbl
                    }
                };
                return new ViewCell()
                {
                    View = item
                };
            });
        }
    }
}
