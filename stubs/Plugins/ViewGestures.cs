// Stand-in for ScnViewGestures.Forms: ViewGestures wraps a view and raises its touch events.
// Touches come from the platform renderer (here the phone stand-in), which calls the On…
// methods; the tap effect settings are the renderer's to draw.
using System;
using Xamarin.Forms;

namespace ScnViewGestures.Plugin.Forms
{
    public class PositionEventArgs : EventArgs
    {
        public PositionEventArgs(double positionX, double positionY)
        {
            PositionX = positionX;
            PositionY = positionY;
        }

        public double PositionX { get; }
        public double PositionY { get; }
    }

    public class DragEventArgs : EventArgs
    {
        public DragEventArgs(double distanceX, double distanceY)
        {
            DistanceX = distanceX;
            DistanceY = distanceY;
        }

        public double DistanceX { get; }
        public double DistanceY { get; }
    }

    public class ViewGestures : ContentView
    {
        public enum AnimationType
        {
            atNone,
            atFlashingTap
        }

        public enum GestureType
        {
            None,
            Drag
        }

        public ViewGestures(View content)
        {
            Content = content;
        }

        public AnimationType AnimationEffect { get; set; }
        public Color AnimationColor { get; set; }
        public int AnimationSpeed { get; set; }
        public GestureType SupportGestures { get; set; }

        public event EventHandler<PositionEventArgs> TouchBegan;
        public event EventHandler<PositionEventArgs> TouchEnded;
        public event EventHandler Tap;
        public event EventHandler LongTap;
        public event EventHandler<DragEventArgs> Drag;

        public void OnTouchBegan(double x, double y)
        {
            TouchBegan?.Invoke(this, new PositionEventArgs(x, y));
        }

        public void OnTouchEnded(double x, double y)
        {
            TouchEnded?.Invoke(this, new PositionEventArgs(x, y));
        }

        public void OnTap()
        {
            Tap?.Invoke(this, EventArgs.Empty);
        }

        public void OnLongTap()
        {
            LongTap?.Invoke(this, EventArgs.Empty);
        }
    }
}
