/*
 * Menu overlay that starts hidden and hides itself again when its background is tapped, so other
 * code must set IsVisible to show it.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BridgeApp.View.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FloatingMenu : ContentView
    {
        public FloatingMenu()
        {
            InitializeComponent();

            this.IsVisible = false;
        }
        private void OnTappedOnBackground(object sender, EventArgs e)
        {
            this.IsVisible = false;
        }
    }
}
