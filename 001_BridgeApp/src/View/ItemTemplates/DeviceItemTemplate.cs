/*
 * Builds tappable device rows: the device name on the left and a plus icon on the right, wrapped
 * in a ViewGestures container. Touch start tints the row and touch end clears it. Tap and long
 * press are forwarded through the template's own events with the ViewCell as sender, which is what
 * identifies the row, because every cell raises the same two events.
 */
using XLabs.Forms.Behaviors;

using Xamarin.Forms;

using FFImageLoading.Svg.Forms;

using BridgeApp.Resources.Values;


namespace BridgeApp.View.ItemTemplates
{
    class DeviceItemTemplate : BaseItemTemplate
    {
        /// <summary>
        /// Raised for every row built from this template. Subscribe before taps arrive, because a
        /// null event is skipped silently.
        /// </summary>
        public delegate void Tap<GestureResult>(object sender);
        public event Tap<GestureResult> OnTap;

        public delegate void LongPress<GestureResult>(object sender);
        public event LongPress<GestureResult> OnLongPress;

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
        }

        protected override void BuildTemplate()
        {
            _template = new DataTemplate(() =>
            {
                Label nameLbl = new Label()
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Start,
                    TextColor = _resProvider.GetColor(Colors.PrimaryTextColor),
                    Margin = new Thickness(4, 0, 4, 0),

                };
                nameLbl.SetBinding(Label.TextProperty, "name");

                StackLayout item = new StackLayout()
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Orientation = StackOrientation.Horizontal,
                    Children =
                    {
                        nameLbl,
                        new SvgCachedImage()
                        {
                            VerticalOptions = LayoutOptions.Center,
                            HorizontalOptions = LayoutOptions.EndAndExpand,
                            Source = _resProvider.GetSvgImageFromRes("ic_plus_small.svg"),
                            HeightRequest = _resProvider.GetDimen(Dimensions.IconSizeSmall),
                            WidthRequest = _resProvider.GetDimen(Dimensions.IconSizeSmall),
                            Margin = new Thickness(4,0,4,0)
                        }
                    }
                };


                // The gesture container becomes the cell's view, so cell.View below is this
                // wrapper rather than the stack layout.
                ScnViewGestures.Plugin.Forms.ViewGestures _gestures = new ScnViewGestures.Plugin.Forms.ViewGestures(item);
                ViewCell cell = new ViewCell()
                {
                    View = _gestures
                };

                _gestures.AnimationEffect = ScnViewGestures.Plugin.Forms.ViewGestures.AnimationType.atFlashingTap;
                _gestures.AnimationColor = ResourceProvider.GetInstance().GetColor(Colors.OBDAVORed).MultiplyAlpha(0.25);
                _gestures.AnimationSpeed = 800;
                _gestures.TouchBegan += (s, p) =>
                {
                    // Marshals the color change onto the main thread, where view properties have
                    // to be set.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Alpha is scaled twice. A fully opaque red gives an animation color with
                        // alpha 0.25, and the background then gets 0.25 × 0.25 = 0.0625, a faint
                        // tint.
                        cell.View.BackgroundColor = _gestures.AnimationColor.MultiplyAlpha(0.25);
                    });
                };
                _gestures.TouchEnded += (s, p) =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Transparent lets the list's own background show again once the touch
                        // ends.
                        cell.View.BackgroundColor = Color.Transparent;
                    });
                };
                _gestures.Tap += (s, p) =>
                {
                    OnTap?.Invoke(cell);
                };
                _gestures.LongTap += (s, e) =>
                {
                    OnLongPress?.Invoke(cell);
                };
                return cell;
            });
        }
    }
}
