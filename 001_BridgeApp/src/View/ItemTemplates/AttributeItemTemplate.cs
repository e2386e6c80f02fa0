/*
 * Builds list rows for name/value attributes. Read mode stacks a bold name above a wrapping value
 * label whose text has markup tags removed whenever a text is set. Edit mode shows only an Entry bound to
 * the value, with the name as its placeholder.
 */
using System;
using System.ComponentModel;
using System.Text.RegularExpressions;
using BridgeApp.Resources.Values;
using FFImageLoading.Svg.Forms;
using Xamarin.Forms;

namespace BridgeApp.View.ItemTemplates
{
    class AttributeItemTemplate : BaseItemTemplate
    {
        private bool _editMode;
        /// <summary>
        /// Reassigned every time the template makes a cell, so it refers to the most recently built
        /// row's value label.
        /// </summary>
        private Label valueLbl;

        public AttributeItemTemplate(bool editMode = false)
        {
            // Stored after the base constructor has already run BuildTemplate. This still works
            // because the template lambda reads the field later, when the list creates each cell.
            _editMode = editMode;
        }

        protected override void BuildTemplate()
        {
            _template = new DataTemplate(() =>
            {
                SvgCachedImage arrow = new SvgCachedImage()
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    Source = _resProvider.GetSvgImageFromRes("ic_right_arrow.svg"),
                    HeightRequest = _resProvider.GetDimen(Dimensions.IconSizeSmall),
                    WidthRequest = _resProvider.GetDimen(Dimensions.IconSizeSmall),
                    Margin = new Thickness(4,0,4,0)
                };

                valueLbl = new Label()
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    TextColor = _resProvider.GetColor(Colors.PrimaryTextColor),
                    Margin = new Thickness(4, 0, 4, 0),
                    LineBreakMode = LineBreakMode.WordWrap,
                };
                valueLbl.SetBinding(Label.TextProperty, "value");
                // Strips tags after each binding update. The handler's own assignment changes Text
                // once more, but stripping that string gives the same text, so no further rewrite
                // follows.
                valueLbl.PropertyChanged += TextChanged;

                Label nameLbl = new Label()
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Margin = new Thickness(4, 0, 4, 0),
                    FontAttributes = FontAttributes.Bold,
                    LineBreakMode = LineBreakMode.NoWrap
                };
                nameLbl.SetBinding(Label.TextProperty, "name");

                Entry entry = new Entry()
                {
                    Margin = new Thickness(4, 0, 4, 0),
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.End,
                };
                entry.SetBinding(Entry.PlaceholderProperty, "name");
                // Entry's Text binding is two-way by default, so typed text is written back to the
                // item's value property.
                entry.SetBinding(Entry.TextProperty, "value");

                StackLayout item = new StackLayout();


                if (!_editMode)
                {
                    // The vertical padding of 17 above and below sets the height of read-mode
                    // rows, since no cell Height is given.
                    item = new StackLayout()
                    {
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Orientation = StackOrientation.Vertical,
                        Padding = new Thickness(0, 17, 0, 17),
                        Children = {
                            nameLbl,
                            valueLbl,
                        }
                    };
                }
                else
                {
                    item = new StackLayout()
                    {
                        VerticalOptions = LayoutOptions.Fill,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Orientation = StackOrientation.Horizontal,
                        Children = {
                            entry
                        }
                    };
                }
                return new ViewCell()
                {
                    View = item
                };
            });
        }

        private void TextChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other property notifications, such as size or layout, are ignored; only a Text
            // change triggers stripping.
            if (e.PropertyName.Equals(Label.TextProperty.PropertyName) && ((Label)sender).Text != null)
            {
                Label label = (Label)sender;
                label.Text = StripHTML(label.Text);
            }
        }

        public string StripHTML(string input)
        {
            // The non-greedy match removes each tag separately: "<b>On</b> now" becomes "On now".
            // A greedy pattern would erase everything from the first < to the last >.
            return Regex.Replace(input, "<.*?>", String.Empty);
        }
    }
}
