// Stand-in for Xamarin.Forms.Platform.Android's Platform (the activity's window): it shows the
// application's pages, so it enables each page it shows and sends it appearing / disappearing as
// pages are pushed and popped, shows popups above them, and turns DisplayAlert and
// DisplayActionSheet (sent through MessagingCenter) into dialogs, which the phone's screen shows
// and answers.
using System;
using System.Collections.Generic;
using System.Linq;
using Rg.Plugins.Popup.Events;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
	public sealed class PhoneWindow
	{
		private static PhoneWindow _current;
		private readonly List<PhoneDialog> _dialogs = new List<PhoneDialog>();
		private readonly HashSet<NavigationPage> _watched = new HashSet<NavigationPage>();

		/// <summary>The window of the running activity.</summary>
		public static PhoneWindow Current
		{
			get { return _current; }
			internal set
			{
				_current?.Detach();
				_current = value;
			}
		}

		internal PhoneWindow(Application application)
		{
			Application = application;
			MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) => Show(PhoneDialog.ForAlert(args)));
			MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, args) => Show(PhoneDialog.ForActionSheet(args)));
			PopupNavigation.Instance.Pushed += OnPopupPushed;
			PopupNavigation.Instance.Popped += OnPopupPopped;
			application.PropertyChanging += OnMainPageChanging;
			application.PropertyChanged += OnMainPageChanged;
			ShowPage(application.MainPage);
		}

		public Application Application { get; }

		/// <summary>The open dialogs, the top one last.</summary>
		public IReadOnlyList<PhoneDialog> Dialogs
		{
			get { lock (_dialogs) return _dialogs.ToArray(); }
		}

		/// <summary>What the user sees under the dialogs: the top popup, else the current page.</summary>
		public Page TopPage
		{
			get
			{
				var popup = PopupNavigation.Instance.PopupStack.LastOrDefault();
				if (popup != null)
					return popup;
				Page page = Application.MainPage;
				while (page is NavigationPage navigation)
					page = navigation.CurrentPage;
				return page;
			}
		}

		public void Show(PhoneDialog dialog)
		{
			dialog.Closed += () =>
			{
				lock (_dialogs)
					_dialogs.Remove(dialog);
			};
			lock (_dialogs)
				_dialogs.Add(dialog);
		}

		/// <summary>The back key: the top dialog is cancelled, else the pages handle it.
		/// (Popups do not see it: MainActivity does not hand the key to Rg.Plugins.Popup.)</summary>
		internal bool HandleBack()
		{
			var dialog = Dialogs.LastOrDefault();
			if (dialog != null)
			{
				dialog.Cancel();
				return true;
			}
			return Application.MainPage != null && Application.MainPage.SendBackButtonPressed();
		}

		private void Detach()
		{
			MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
			MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
			PopupNavigation.Instance.Pushed -= OnPopupPushed;
			PopupNavigation.Instance.Popped -= OnPopupPopped;
			Application.PropertyChanging -= OnMainPageChanging;
			Application.PropertyChanged -= OnMainPageChanged;
			foreach (var navigation in _watched)
				Unwatch(navigation);
			_watched.Clear();
		}

		private void OnMainPageChanging(object sender, PropertyChangingEventArgs e)
		{
			if (e.PropertyName == nameof(Application.MainPage) && Application.MainPage != null)
				Application.MainPage.SendDisappearing();
		}

		private void OnMainPageChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(Application.MainPage))
				ShowPage(Application.MainPage);
		}

		/// <summary>Renders a page: it is enabled (pending alerts go out) and appears, with the page it shows.</summary>
		private void ShowPage(Page page)
		{
			if (page == null)
				return;
			page.IsPlatformEnabled = true;
			if (page is NavigationPage navigation)
			{
				if (_watched.Add(navigation))
				{
					navigation.Pushed += OnPushed;
					navigation.Popped += OnPopped;
					navigation.PoppedToRoot += OnPopped;
				}
				if (navigation.CurrentPage != null)
					navigation.CurrentPage.IsPlatformEnabled = true;
			}
			page.SendAppearing();
		}

		private void Unwatch(NavigationPage navigation)
		{
			navigation.Pushed -= OnPushed;
			navigation.Popped -= OnPopped;
			navigation.PoppedToRoot -= OnPopped;
		}

		private void OnPushed(object sender, NavigationEventArgs e)
		{
			var navigation = (NavigationPage)sender;
			var pages = navigation.Pages.ToList();
			if (pages.Count > 1)
				pages[pages.Count - 2].SendDisappearing();
			ShowPage(e.Page);
		}

		private void OnPopped(object sender, NavigationEventArgs e)
		{
			e.Page.SendDisappearing();
			ShowPage(((NavigationPage)sender).CurrentPage);
		}

		private void OnPopupPushed(object sender, PopupNavigationEventArgs e)
		{
			e.Page.IsPlatformEnabled = true;
		}

		private void OnPopupPopped(object sender, PopupNavigationEventArgs e)
		{
			e.Page.IsPlatformEnabled = false;
		}
	}

	/// <summary>An Android dialog: a title, a message and choices; the back key cancels it.</summary>
	public sealed class PhoneDialog
	{
		private readonly Action<int> _answer;
		private bool _closed;

		/// <param name="answer">Called with the chosen index, or -1 when cancelled.</param>
		public PhoneDialog(string title, string message, IReadOnlyList<string> choices, Action<int> answer)
		{
			Title = title;
			Message = message;
			Choices = choices;
			_answer = answer;
		}

		public string Title { get; }
		public string Message { get; }
		public IReadOnlyList<string> Choices { get; }

		internal event Action Closed;

		public void Choose(int index)
		{
			if (index < 0 || index >= Choices.Count)
				throw new ArgumentOutOfRangeException(nameof(index));
			Close(index);
		}

		public void Cancel() => Close(-1);

		private void Close(int index)
		{
			if (_closed)
				return;
			_closed = true;
			Closed?.Invoke();
			_answer(index);
		}

		internal static PhoneDialog ForAlert(AlertArguments args)
		{
			var choices = new List<string>();
			if (args.Accept != null)
				choices.Add(args.Accept);
			choices.Add(args.Cancel);
			return new PhoneDialog(args.Title, args.Message, choices, i => args.SetResult(args.Accept != null && i == 0));
		}

		internal static PhoneDialog ForActionSheet(ActionSheetArguments args)
		{
			var choices = args.Buttons.ToList();
			if (args.Destruction != null)
				choices.Add(args.Destruction);
			if (args.Cancel != null)
				choices.Add(args.Cancel);
			return new PhoneDialog(args.Title, null, choices, i => args.SetResult(i < 0 ? null : choices[i]));
		}
	}
}
