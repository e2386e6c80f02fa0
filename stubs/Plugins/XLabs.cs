// Stand-in for XLabs.Forms: ExtendedButton (a Button whose text can be aligned vertically) and
// GestureResult.
using Xamarin.Forms;

namespace XLabs.Forms.Controls
{
    public class ExtendedButton : Button
    {
        public static readonly BindableProperty VerticalContentAlignmentProperty =
            BindableProperty.Create(nameof(VerticalContentAlignment), typeof(TextAlignment), typeof(ExtendedButton), TextAlignment.Center);

        public TextAlignment VerticalContentAlignment
        {
            get { return (TextAlignment)GetValue(VerticalContentAlignmentProperty); }
            set { SetValue(VerticalContentAlignmentProperty, value); }
        }
    }
}

namespace XLabs.Forms.Behaviors
{
    /// <summary>The result of a recognised gesture (the app names it only as a type argument).</summary>
    public class GestureResult
    {
    }
}
