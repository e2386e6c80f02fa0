// The phone's text screen (stand-in for Android's renderers, drawing plain text) and its
// find-and-tap helpers, used by the phone's console and by the tests. Start runs the app in this
// process on a data folder, as Android starts it: the app's files folder (files/, $HOME as
// Xamarin.Android sets it; the databases go to its Documents/), the shared storage (sdcard/,
// EXTERNAL_STORAGE), Application.Context, then MainActivity's OnCreate on the UI thread. Static state (Xamarin.Forms, the app's singletons) allows one app per
// process.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Android.OS;
using BridgeApp.Droid;
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using ScnViewGestures.Plugin.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using ZXing.Net.Mobile.Forms;

namespace Phone
{
	public sealed class ScreenItem
	{
		internal Action TapAction;
		internal Action HoldAction;
		internal Action<string> TypeAction;

		/// <summary>Its number on the screen, from 1.</summary>
		public int Number { get; internal set; }

		/// <summary>text, tap (text in a tappable view), row, button, entry, editor, search, switch, checkbox, slider, picker, date,
		/// time, image, tap, web, camera, or choice (a dialog's).</summary>
		public string Kind { get; internal set; }

		public string Text { get; internal set; }

		/// <summary>The view shown (null for a dialog's choice).</summary>
		public Element Element { get; internal set; }

		public override string ToString() =>
			string.Format("{0,3}. {1}{2}", Number, Kind == "text" ? "" : "[" + Kind + "] ", Text);
	}

	public sealed class Screen
	{
		private static readonly TimeSpan Quiet = TimeSpan.FromMilliseconds(200);
		private static Screen _started;

		private readonly List<string> _lines = new List<string>();
		private int _linesTaken;
		private List<ScreenItem> _items = new List<ScreenItem>();

		private Screen(string dataFolder)
		{
			DataFolder = dataFolder;
		}

