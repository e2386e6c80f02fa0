/*
 * Entry subclass with a bindable Mode property that holds a StyleMode value and defaults to Light.
 */
using Xamarin.Forms;

namespace BridgeApp.View.Controls {
    public class StyleableEntry : Entry {

        /// <summary>
        /// The generic Create overload takes the property name from the p =&gt; p.Mode expression.
        /// </summary>
        public static BindableProperty StyleModeProperty = BindableProperty.Create<StyleableEntry, StyleMode>(p => p.Mode, StyleMode.Light);
        public StyleMode Mode {
            set {
                SetValue(StyleModeProperty, value);
            }
            get {
                return (StyleMode)GetValue(StyleModeProperty);
            }
        }

        public StyleableEntry() : base() {

        }

        public enum StyleMode {
            Dark, Light, Red, White, NoDecoration
        }

    }
}
