/*
 * A search bar that switches between a search button and a text entry that grows to half the
 * screen width. It forwards text edits to OnFilter subscribers. Tapping the button container calls
 * ToggleSearchBar, which animates the entry's width, flips which of the two is visible, and clears
 * the text.
 */
using System;
using BridgeApp.Resources.Values;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BridgeApp.View.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomSearchBar : ContentView
    {
        public delegate void FilterChange(object sender, TextChangedEventArgs e);

        public CustomSearchBar()
        {
            InitializeComponent();

            SearchBtn.Source = ResourceProvider.GetInstance().GetSvgImageFromRes("ic_search_red.svg");

            SearchBtnContainer.GestureRecognizers.Add(
                new TapGestureRecognizer()
                {
                    Command = new Command((_) =>
                    {
                        ToggleSearchBar();
                    })
                });

            SearchInput.PlaceholderColor =
                ResourceProvider.GetInstance().GetColor(Colors.SolidWhite).MultiplyAlpha(0.25);
            // Both TextChanged and a Text property change raise OnFilter, so subscribers can
            // receive more than one call for a single edit.
            SearchInput.TextChanged += SearchChanged;
            SearchInput.PropertyChanged += SearchPropertyChanged;
            SearchInput.Mode = StyleableEntry.StyleMode.Red;
        }

        public event FilterChange OnFilter;

        private void SearchPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals(Entry.TextProperty.PropertyName))
                OnFilter?.Invoke(sender, new TextChangedEventArgs(string.Empty, SearchInput.Text));
        }

        public bool IsActive
        {
            // Reports whether the entry is showing; the setter does nothing.
            get => SearchInput.IsVisible;
            private set { }
        }

        private void SearchChanged(object sender, TextChangedEventArgs e) => OnFilter?.Invoke(sender, e);

        public void ToggleSearchBar()
        {
            var colorTrans =
                new Transformations.ColorFadeTransformation(SearchBtn, Colors.SolidWhite, Colors.LightGray,
                    false);
            colorTrans.Start();
            // The target width is half the screen; for example, a 360-wide screen gives 180.
            var width = ResourceProvider.GetInstance().ScreenWidth - ResourceProvider.GetInstance().ScreenWidth/2;
            if (SearchInput.IsVisible)
            {
                // As p goes from 0 to 1, the width shrinks from its full value to 0; at p 0.5 with
                // a width of 180 it is 90.
                SearchInput.Animate("contract", (p) =>
                {
                    double req = width * p;
                    SearchInput.WidthRequest = width - req;
                }, 120, 0, Easing.SinOut);
                
                SearchInput.IsEnabled = false;
                SearchInput.IsEnabled = true;
            }
            else
            {
                // Grows from 0 to the full width over 120 ms, updating every 16 ms.
                SearchInput.Animate("expand", (p) =>
                {
                    double req = width * p;
                    SearchInput.WidthRequest = req;
                }, 16, 120, Easing.SinIn);

                SearchInput.Focus();
            }

            // Visibility flips after the animations start; the IsVisible check above reads the
            // state from before this toggle.
            SearchBtn.IsVisible = !SearchBtn.IsVisible;
            SearchInput.IsVisible = !SearchInput.IsVisible;

            // Clearing the text sends an empty filter to OnFilter handlers whenever the entry held
            // text.
            SearchInput.Text = "";
        }
    }
}
