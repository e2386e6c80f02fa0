/*
 * Base remote-control row: one label showing the localized text for the entry's key, inside a
 * non-interactive stack, with padding and cell height that subclasses set in their constructors.
 * BuildTemplate is not called on construction, so the caller must run it before GetTemplate.
 * InsertBindings lets subclasses attach triggers to every new cell.
 */
using System;
using BridgeApp.BLE.IR.ControlElements;
using BridgeApp.Resources.Values;
using BridgeApp.Resources.Values.Remotes;
using FFImageLoading.Svg.Forms;
using Xamarin.Forms;


namespace BridgeApp.View.ItemTemplates
{
    class RemoteControlItemTemplate : BindableObject, IValueConverter
    {
        protected IInputType input;
        protected DataTemplate _template;
        protected ResourceProvider _resProvider = ResourceProvider.GetInstance();

        protected Thickness padding = new Thickness(0, 10, 0, 10);
        protected int vheight = 40;

        public RemoteControlItemTemplate()
        {
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Key strings are looked up in RemoteStrings; a key with no resource entry returns
            // null and leaves the label empty.
            return RemoteStrings.ResourceManager.GetString(value.ToString());
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Label text binds one way, so the binding does not call this.
            throw new NotSupportedException();
        }

        public void BuildTemplate()
        {
            _template = new DataTemplate(() =>
            {
                Label lblName = new Label()
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Start,
                    TextColor = _resProvider.GetColor(Colors.PrimaryTextColor),
                    Margin = new Thickness(4, 0, 4, 0),
                };
                // The template object itself is the converter, turning the entry's Key into
                // display text.
                lblName.SetBinding(Label.TextProperty, path:"Key", converter:this);


                // Disabled so the row's content takes no input.
                StackLayout item = new StackLayout()
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Orientation = StackOrientation.Horizontal,
                    IsEnabled = false,
                    Padding = padding,
                    Children = { 
                        lblName
                    }
                };

                ViewCell vCell = new ViewCell()
                {
                    View = item,
                    Height = vheight
                };

                // Called after the cell is complete, so subclass triggers can target the finished
                // label and layout.
                InsertBindings(lblName, item, vCell);

                return vCell;
            });
        }

        public virtual DataTemplate GetTemplate()
        {
            if (_template == null) return new DataTemplate();
            return _template;
        }

        public virtual void InsertBindings(Label lblName, StackLayout item, ViewCell vCell)
        {
        }


    }
}
