/*
 * A popup lets the user pick one of a selector's command descriptions from a Picker and flip a
 * two-state switch, writing both choices straight into the SelectorValueToggleInput it was given.
 * The constructor stores its arguments, builds every control in BuildLayout and then calls
 * UpdateContent so the switch, labels and icons match the input. Each change, whether a picker
 * selection or a toggle, mutates the input and reruns UpdateContent. OK pops the popup and passes
 * that same input object to the callback. Cancel only pops it, so changes already written into the
 * input stay there.
 */
using Xamarin.Forms;
using Rg.Plugins.Popup.Pages;
using BridgeApp.BLE.IR.ControlElements;
using FFImageLoading.Svg.Forms;
using BridgeApp.Resources.Values.Remotes;
using BridgeApp.Resources.Values;

namespace BridgeApp.View.ControlElements
{
    class SelectorValueToggleInputDialog : PopupPage
    {
        /// <summary>
        /// Shared with the caller and edited in place; the dialog keeps no copy of the starting
        /// values.
        /// </summary>
        private SelectorValueToggleInput _input;
        private string _title;
        private ResourceProvider _resProvider;
        private StackLayout toggleLeft;
        private StackLayout toggleRight;

        private Label labelLeft;
        private Label labelRight;

        private Switch toggle;

        private SvgCachedImage toggleLeftIcon;
        private SvgCachedImage toggleRightIcon;
        private Picker selector;

        private IControlElementCallback _callback;
        /// <summary>
        /// A value of -1 lists every command descriptor in the picker; any other value limits how
        /// many are listed, as traced in BuildLayout.
        /// </summary>
        private int _selectorCount = -1;

        /// <summary>
        /// BuildLayout must run before UpdateContent, because UpdateContent writes to the switch,
        /// labels, icons and picker that BuildLayout creates.
        /// </summary>
        public SelectorValueToggleInputDialog(string title, SelectorValueToggleInput input, IControlElementCallback callback, int selectorCount)
        {
            _input = input;
            _title = title;
            _resProvider = ResourceProvider.GetInstance();
            _callback = callback;
            _selectorCount = selectorCount;

            BuildLayout();
            UpdateContent();
        }

        private void BuildLayout()
        {
            // _title is a resource key, looked up through the remote strings ResourceManager
            // rather than shown as-is.
            var title = new Label()
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Text = BridgeApp.Resources.Values.Remotes.RemoteStrings.ResourceManager.GetString(_title),
                TextColor = ResourceProvider.GetInstance().GetColor(Colors.SolidBlack),
                Margin = new Thickness(0,0,0,16)
            };

            toggle = new Switch
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                IsToggled = _input.IsActive
            };

