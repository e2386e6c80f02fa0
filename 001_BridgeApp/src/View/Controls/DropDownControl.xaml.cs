using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace BridgeApp.View.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DropDownControl
    {
    }
}
