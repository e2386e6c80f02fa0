/*
 * Shows a generic popup that lists options by the part of each option's ToString text after its
 * last dot, and returns the tapped option through success. The constructor builds the display
 * names, and ItemSelected maps the tapped name back to an option by the same rule. Cancel and taps
 * outside the frame call deny.
 */
using System;
using System.Collections.Generic;
using BridgeApp.Resources.Values;
using BridgeApp.View.Controls;
using FFImageLoading.Svg.Forms;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Interfaces.Animations;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace BridgeApp.View.DialogPages
{
    /// <summary>
    /// T is shown by its ToString text, so options whose text ends alike cannot be told apart in
    /// the list.
    /// </summary>
    public class ChooserDialog<T> : PopupPage
    {
        private List<T> _options;
        /// <summary>
        /// Holds the last matched option. It is kept between selections and is never reset.
        /// </summary>
        private T _selectedObject;

        private System.Action<T> _success;

        private System.Action _deny;

        public ChooserDialog(string title, List<T> options, System.Action<T> success, System.Action deny)
        {
            Animation = new ScaleAnimation();

            _success = success;
            _deny = deny;

            // Uses RecycleElement caching, so rows are reused while scrolling the name list.
            var optionsView = new DefaultListView(ListViewCachingStrategy.RecycleElement)
            {
               
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
            };

            var cancelButton = new Button()
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Text = Device.OnPlatform("   ", string.Empty, string.Empty) + Strings.Cancel + Device.OnPlatform("   ", string.Empty, string.Empty),
                TextColor = ResourceProvider.GetInstance().GetColor(Colors.HeaderGray),
                BackgroundColor = ResourceProvider.GetInstance().GetColor(Colors.SolidWhite),

            };

            cancelButton.Clicked += (s, e) => { _deny.Invoke(); };

            _options = options;
            var optionNames = new List<string>();
            // Display name is the last dot-separated segment, e.g. "BridgeApp.Model.Floor" becomes
            // "Floor". Text with no dot is used whole.
            foreach (var item in _options)
            {
                var typeName = item.ToString().Split('.');
                optionNames.Add(typeName[typeName.Length - 1]);
            }
            
            // The list holds strings, not the options, so ItemSelected has to search _options to
            // recover the object.
            optionsView.ItemsSource = optionNames;
         
            optionsView.ItemSelected += ItemSelected;

            Content = new Frame
            {
               
                Padding = 8,
                BackgroundColor = ResourceProvider.GetInstance().GetColor(Colors.SolidWhite),
                OutlineColor = ResourceProvider.GetInstance().GetColor(Colors.FrameShadow),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HasShadow = false,
                InputTransparent = ResourceProvider.Android,
                Content = new StackLayout()
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.Transparent,
                    Margin = new Thickness(23,23,0,0),
                    Children =
                    {
                        new Label
                        {
                            VerticalOptions = LayoutOptions.Center,
                            HorizontalOptions = LayoutOptions.StartAndExpand,
                            Text = title,
                            FontSize = 20,
                            FontAttributes = FontAttributes.Bold,
                            TextColor = ResourceProvider.GetInstance().GetColor(Colors.PrimaryTextColor)
                        },
                        optionsView,
                        cancelButton
                    }

                },

            };
        }

        /// <summary>
        /// Finds the first option whose display name equals the tapped text and passes it to
        /// success.
        /// </summary>
        private void ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            string name = (string)e.SelectedItem;
            // The first match wins, so when two options share a display name, the earlier one in
            // the list is always returned.
            foreach (var item in _options)
            {
                var typeName = item.ToString().Split('.');
                if (typeName[typeName.Length-1].Equals(name))
                {
                    _selectedObject = item;
                    break;
                }
            }
            
            // If no option matches, _selectedObject still holds the previous pick, and that is
            // what gets passed to success.
            if (_selectedObject != null)
            {
                _success.Invoke(_selectedObject);
            }
        }


        /// <summary>
        /// Calls deny on a tap outside the frame. The base result then decides whether the popup
        /// closes.
        /// </summary>
        protected override bool OnBackgroundClicked()
        {
            _deny.Invoke();
            return base.OnBackgroundClicked();
        }
    }
}