		/// <summary>The folder given by BRIDGEAPP_DATA, else ~/.bridgeapp.</summary>
		public static string DefaultDataFolder =>
			System.Environment.GetEnvironmentVariable("BRIDGEAPP_DATA")
			?? Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile), ".bridgeapp");

		public string DataFolder { get; }

		public Looper Looper => Looper.MainLooper;

		public MainActivity Activity { get; private set; }

		public PhoneWindow Window => PhoneWindow.Current;

		/// <summary>The page shown under any dialog (the top popup, else the current page).</summary>
		public Page Page => Looper.Send(() => Window.TopPage);

		/// <summary>The top open dialog (alert, action sheet, picker list), or null.</summary>
		public PhoneDialog Dialog => Window.Dialogs.LastOrDefault();

		/// <summary>Everything shown besides pages: toasts, opened addresses, shares, in order.</summary>
		public IReadOnlyList<string> Lines
		{
			get { lock (_lines) return _lines.ToArray(); }
		}

		/// <summary>Starts the app in this process on the data folder (default: DefaultDataFolder).</summary>
		public static Screen Start(string dataFolder = null)
		{
			if (_started != null)
				throw new InvalidOperationException("The app already runs in this process (one app per process).");
			var screen = _started = new Screen(Path.GetFullPath(dataFolder ?? DefaultDataFolder));
			var files = Path.Combine(screen.DataFolder, "files");
			var storage = Path.Combine(screen.DataFolder, "sdcard");
			// .NET on Linux takes $HOME/Documents for the Personal folder, and "" while it is missing.
			Directory.CreateDirectory(Path.Combine(files, "Documents"));
			Directory.CreateDirectory(storage);
			System.Environment.SetEnvironmentVariable("HOME", files);
			System.Environment.SetEnvironmentVariable("EXTERNAL_STORAGE", storage);
			Plugin.DownloadManager.CrossDownloadManager.DestinationFolder = Path.Combine(storage, "Download");
			System.Environment.SetEnvironmentVariable("BRIDGEAPP_PING_ADDRESS", "127.0.0.1");

			// The catalogue and firmware stand-ins on free loopback ports, unless a setting points elsewhere.
			var catalogue = System.Environment.GetEnvironmentVariable("BRIDGEAPP_CATALOGUE_URL") ?? Servers.CatalogueServer.Start();
			BridgeApp.PIMService.HttpConstants.ServiceUrl = catalogue;
			BridgeApp.PIMService.HttpConstants.DocumentPrefix = catalogue;
			BridgeApp.Firmware.REST.FirmwareRestConstants.firmwareRestHost =
				System.Environment.GetEnvironmentVariable("BRIDGEAPP_FIRMWARE_URL") ?? Servers.FirmwareServer.Start();

			Android.Widget.Toast.Shown += text => screen.AddLine("toast: " + text);
			nexus.protocols.ble.SimulatedBridge.Printed += screen.AddLine;
			Android.Content.Context.ActivityStarted += intent =>
				screen.AddLine("opened: " + intent.Data + (intent.Type != null ? " (" + intent.Type + ")" : ""));
			Xamarin.Essentials.Share.Requested += request => screen.AddLine("shared: " + request.File.FullPath);
			Xamarin.Essentials.DeviceDisplay.KeepScreenOnChanged += on => screen.AddLine("keep screen on: " + (on ? "yes" : "no"));
			Android.App.Activity.Finished += activity => screen.Looper.Quit();

			Android.App.Application.Context = new Android.App.Application();
			screen.Looper.Post(() =>
			{
				screen.Activity = new MainActivity();
				screen.Activity.PerformCreate(null);
				screen.Activity.PerformStart();
			});
			screen.Settle();
			return screen;
		}

		private void AddLine(string line)
		{
			lock (_lines)
				_lines.Add(line);
			LineAdded?.Invoke(line);
		}

		/// <summary>Raised (on any thread) for each new line.</summary>
		public event Action<string> LineAdded;

		/// <summary>The lines added since the last call.</summary>
		public IReadOnlyList<string> TakeLines()
		{
			lock (_lines)
			{
				var taken = _lines.Skip(_linesTaken).ToArray();
				_linesTaken = _lines.Count;
				return taken;
			}
		}

		/// <summary>Waits until the app has been idle a moment; false if it is still busy after the timeout.</summary>
		public bool Settle(int timeoutMs = 10000)
		{
			var idle = Looper.WaitIdle(Quiet, TimeSpan.FromMilliseconds(timeoutMs));
			ThrowIfStopped();
			return idle;
		}

		private void ThrowIfStopped()
		{
			if (Looper.Crash != null)
				throw new InvalidOperationException("The app stopped: " + Looper.Crash.Message, Looper.Crash);
		}

		// ---- reading

		/// <summary>The numbered items on the screen now (a dialog's choices while one is open).</summary>
		public IReadOnlyList<ScreenItem> Render()
		{
			ThrowIfStopped();
			if (Window == null)
				throw new InvalidOperationException("The app shows no window.");
			var items = Looper.Send(() =>
			{
				var list = new List<ScreenItem>();
				var dialog = Dialog;
				if (dialog != null)
					for (int i = 0; i < dialog.Choices.Count; i++)
					{
						var index = i;
						list.Add(new ScreenItem { Kind = "choice", Text = dialog.Choices[i], TapAction = () => dialog.Choose(index) });
					}
				else
					Visit(Window.TopPage, null, "text", list);
				return list;
			});
			for (int i = 0; i < items.Count; i++)
				items[i].Number = i + 1;
			_items = items;
			return items;
		}

		/// <summary>The screen as the phone prints it: title, numbered items (a dialog: title, message, choices).</summary>
		public string Text()
		{
			var items = Render();
			var text = new StringBuilder();
			var dialog = Dialog;
			if (dialog != null)
			{
				text.AppendLine("== " + (string.IsNullOrEmpty(dialog.Title) ? "(dialog)" : dialog.Title) + " ==");
				if (!string.IsNullOrEmpty(dialog.Message))
					text.AppendLine(dialog.Message);
			}
			else
			{
				var page = Page;
				text.AppendLine("== " + (string.IsNullOrEmpty(page?.Title) ? page?.GetType().Name : page.Title) + " ==");
			}
			foreach (var item in items)
				text.AppendLine(item.ToString());
			return text.ToString();
		}

		/// <summary>The first item whose text is <paramref name="text"/> (ignoring case), else the first containing it; or null.</summary>
		public ScreenItem Find(string text)
		{
			var items = Render();
			return items.FirstOrDefault(i => string.Equals(i.Text, text, StringComparison.OrdinalIgnoreCase))
				?? items.FirstOrDefault(i => i.Text != null && i.Text.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0);
		}

		/// <summary>Waits until an item (or a line not yet taken) with that text shows; returns the item (null for a line).</summary>
		public ScreenItem WaitFor(string text, int timeoutMs = 10000)
		{
			var clock = System.Diagnostics.Stopwatch.StartNew();
			while (true)
			{
				Settle(timeoutMs);
				var item = Find(text);
				if (item != null || Lines.Skip(_linesTaken).Any(l => l.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0))
					return item;
				if (clock.ElapsedMilliseconds > timeoutMs)
					throw new TimeoutException("\"" + text + "\" did not show. The screen:\n" + Text());
				System.Threading.Thread.Sleep(100);
			}
		}

		// ---- acting (each waits for the app to settle)

		/// <summary>Taps / toggles / opens item N of the screen.</summary>
		public void Tap(int number) => Act(Item(number).TapAction, "tapped");

		public void Tap(string text) => Act(Required(text).TapAction, "tapped");

		/// <summary>A long press (on a view with gestures).</summary>
		public void Hold(int number) => Act(Item(number).HoldAction, "held");

		public void Hold(string text) => Act(Required(text).HoldAction, "held");

		/// <summary>Types into an entry (then completes and unfocuses it), picks a picker's item by its
		/// text, sets a slider, date or time.</summary>
		public void Type(int number, string text) => Type(Item(number), text);

		public void Type(string itemText, string text) => Type(Required(itemText), text);

		private void Type(ScreenItem item, string text)
		{
			if (item.TypeAction == null)
				throw new InvalidOperationException("Item " + item.Number + " takes no text.");
			Act(() => item.TypeAction(text), "typed");
		}

		/// <summary>The back key.</summary>
		public void Back() => Act(() => Activity.OnBackPressed(), "back");

		/// <summary>The camera sees a barcode.</summary>
		public void Scan(string code) => Act(() => ZXingScannerView.Scan(code), "scan");

		/// <summary>The user leaves the app: it is paused (Application sleeps, properties saved), then stopped.</summary>
		public void Quit()
		{
			if (Looper.IsAlive)
			{
				Looper.Post(() => Activity.PerformPause());
				Looper.WaitIdle(Quiet, TimeSpan.FromSeconds(5));
				Looper.Quit();
			}
		}

		private ScreenItem Item(int number)
		{
			Render();
			if (number < 1 || number > _items.Count)
				throw new ArgumentOutOfRangeException(nameof(number), "No item " + number + " on the screen.");
			return _items[number - 1];
		}

		private ScreenItem Required(string text) =>
			Find(text) ?? throw new InvalidOperationException("No item \"" + text + "\" on the screen:\n" + Text());

		private void Act(Action action, string what)
		{
			if (action == null)
				throw new InvalidOperationException("That item cannot be " + what + ".");
			ThrowIfStopped();
			Looper.Post(action);
			Settle();
		}

		// ---- the walk over the views (on the UI thread)

		private static void Add(List<ScreenItem> items, string kind, string text, Element element, Action tap = null, Action<string> type = null)
		{
			items.Add(new ScreenItem { Kind = kind, Text = text, Element = element, TapAction = tap, TypeAction = type });
		}

		/// <summary>Lists the views of <paramref name="element"/> that show text or take input; <paramref name="tap"/>
		/// is what a tap on plain text does there (the nearest tappable container's gesture).</summary>
		private static void Visit(Element element, ScreenItem tap, string textKind, List<ScreenItem> items)
		{
			if (element is WebView page)
				Load(page);
			if (element == null || element is VisualElement visual && !visual.IsVisible)
				return;
			var view = element as View;
			var own = view != null ? Gesture(view) : null;
			if (own != null)
				tap = own;
			switch (element)
			{
				case Label label:
					Add(items, tap != null && textKind == "text" ? "tap" : textKind, label.FormattedText?.ToString() ?? label.Text, label, tap?.TapAction);
					items[items.Count - 1].HoldAction = tap?.HoldAction;
					return;
				case Button button:
					Add(items, "button", button.Text + Disabled(button), button, Enabled(button, () => ((IButtonController)button).SendClicked()));
					return;
				case ImageButton imageButton:
					Add(items, "button", Describe(imageButton.Source) + Disabled(imageButton), imageButton, Enabled(imageButton, () => ((IButtonController)imageButton).SendClicked()));
					return;
				case Entry entry:
					Add(items, "entry", Shown(entry.Text, entry.Placeholder) + Disabled(entry), entry, Enabled(entry, () => Focus(entry, true)), Typing(entry, () => ((IEntryController)entry).SendCompleted()));
					return;
				case Editor editor:
					Add(items, "editor", Shown(editor.Text, editor.Placeholder) + Disabled(editor), editor, Enabled(editor, () => Focus(editor, true)), Typing(editor, () => ((IEditorController)editor).SendCompleted()));
					return;
				case SearchBar search:
					Add(items, "search", Shown(search.Text, search.Placeholder) + Disabled(search), search, Enabled(search, () => Focus(search, true)), Typing(search, () => ((ISearchBarController)search).OnSearchButtonPressed()));
					return;
				case Switch toggle:
					Add(items, "switch", (toggle.IsToggled ? "on" : "off") + Disabled(toggle), toggle, Enabled(toggle, () => toggle.IsToggled = !toggle.IsToggled));
					return;
				case CheckBox check:
					Add(items, "checkbox", (check.IsChecked ? "checked" : "not checked") + Disabled(check), check, Enabled(check, () => check.IsChecked = !check.IsChecked));
					return;
				case Slider slider:
					Add(items, "slider", slider.Value.ToString(CultureInfo.InvariantCulture) + " (" + slider.Minimum.ToString(CultureInfo.InvariantCulture) + ".." + slider.Maximum.ToString(CultureInfo.InvariantCulture) + ")" + Disabled(slider), slider, null,
						Enabled(slider, text =>
						{
							((ISliderController)slider).SendDragStarted();
							slider.Value = double.Parse(text, CultureInfo.InvariantCulture);
							((ISliderController)slider).SendDragCompleted();
						}));
					return;
				case Picker picker:
					var selected = picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : null;
					Add(items, "picker", Shown(selected, picker.Title) + Disabled(picker), picker,
						Enabled(picker, () => PhoneWindow.Current.Show(new PhoneDialog(picker.Title, null, picker.Items.ToList(), i =>
						{
							if (i >= 0)
								picker.SelectedIndex = i;
						}))),
						Enabled(picker, text =>
						{
							var index = picker.Items.ToList().FindIndex(i => string.Equals(i, text, StringComparison.OrdinalIgnoreCase));
							if (index < 0)
								throw new ArgumentException("The picker has no item \"" + text + "\".");
							picker.SelectedIndex = index;
						}));
					return;
				case DatePicker date:
					Add(items, "date", date.Date.ToString(string.IsNullOrEmpty(date.Format) ? "d" : date.Format) + Disabled(date), date, null,
						Enabled(date, text => date.Date = DateTime.Parse(text, CultureInfo.InvariantCulture)));
					return;
				case TimePicker time:
					Add(items, "time", DateTime.Today.Add(time.Time).ToString(string.IsNullOrEmpty(time.Format) ? "t" : time.Format) + Disabled(time), time, null,
						Enabled(time, text => time.Time = TimeSpan.Parse(text, CultureInfo.InvariantCulture)));
					return;
				case ListView list:
					VisitRows(list, items);
					return;
				case WebView web:
					Add(items, "web", (web.Source as UrlWebViewSource)?.Url ?? (web.Source as HtmlWebViewSource)?.Html, web);
					return;
				case ZXingScannerView camera:
					Add(items, "camera", camera.IsScanning ? "scanning (scan CODE)" : "off", camera);
					return;
			}
			var before = items.Count;
			foreach (var child in ((IElementController)element).LogicalChildren)
				Visit(child, tap, textKind, items);
			if (own != null && items.Count == before)
			{
				Add(items, view is Image || FirstImage(view) != null ? "image" : "tap", Describe((view as Image ?? FirstImage(view))?.Source) ?? view.GetType().Name, view, own.TapAction);
				items[items.Count - 1].HoldAction = own.HoldAction;
			}
		}

		private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<WebView, object> Loaded =
			new System.Runtime.CompilerServices.ConditionalWeakTable<WebView, object>();

		/// <summary>The web view's renderer loads its address once: the phone shows the address and
		/// fetches nothing, so the load is reported done.</summary>
		private static void Load(WebView web)
		{
			if (web.Source == null || Loaded.TryGetValue(web, out _))
				return;
			Loaded.Add(web, null);
			var url = (web.Source as UrlWebViewSource)?.Url;
			Looper.MainLooper.Post(() =>
			{
				var controller = (IWebViewController)web;
				controller.SendNavigating(new WebNavigatingEventArgs(WebNavigationEvent.NewPage, web.Source, url));
				controller.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, web.Source, url, WebNavigationResult.Success));
			});
		}

		/// <summary>The rows each list has reported as shown, by their item (a recycling list gives a new
		/// Cell each time it is read).</summary>
		private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<ListView, Dictionary<object, Cell>> Appeared =
			new System.Runtime.CompilerServices.ConditionalWeakTable<ListView, Dictionary<object, Cell>>();

		private static void VisitRows(ListView list, List<ScreenItem> items)
		{
			var rows = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
			var appeared = Appeared.GetOrCreateValue(list);
			var shown = new HashSet<object>();
			for (int i = 0; i < rows.Count; i++)
			{
				var index = i;
				var cell = rows[i];
				var item = cell.BindingContext ?? cell;
				// The list's renderer reports each row it shows for the first time...
				if (shown.Add(item) && !appeared.ContainsKey(item))
				{
					appeared.Add(item, cell);
					Looper.MainLooper.Post(() => ((IListViewController)list).SendCellAppearing(cell));
				}
				var row = new ScreenItem { TapAction = Enabled(list, () => list.NotifyRowTapped(index, cell)) };
				var before = items.Count;
				if (cell is TextCell textCell)
					Add(items, "row", textCell.Text + (string.IsNullOrEmpty(textCell.Detail) ? "" : " - " + textCell.Detail), textCell, row.TapAction);
				else if (cell is ViewCell viewCell)
					Visit(viewCell.View, row, "row", items);
				if (items.Count == before)
					Add(items, "row", "row " + (i + 1), cell, row.TapAction);
			}
			// ...and each row whose item has left the list.
			foreach (var gone in appeared.Where(a => !shown.Contains(a.Key)).ToList())
			{
				appeared.Remove(gone.Key);
				Looper.MainLooper.Post(() => ((IListViewController)list).SendCellDisappearing(gone.Value));
			}
		}

		/// <summary>The tap (and long press) of a view with gestures, or null.</summary>
		private static ScreenItem Gesture(View view)
		{
			if (view is ViewGestures gestures)
				return new ScreenItem
				{
					TapAction = Enabled(view, () =>
					{
						gestures.OnTouchBegan(0, 0);
						gestures.OnTouchEnded(0, 0);
						gestures.OnTap();
					}),
					HoldAction = Enabled(view, () =>
					{
						gestures.OnTouchBegan(0, 0);
						gestures.OnLongTap();
						gestures.OnTouchEnded(0, 0);
					})
				};
			var taps = view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
			if (taps.Count == 0)
				return null;
			return new ScreenItem { TapAction = Enabled(view, () => taps.ForEach(t => t.SendTapped(view))) };
		}

		private static Action Enabled(VisualElement element, Action action) => () =>
		{
			if (element.IsEnabled)
				action();
		};

		private static Action<string> Enabled(VisualElement element, Action<string> action) => text =>
		{
			if (element.IsEnabled)
				action(text);
		};

		private static Action<string> Typing(InputView input, Action complete) => Enabled(input, text =>
		{
			Focus(input, true);
			input.Text = input.MaxLength >= 0 && text.Length > input.MaxLength ? text.Substring(0, input.MaxLength) : text;
			complete();
			Focus(input, false);
		});

		private static void Focus(VisualElement element, bool focused) =>
			((IVisualElementController)element).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, focused);

		private static string Disabled(VisualElement element) => element.IsEnabled ? "" : " (disabled)";

		private static string Shown(string value, string placeholder) =>
			string.IsNullOrEmpty(value) ? "(" + placeholder + ")" : value;

		private static Image FirstImage(Element element)
		{
			foreach (var child in ((IElementController)element).LogicalChildren)
			{
				if (child is Image image)
					return image;
				var inner = FirstImage(child);
				if (inner != null)
					return inner;
			}
			return null;
		}

		/// <summary>An image source as a short name: "x.svg" for a resource, the file or the address.</summary>
		private static string Describe(ImageSource source)
		{
			switch (source)
			{
				case SvgImageSource svg:
					return Describe(svg.ImageSource);
				case EmbeddedResourceImageSource resource:
					var parts = resource.Uri.OriginalString.Split('?')[0].Split('.');
					return parts.Length >= 2 ? parts[parts.Length - 2] + "." + parts[parts.Length - 1] : resource.Uri.OriginalString;
				case FileImageSource file:
					return file.File;
				case UriImageSource uri:
					return uri.Uri.ToString();
				case null:
					return null;
				default:
					return "image";
			}
		}
	}
}
