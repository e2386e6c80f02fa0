/*
 * A list view with a shared look: horizontal margins, a white background and light gray default
 * separators, with colors taken from the shared resource provider.
 */
using BridgeApp.Resources.Values;
using Xamarin.Forms;

namespace BridgeApp.View.Controls
{
    public class DefaultListView : ListView
    {
        private ListView _listView;

        protected ResourceProvider _resProvider = ResourceProvider.GetInstance();

        public DefaultListView(ListViewCachingStrategy cachingStrategy) : base(cachingStrategy)
        {
            // Thickness(16, 0) gives 16 on the left and right and 0 on the top and bottom.
            Margin = new Thickness(16, 0);
            BackgroundColor = _resProvider.GetColor(Colors.SolidWhite);

            SeparatorVisibility = SeparatorVisibility.Default;
            SeparatorColor = _resProvider.GetColor(Colors.LightGray);
        }
    }
}
