/*
 * Tappable small SVG icon: the constructor wraps the image in a centred stack, and a tap handler
 * flashes the image from white to light gray before calling the caller's callback.
 */
using System;
using BridgeApp.Resources.Values;
using BridgeApp.Transformations;
using FFImageLoading.Svg.Forms;
using Xamarin.Forms;

namespace BridgeApp.View.Controls
{
    public class OptionsItem : ContentView
    {
        private readonly StackLayout _container;
        private readonly SvgCachedImage _image;
        
        public OptionsItem(SvgImageSource imageSource)
        {
            _image = new SvgCachedImage
            {
                Source = imageSource,
                WidthRequest = ResourceProvider.GetInstance().GetDimen(Dimensions.IconSizeSmall),
                HeightRequest = ResourceProvider.GetInstance().GetDimen(Dimensions.IconSizeSmall)
            };

            _container = new StackLayout
            {
                Children = {_image},
                Margin = new Thickness(0, 4, 16, 0),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            Content = _container;
        }
        
        /// <summary>
        /// Each call adds another recognizer, so two calls make one tap run two handlers.
        /// </summary>
        public void SetOnTapListener(Action<bool> action)
        {
            _container.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(_ =>
                {
                    var fadeTransformation =
                        new ColorFadeTransformation(_image, Colors.SolidWhite, Colors.LightGray, false);
                    fadeTransformation.Start();
                    // Runs right after starting the fade and always passes true.
                    action.Invoke(true);
                })
            });
        }
    }
}
