/*
 * Shows a popup dialog for a SelectionInput with two pickers. The first lists command descriptors
 * of the input's Selector(); the second lists the descriptors in _input.Options that belong to the
 * selector's active descriptor. The constructor builds the controls in BuildLayout and then calls
 * UpdateContent. The selectorCount argument limits how many of the selector's descriptors are
 * offered, with -1 meaning all of them. Cancel closes the popup, while OK and the two pickers are
 * wired to ApproveSelection, SelectorChanged and OptionChanged.
 */
using System;
using BridgeApp.BLE.IR;
using BridgeApp.BLE.IR.ControlElements;
using BridgeApp.Resources.Values;
using BridgeApp.Resources.Values.Remotes;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace BridgeApp.View.ControlElements
{
    class SelectionInputDialog : PopupPage
    {
        SelectionInput _input;
        private String _title;
        private ResourceProvider _resProvider;
        private Picker selector;
        private Picker options;
        IControlElementCallback _callback;
        /// <summary>
        /// -1 means no limit; any other value is how many of the unique selector descriptors to
        /// offer, as worked out in BuildLayout.
        /// </summary>
        private int _selectorCount = -1;

        public SelectionInputDialog(String title, SelectionInput input, IControlElementCallback callback, int selectorCount)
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
            Label title = new Label()
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Text = RemoteStrings.ResourceManager.GetString(_title),
                TextColor = ResourceProvider.GetInstance().GetColor(Colors.SolidBlack),
                Margin = new Thickness(0,0,0,16)
            };
            Button ok = new Button
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Text = Strings.OK,
                TextColor = ResourceProvider.GetInstance().GetColor(Colors.OBDAVORed),
                BackgroundColor = ResourceProvider.GetInstance().GetColor(Colors.AlmostWhite),
                WidthRequest = 50,
            };
            ok.Clicked += (object s, EventArgs e) => { ApproveSelection(); };

            Button cancel = new Button
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                Text = Strings.Cancel,
                TextColor = ResourceProvider.GetInstance().GetColor(Colors.IconGray),
                BackgroundColor = ResourceProvider.GetInstance().GetColor(Colors.AlmostWhite),
            };
            // Cancel closes the popup without calling the callback.
            cancel.Clicked += (object s, EventArgs e) => { PopupNavigation.Instance.PopAsync(true); };

            // Created fresh here and filled only when the input has a selector.
            selector = new Picker()
            {
                Margin = new Thickness(0, 0, 0, 16),
            };

            if (_input.Selector() != null)
            {
                if (_selectorCount == -1)
                {
                    foreach (CommandDescriptor descriptor in _input.Selector().CommandDescriptors)
                    {
                        selector.Items.Add(descriptor.description);
                    }
                }
                else
                {
                    // Treats the last uniqueSelectorCount descriptors as the unique ones: every
                    // descriptor before them is kept, plus the first _selectorCount unique ones.
                    int uniqueSelectorCount = _input.Selector().GetUniqueSelectorCount();
                    int descriptorCount = _input.Selector().CommandDescriptors.Count;
                    int uniqueSelectorStart = descriptorCount - uniqueSelectorCount;
                    // Example: 10 descriptors with 4 unique gives uniqueSelectorStart 6; a
                    // _selectorCount of 2 keeps indices 0 to 7, while 5 would reach 11, so the
                    // descriptorCount bound stops at index 9.
                    for (int i = 0; i < descriptorCount && i < uniqueSelectorStart + _selectorCount; i++)
                    {
                        selector.Items.Add(_input.Selector().CommandDescriptors[i].description);
                    }
                }
                selector.SelectedIndexChanged += SelectorChanged;
                // The handler is attached first, so this assignment raises SelectorChanged.
                selector.SelectedIndex = 0;
            }

            options = new Picker()
            {
                Margin = new Thickness(0, 0, 0, 16),
            };
            // Index into _input.Options; stays 0 without a selector, so the first list is shown.
            int activeDescriptor = 0;
            if ((_input.Selector() != null))
            {
                activeDescriptor = _input.Selector().GetActiveCommandDescriptorIndex();
            }
            if (_input.Options != null)
            {
                // Each entry of _input.Options is a list of descriptors, and only the one at
                // activeDescriptor fills this picker.
                foreach (CommandDescriptor descriptor in _input.Options[activeDescriptor])
                {
                    options.Items.Add(descriptor.description);
                }
            }
            options.SelectedIndexChanged += OptionChanged;
            // Set to 0 even when no items were added, after OptionChanged is attached.
            options.SelectedIndex = 0;

            

            Frame contentTemplate = new Frame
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

            // Top to bottom: title, selector, options, then the row with Cancel and OK.
            contentTemplate.Content = new StackLayout()
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
                Children = { title, selector, options, new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        HorizontalOptions = LayoutOptions.End,
                        Children = { cancel, ok }
                    }
                }
            };
            this.Content = contentTemplate;
        }

        private void UpdateContent()
        {
        }

        void ApproveSelection()
        {
        }

        void SelectorChanged(object sender, System.EventArgs e)
        {
        }

        void OptionChanged(object sender, System.EventArgs e)
        {
        }
    }
}
