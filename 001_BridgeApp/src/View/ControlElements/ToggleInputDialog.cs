/*
 * Shows a popup for editing a ToggleInput: a title, an optional picker of command descriptors, and
 * a switch between two labels taken from the input's Options. The constructor stores the input and
 * callback, builds the views in BuildLayout, then fills the labels, switch and icons in
 * UpdateContent, which runs again whenever the picker selection changes. The switch writes
 * IsActive on the shared input as soon as it flips. OK copies the switch state once more, closes
 * the popup and passes the input to the callback, while Cancel only closes it.
 */
using System;
using BridgeApp.BLE.IR;
using BridgeApp.BLE.IR.ControlElements;
using BridgeApp.Resources.Values;
using BridgeApp.View.ControlElements;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Remotes = BridgeApp.Resources.Values.Remotes;
using Xamarin.Forms;
using FFImageLoading.Svg.Forms;

namespace BridgeApp.View.ControlElements
{
	class ToggleInputDialog : PopupPage
	{
		private ToggleInput _input = null;
		private string _title;
		private ResourceProvider _resProvider;
		private StackLayout toggleLeft;
		private StackLayout toggleRight;
		private Label labelLeft;
		private Label labelRight;
		private Switch toggle;
		private SvgCachedImage toggleLeftIcon;
		private SvgCachedImage toggleRightIcon;
		private Picker selector;
		private IControlElementCallback _callback;

		/// <summary>
		/// -1 makes the picker list every command descriptor; any other value trims the list as
		/// computed in BuildLayout.
		/// </summary>
		private int _selectorCount = -1;

		public ToggleInputDialog(String title, ToggleInput input, IControlElementCallback callback, int selectorCount)
		{
			_input = input;
			this._title = title;
			_resProvider = ResourceProvider.GetInstance();
			_callback = callback;
			_selectorCount = selectorCount;

			// BuildLayout must run first because UpdateContent writes into the labels, switch,
			// icons and picker that it creates.
			BuildLayout();
			UpdateContent();
		}

		private void BuildLayout()
		{
			Label titleLabel = new Label
			{
				VerticalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				Text = Remotes.RemoteStrings.ResourceManager.GetString(_title),
				TextColor = ResourceProvider.GetInstance().GetColor(Colors.SolidBlack),
				Margin = new Thickness(0, 0, 0, 16)
			};

			// Starts from the input's current IsActive; UpdateContent sets it again after the
			// picker selection has been applied.
			toggle = new Switch
			{
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				IsToggled = _input.IsActive
			};

			labelLeft = new Label
			{
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				Text = "Dummy",
				TextColor = ResourceProvider.GetInstance().GetColor(Colors.SolidBlack)
			};

			toggleLeftIcon = new SvgCachedImage
			{
				Source = _resProvider.GetSvgImageFromRes("toggleOff.svg"),
				HeightRequest = ResourceProvider.GetInstance().GetDimen(Dimensions.IconSizeMedium),
				WidthRequest = ResourceProvider.GetInstance().GetDimen(Dimensions.IconSizeMedium),
				HorizontalOptions = LayoutOptions.EndAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
			};

			toggleLeft = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Children = { labelLeft, toggleLeftIcon }
			};

			// Tapping the left group passes 0, which ToggleClicked turns into IsActive false; the
			// right group below passes 1 for true.
			toggleLeft.GestureRecognizers.Add(new TapGestureRecognizer
			{
				Command = new Command(() => ToggleClicked(0))
			});

			labelRight = new Label
			{
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				Text = "Dummy",
				TextColor = ResourceProvider.GetInstance().GetColor(Colors.SolidBlack)
			};

			toggleRightIcon = new SvgCachedImage
			{
				Source = _resProvider.GetSvgImageFromRes("toggleOff.svg"),
				HeightRequest = ResourceProvider.GetInstance().GetDimen(Dimensions.IconSizeMedium),
				WidthRequest = ResourceProvider.GetInstance().GetDimen(Dimensions.IconSizeMedium),
				HorizontalOptions = LayoutOptions.EndAndExpand,
				VerticalOptions = LayoutOptions.Center,
			};

			toggleRight = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Children = { labelRight, toggleRightIcon }
			};

			toggleRight.GestureRecognizers.Add(new TapGestureRecognizer
			{
				Command = new Command(() => ToggleClicked(1))
			});

			// The switch reports its own state through ToggleClicked, so off maps to 0 and on maps
			// to 1, the same values the left and right tap groups use.
			toggle.Toggled += (s, e) => {
				ToggleClicked(toggle.IsToggled ? 1 : 0);
			};


			Button okButton = new Button
			{
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.End,
				WidthRequest = 50,
				BackgroundColor = ResourceProvider.GetInstance().GetColor(Colors.AlmostWhite),
				Text = Strings.OK,
				TextColor = ResourceProvider.GetInstance().GetColor(Colors.OBDAVORed),
			};

			okButton.Clicked += (s, e) =>
			{
				ApproveSelection();
			};

			Button cancelButton = new Button
			{
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.End,
				BackgroundColor = ResourceProvider.GetInstance().GetColor(Colors.AlmostWhite),
				Text = Strings.Cancel,
				TextColor = ResourceProvider.GetInstance().GetColor(Colors.IconGray)
			};

