/*
 * Shows an SVG colour wheel and reports the colour under the user's finger while it is dragged.
 * When loading finishes, the image is rendered to JPEG and decoded into an SKBitmap used for pixel
 * lookups. Each drag point is made relative to the image using an offset that OnMeasure sums from
 * the element tree, scaled by density, sampled, and sent to the callback as red, green and blue.
 */
using System;
using FFImageLoading;
using FFImageLoading.Svg.Forms;
using Xamarin.Forms;
using ScnViewGestures.Plugin.Forms;
using FFImageLoading.Forms;
using SkiaSharp;
using DragEventArgs = ScnViewGestures.Plugin.Forms.DragEventArgs;

namespace BridgeApp.View.Controls
{
    public class ColorPicker : ContentView
    {
        private ViewGestures _gestures;
        private SvgCachedImage _image;
        private byte[] imageBuffer;
        /// <summary>
        /// Stays null until ImageLoadingFinished decodes the image, so Touch ignores any drag that
        /// arrives before then.
        /// </summary>
        private SKBitmap _bmp;
        /// <summary>
        /// Static, so every ColorPicker instance takes the same lock in Touch.
        /// </summary>
        private static Object syncLock = new Object();
        private OnColorChangeCallback _callback;

        public interface OnColorChangeCallback
        {
            /// <summary>
            /// clr holds three bytes in the order red, green, blue.
            /// </summary>
            void ColorArrived(byte[] clr);
        }

        public ColorPicker(OnColorChangeCallback callback)
        {
            _callback = callback;
            _image = new SvgCachedImage() {
                Source = ResourceProvider.GetInstance().GetSvgImageFromRes("color_circle.svg"),
                HeightRequest = 256.0,
                WidthRequest = 256.0
            };
            _gestures = new ViewGestures(_image);
            _image.Finish += ImageLoadingFinished;
            

            var layout = new StackLayout()
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Spacing = 0
            };
            layout.Children.Add(_gestures);

            Content = layout;

            _gestures.SupportGestures = ViewGestures.GestureType.Drag;
            _gestures.Drag += Touch;
            _gestures.TouchBegan += TouchDown;
        }

        /// <summary>
        /// Subtracts the image's offset, as measured in OnMeasure, so startX and startY are
        /// relative to the image rather than absolute.
        /// </summary>
        private void TouchDown(object sender, PositionEventArgs e)
        {
            startX = e.PositionX - positionX;
            startY = e.PositionY - positionY;
        }

        /// <summary>
        /// Sum of the X and Y of the image and its VisualElement ancestors, recomputed on each
        /// measure pass.
        /// </summary>
        private double positionX;
        private double positionY;

        private double startX;
        private double startY;
        private void Touch(object sender, DragEventArgs e)
        {
            lock (syncLock)
            {
                if (_bmp == null)
                    return;

                // The drag distance is added to the image-relative start; for example, a start of
                // 100 plus a DistanceX of 50 gives 150.
                var touchX = startX + e.DistanceX;
                var TouchY = startY + e.DistanceY;


                // Divides by Density to turn the position into bitmap pixels; with a density of 2,
                // 150 maps to column 75.
                var clr = _bmp.GetPixel(Convert.ToInt32(touchX / ResourceProvider.GetInstance().Density), Convert.ToInt32(TouchY / ResourceProvider.GetInstance().Density));

                var clrs = new byte[3];
                clrs[0] = clr.Red;
                clrs[1] = clr.Green;
                clrs[2] = clr.Blue;

                _callback.ColorArrived(clrs);
            }
        }

        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            positionX = _image.X;
            positionY = _image.Y;
            var elParent = _image.Parent;
            // The walk stops at the first parent that is null or not a VisualElement.
            while (elParent != null && elParent is VisualElement)
            {
                positionX = positionX + ((VisualElement)elParent).X;
                positionY = positionY + ((VisualElement)elParent).Y;
                elParent = elParent.Parent;
            }

            return base.OnMeasure(widthConstraint, heightConstraint);
        }


        private async void ImageLoadingFinished(object sender, CachedImageEvents.FinishEventArgs e)
        {
            // Renders at quality 100 and 256×256, the same size as the requested view, so pixel
            // indices line up with the density-scaled touch points.
            imageBuffer = await _image.GetImageAsJpgAsync(100, 256, 256);

            using (var s = new SKMemoryStream(imageBuffer))
            {
                _bmp = SKBitmap.Decode(s);
            }
        }

        
    }
}
