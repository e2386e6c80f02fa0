using Xamarin.Forms;

namespace BridgeApp.View.Controls
{
    /// <summary>
    /// Root of the tappable XAML views: forwards a tap on the view to its listener
    /// </summary>
    public class BaseButtonFrameView : ContentView
    {
        private OnTapListener _listener;

        protected void ManageContent()
        {
            GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(() => { _listener?.OnTap(); }) });
        }

        public void SetOnTapListener(OnTapListener listener)
        {
            _listener = listener;
        }
    }
}