			cancelButton.Clicked += (s, e) =>
			{
				PopupNavigation.Instance.PopAsync();
			};

			selector = new Picker { Margin = new Thickness(0, 0, 0, 16) };
			// With no selector the picker stays empty and UpdateContent later hides it.
			if (_input.Selector() != null)
			{
				if (_selectorCount == -1)
				{
					foreach (CommandDescriptor desc in _input.Selector().CommandDescriptors)
					{
						selector.Items.Add(desc.description);
					}
				}
				else
				{
					int uniqueSelectorCount = _input.Selector().GetUniqueSelectorCount();
					int totalSelectors = _input.Selector().CommandDescriptors.Count;
					// The list keeps every descriptor before the unique ones and only the first
					// _selectorCount unique ones. For example, 10 descriptors with 4 unique and a
					// count of 2 give start 6 and items 0 to 7. The i < totalSelectors check stops
					// a count larger than the unique tail from indexing past the list.
					int start = totalSelectors - uniqueSelectorCount;
					for (int i = 0; i < totalSelectors && i < start + _selectorCount; i++)
					{
						selector.Items.Add(_input.Selector().CommandDescriptors[i].description);
					}
				}
				// The handler is attached before SelectedIndex is set, so the initial selection
				// already runs SelectorChanged. That call stores the index back and calls
				// UpdateContent, which relies on the labels and switch created above.
				selector.SelectedIndexChanged += SelectorChanged;
				selector.SelectedIndex = _input.Selector().GetActiveCommandDescriptorIndex();
			}


			Frame frame = new Frame
			{
				WidthRequest = 200,
				Padding = new Thickness(24, 24, 24, 0),
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				HasShadow = false,
				OutlineColor = ResourceProvider.GetInstance().GetColor(Colors.FrameShadow),
				BackgroundColor = ResourceProvider.GetInstance().GetColor(Colors.AlmostWhite),
				InputTransparent = ResourceProvider.Android
			};

			StackLayout layout = new StackLayout
			{
				VerticalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = Color.Transparent,
				Children = {
					titleLabel,
					selector,
					new StackLayout{
						Orientation = StackOrientation.Horizontal,
						VerticalOptions = LayoutOptions.Center,
						HorizontalOptions = LayoutOptions.FillAndExpand,
						BackgroundColor = Color.Transparent,
						Spacing = 30,
						Children = { labelLeft, toggle, labelRight }
					},
					new StackLayout
					{
						Orientation = StackOrientation.Horizontal,
						HorizontalOptions = LayoutOptions.End,
						Children = {  cancelButton, okButton }
					}
				}
			};

			frame.Content = layout;
			Content = frame;
		}

		private void ToggleClicked(int state)
		{
			// Any nonzero state counts as active.
			_input.IsActive = (state != 0);
		}

		private void ApproveSelection()
		{
			// IsActive is taken from the switch again before the popup closes and the callback
			// receives the input.
			_input.IsActive = toggle.IsToggled;
			PopupNavigation.Instance.PopAsync();
			// PopAsync is started but not awaited, so the callback can run while the popup is
			// still being removed.
			_callback.SelectionMade(_input);
		}


		private void UpdateContent()
		{
			// Without a selector the null-conditional yields null and GetValueOrDefault gives 0,
			// so the first option pair is used.
			int index = (_input.Selector()?.GetActiveCommandDescriptorIndex()).GetValueOrDefault();
			// An active index past the end of Options falls back to pair 0. For example, a
			// selector on index 3 with only 2 option pairs shows pair 0.
			if ((_input.Selector()?.GetActiveCommandDescriptorIndex()).GetValueOrDefault() >= _input.Options.Count)
			{
				index = 0;
			}
			toggle.IsToggled = _input.IsActive;
			// Element 1 of the pair labels the left side and element 0 labels the right side. Both
			// descriptions are resource keys looked up in RemoteStrings.
			labelLeft.Text = Remotes.RemoteStrings.ResourceManager.GetString(_input.Options[index][1].description);
			labelRight.Text = Remotes.RemoteStrings.ResourceManager.GetString(_input.Options[index][0].description);
			// The two icons always show opposite images: when the input is active the left icon
			// shows on, and when it is inactive the right icon does.
			toggleLeftIcon.Source = _input.IsActive ? _resProvider.GetSvgImageFromRes("toggleOn.svg") : _resProvider.GetSvgImageFromRes("toggleOff.svg");
			toggleRightIcon.Source = _input.IsActive ? _resProvider.GetSvgImageFromRes("toggleOff.svg") : _resProvider.GetSvgImageFromRes("toggleOn.svg");
			if (_input.Selector() == null)
			{
				selector.IsVisible = false;
			}
		}

		private void SelectorChanged(object sender, EventArgs e)
		{
			Picker picker = (Picker)sender;
			// The picker index goes straight to the selector, and UpdateContent then picks the
			// option pair for it.
			_input.Selector().SetActiveCommandDescriptor(picker.SelectedIndex);
			UpdateContent();
		}


		// Should we close the popup when clicked on the surrounding background
		protected override bool OnBackgroundClicked()
		{
			// Returning false keeps the popup open, so only OK or Cancel closes it.
			return false;
		}
	}
}
