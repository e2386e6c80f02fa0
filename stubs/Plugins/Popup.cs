// Stand-in for Rg.Plugins.Popup: PopupPage, PopupNavigation.Instance, ScaleAnimation.
// No platform layer here: PopupNavigation itself raises the page's appearing/disappearing
// (on the UI thread) and runs the page's animation on its content.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Events;
using Rg.Plugins.Popup.Interfaces.Animations;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Interfaces.Animations
{
    public interface IPopupAnimation
    {
        Task Appearing(View content, PopupPage page);
        Task Disappearing(View content, PopupPage page);
    }
}

namespace Rg.Plugins.Popup.Animations
{
    public class ScaleAnimation : IPopupAnimation
    {
        private const uint Duration = 200;

        public Task Appearing(View content, PopupPage page)
        {
            if (content == null)
                return Task.CompletedTask;
            content.Scale = 0.8;
            content.Opacity = 0;
            return Task.WhenAll(content.ScaleTo(1, Duration), content.FadeTo(1, Duration));
        }

        public Task Disappearing(View content, PopupPage page)
        {
            if (content == null)
                return Task.CompletedTask;
            return Task.WhenAll(content.ScaleTo(0.8, Duration), content.FadeTo(0, Duration));
        }
    }
}

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public IPopupAnimation Animation { get; set; } = new Animations.ScaleAnimation();

        /// <summary>A tap outside the content: true closes the popup.</summary>
        protected virtual bool OnBackgroundClicked()
        {
            return true;
        }
    }
}

namespace Rg.Plugins.Popup.Events
{
    public class PopupNavigationEventArgs : EventArgs
    {
        public PopupNavigationEventArgs(PopupPage page, bool isAnimated)
        {
            Page = page;
        }

        public PopupPage Page { get; }
    }
}

namespace Rg.Plugins.Popup.Services
{
    public class PopupNavigation
    {
        public static PopupNavigation Instance { get; } = new PopupNavigation();

        private readonly List<PopupPage> _stack = new List<PopupPage>();

        /// <summary>Raised on the UI thread once a popup is shown / removed (the phone's screen redraws).</summary>
        public event EventHandler<PopupNavigationEventArgs> Pushed;
        public event EventHandler<PopupNavigationEventArgs> Popped;

        public IReadOnlyList<PopupPage> PopupStack
        {
            get { lock (_stack) return _stack.ToArray(); }
        }

        public Task PushAsync(PopupPage page, bool animate = true)
        {
            lock (_stack)
                _stack.Add(page);
            return Device.InvokeOnMainThreadAsync(async () =>
            {
                if (page.Parent == null)
                    page.Parent = Application.Current;
                page.SendAppearing();
                Pushed?.Invoke(this, new PopupNavigationEventArgs(page, animate));
                if (animate && page.Animation != null)
                    await page.Animation.Appearing(page.Content, page);
            });
        }

        public Task PopAsync(bool animate = true)
        {
            PopupPage page;
            lock (_stack)
            {
                if (_stack.Count == 0)
                    throw new IndexOutOfRangeException("No Page in PopupStack");
                page = _stack[_stack.Count - 1];
                _stack.RemoveAt(_stack.Count - 1);
            }
            return RemoveAsync(page, animate);
        }

        public Task PopAllAsync(bool animate = true)
        {
            PopupPage[] pages;
            lock (_stack)
            {
                if (_stack.Count == 0)
                    throw new IndexOutOfRangeException("No Page in PopupStack");
                pages = _stack.ToArray();
                _stack.Clear();
            }
            var tasks = new List<Task>();
            for (int i = pages.Length - 1; i >= 0; i--)
                tasks.Add(RemoveAsync(pages[i], animate));
            return Task.WhenAll(tasks);
        }

        private Task RemoveAsync(PopupPage page, bool animate)
        {
            return Device.InvokeOnMainThreadAsync(async () =>
            {
                if (animate && page.Animation != null)
                    await page.Animation.Disappearing(page.Content, page);
                page.SendDisappearing();
                Popped?.Invoke(this, new PopupNavigationEventArgs(page, animate));
            });
        }
    }
}