            labelLeft = new Label()
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Text = "Dummy",
                TextColor = ResourceProvider.GetInstance().GetColor(Colors.SolidBlack),
            };

            toggleLeftIcon = new SvgCachedImage
            {
                Source = _resProvider.GetSvgImageFromRes("toggleOff.svg"),
                HeightRequest = ResourceProvider.GetInstance().GetDimen(BridgeApp.Resources.Values.Dimensions.IconSizeMedium),
                WidthRequest = ResourceProvider.GetInstance().GetDimen(BridgeApp.Resources.Values.Dimensions.IconSizeMedium),
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
            };

            toggleLeft = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Children = { labelLeft, toggleLeftIcon },
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            // Any tap on this group marks the input inactive (state 0), while a tap on the right
            // group marks it active.
            toggleLeft.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => ToggleClicked(0))
            });
            labelRight = new Label()
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Text = "Dummy",
                TextColor = ResourceProvider.GetInstance().GetColor(Colors.SolidBlack)
            };

            toggleRightIcon = new SvgCachedImage
            {
                Source = _resProvider.GetSvgImageFromRes("toggleOff.svg"),
                HeightRequest = ResourceProvider.GetInstance().GetDimen(BridgeApp.Resources.Values.Dimensions.IconSizeMedium),
                WidthRequest = ResourceProvider.GetInstance().GetDimen(BridgeApp.Resources.Values.Dimensions.IconSizeMedium),
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
            };

            toggleRight = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Children = { labelRight, toggleRightIcon },
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            toggleRight.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => ToggleClicked(1))
            });

            // The switch reports state 1 when on. UpdateContent then sets IsToggled to the value
            // it already has, so Toggled does not fire again and there is no loop.
            toggle.Toggled += (s, e) => ToggleClicked(toggle.IsToggled ? 1 : 0);

            var ok = new Button()
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                Text = BridgeApp.Resources.Values.Strings.OK,
                TextColor = ResourceProvider.GetInstance().GetColor(Colors.OBDAVORed),
                BackgroundColor = ResourceProvider.GetInstance().GetColor(Colors.AlmostWhite),
                WidthRequest = 50
            };
            ok.Clicked += (s, e) => ApproveSelection();

            var cancel = new Button()
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                Text = BridgeApp.Resources.Values.Strings.Cancel,
                TextColor = ResourceProvider.GetInstance().GetColor(Colors.IconGray),
                BackgroundColor = ResourceProvider.GetInstance().GetColor(Colors.AlmostWhite),
            };
            // Closes without calling the callback and without restoring the input's earlier
            // IsActive or active descriptor.
            cancel.Clicked += (s, e) => Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);

            selector = new Picker()
            {
                Margin = new Thickness(0,0,0,16)
            };

            if (_input.Selector() != null)
            {
                // With no limit, every descriptor's description is added in list order.
                if (_selectorCount == -1)
                {
                    foreach (var desc in _input.Selector().CommandDescriptors)
                        selector.Items.Add(desc.description);
                    
                }
                else
                {
                    // The list is cut at total minus the unique count plus _selectorCount. For
                    // example, total 10 and unique 4 give start 6, and _selectorCount 2 lists
                    // indexes 0 to 7. The i < total check stops a large _selectorCount from
                    // indexing past the list.
                    var uniqueCount = _input.Selector().GetUniqueSelectorCount();
                    var total = _input.Selector().CommandDescriptors.Count;
                    var start = total - uniqueCount;
                    for (int i = 0; i < total && i < start + _selectorCount ; i++)
                    {
                        selector.Items.Add(_input.Selector().CommandDescriptors[i].description);
                    }
                }
               
                // The handler is attached before SelectedIndex is set. That assignment therefore
                // raises SelectorChanged, which makes descriptor 0 active on the input each time
                // the dialog opens.
                selector.SelectedIndexChanged += SelectorChanged;
                selector.SelectedIndex = 0;
            }

            var frame = new Frame
            {
                Padding = new Thickness(24, 24, 24, 0),
                WidthRequest = 200,
                OutlineColor = ResourceProvider.GetInstance().GetColor(Colors.FrameShadow),
                BackgroundColor = ResourceProvider.GetInstance().GetColor(Colors.AlmostWhite),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HasShadow = false,
                InputTransparent = ResourceProvider.Android
            };
            // entire dialog layout container
            var mainContainer = new StackLayout
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
                Children =
                {
                    title,
                    selector,
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        BackgroundColor = Color.Transparent,
                        Spacing = 30,
                        Children =
                        {
                            labelLeft,
                            toggle,
                            labelRight
                        }
                    },
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        HorizontalOptions = LayoutOptions.End,
                        Children =
                        {
                            cancel, ok
                        }
                    }
                }
            };

            // The frame wraps the whole layout, and the frame becomes the popup's content.
            frame.Content = mainContainer;
            Content = frame;
        }

        /// <summary>
        /// Any nonzero state counts as active. The whole display is then refreshed from the input
        /// rather than patched piece by piece.
        /// </summary>
        private void ToggleClicked(int state)
        {
            _input.IsActive = (state != 0);
            UpdateContent();
        }

        /// <summary>
        /// PopAsync is not awaited, so the callback receives the edited input while the close
        /// animation may still be running.
        /// </summary>
        private void ApproveSelection()
        {
            Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);

            _callback.SelectionMade(_input);
        }

        private void UpdateContent()
        {
            var index = _input.Selector()?.GetActiveCommandDescriptorIndex() ?? 0;

            if (index >= _input.Options.Count)
                index = 0;

            toggle.IsToggled = _input.IsActive;
            // The left label shows Options[1] and the right label shows Options[0], so Options
            // needs at least two entries. The descriptions are resource keys, and
            // ResourceManager.GetString returns null for a missing key, which leaves the label
            // empty.
            labelLeft.Text = BridgeApp.Resources.Values.Remotes.RemoteStrings.ResourceManager.GetString(_input.Options[1].description);
            labelRight.Text = BridgeApp.Resources.Values.Remotes.RemoteStrings.ResourceManager.GetString(_input.Options[0].description);

            // The two icons always show opposite states. The left icon is on when the input is
            // active, and the right icon is on when it is not.
            toggleLeftIcon.Source = _input.IsActive ? _resProvider.GetSvgImageFromRes("toggleOn.svg") : _resProvider.GetSvgImageFromRes("toggleOff.svg");
            toggleRightIcon.Source = _input.IsActive ? _resProvider.GetSvgImageFromRes("toggleOff.svg") : _resProvider.GetSvgImageFromRes("toggleOn.svg");

            // Without a selector the picker was never filled, so it is hidden rather than shown
            // empty.
            if (_input.Selector() == null)
            {
                selector.IsVisible = false;
            }
        }

        void SelectorChanged(object sender, System.EventArgs e)
        {
            var picker = (Picker)sender;
            // The picker's index maps directly to the descriptor index, because BuildLayout adds
            // items in descriptor order starting at 0.
            _input.Selector().SetActiveCommandDescriptor(picker.SelectedIndex);

            UpdateContent();
        }

        /// <summary>
        /// The popup therefore cannot be dismissed by a tap outside it; OK and Cancel close it
        /// instead.
        /// </summary>
        protected override bool OnBackgroundClicked()
        {
            // stay open when clicked outside popup
            return false;
        }
    }
}
