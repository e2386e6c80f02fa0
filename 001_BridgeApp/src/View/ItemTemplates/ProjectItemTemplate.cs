/*
 * Builds project rows with an optional selection switch, the project name, an info label and a
 * plus icon, wrapped in a ViewGestures container. Touch feedback and the OnTap and OnLongPress
 * events work as in the device row template, with the ViewCell as sender. The switch is visible
 * only when the template is created with activeEdit true, and toggling it adds the row's project
 * to _selected or removes it.
 */
using XLabs.Forms.Behaviors;
using Xamarin.Forms;

using FFImageLoading.Svg.Forms;

using BridgeApp.Resources.Values;
using Xamarin.Forms.Internals;

namespace BridgeApp.View.ItemTemplates
{
    class ProjectItemTemplate : BaseItemTemplate
    {
        /// <summary>
        /// Read inside the template lambda when each cell is made. The value stored by the
        /// constructor is therefore the one used, even though the base constructor runs
        /// BuildTemplate first.
        /// </summary>
        private bool _activeEdit = false;
        /// <summary>
        /// The projects whose row switch is on.
        /// </summary>
        public System.Collections.Generic.HashSet<object> _selected = new System.Collections.Generic.HashSet<object>();
        public delegate void Tap<GestureResult>(object sender);
        public event Tap<GestureResult> OnTap;

        public delegate void LongPress<GestureResult>(object sender);
        public event LongPress<GestureResult> OnLongPress;

        public ScnViewGestures.Plugin.Forms.ViewGestures _gestures;

        public ProjectItemTemplate(bool activeEdit = false)
        {
            _activeEdit = activeEdit;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
        }

        protected override void BuildTemplate()
        {
            _template = new DataTemplate(() =>
            {
                // Hidden rather than removed when editing is off, so the layout keeps the same
                // children in both modes.
                Switch selectCheckBox = new Switch() {
                    IsVisible = _activeEdit,
                    Margin = 0,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Start,
                };
                selectCheckBox.Toggled += IsToggled;
                // Tail truncation keeps long project names on one line, so the info label and icon
                // stay in the row.
                Label nameLbl = new Label()
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Start,
                    TextColor = _resProvider.GetColor(Colors.PrimaryTextColor),
                    LineBreakMode = LineBreakMode.TailTruncation,
                    Margin = new Thickness(4, 0, 4, 0),
                };
                nameLbl.SetBinding(Label.TextProperty, "name");

                Label infoLbl = new Label()
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    TextColor = _resProvider.GetColor(Colors.LightGray),
                    LineBreakMode = LineBreakMode.TailTruncation,
                    Margin = new Thickness(4, 0, 4, 0),
                };

                StackLayout item = new StackLayout()
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Orientation = StackOrientation.Horizontal,
                    Children =
                    {
                        selectCheckBox,
                        nameLbl,
                        infoLbl,
                        new SvgCachedImage()
                        {
                            VerticalOptions = LayoutOptions.Center,
                            HorizontalOptions = LayoutOptions.End,
                            Source = _resProvider.GetSvgImageFromRes("ic_plus_small.svg"),
                            HeightRequest = _resProvider.GetDimen(Dimensions.IconSizeSmall),
                            WidthRequest = _resProvider.GetDimen(Dimensions.IconSizeSmall),
                            Margin = new Thickness(4,0,4,0),                           
                        }
                    }
                };


                // Each cell gets its own gesture container; this local name hides the public
                // _gestures field inside the lambda.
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
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // The tint alpha is the red's alpha times 0.25 twice; for example, 1
                        // becomes 0.0625.
                        cell.View.BackgroundColor = _gestures.AnimationColor.MultiplyAlpha(0.25);
                    });
                };
                _gestures.TouchEnded += (s, p) =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        cell.View.BackgroundColor = Color.Transparent;
                    });
                };
                _gestures.Tap += (s, p) =>
                {
                    // Every row raises the same template-level event, so the cell passed as sender
                    // identifies which row was tapped.
                    OnTap?.Invoke(cell);
                };
                _gestures.LongTap += (s, e) =>
                {
                    OnLongPress?.Invoke(cell);
                };
                return cell;
            });
        }

        void IsToggled(object sender, ToggledEventArgs e)
        {
            // e.Value is the switch's new state: true when turned on, false when turned off.
            if (e.Value)
                _selected.Add(((Switch)sender).BindingContext);
            else
                _selected.Remove(((Switch)sender).BindingContext);
        }
    }
}
