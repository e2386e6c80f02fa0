/*
 * Shows a popup that fires a TriggerInput's command after confirmation, with a title, the input's
 * InfoText, an optional picker of command descriptors, and Cancel and OK buttons. The constructor
 * stores the input and callback, builds the views, then calls UpdateContent, which hides the
 * picker when the input has no selector. Picking an entry sets the selector's active descriptor at
 * once. OK calls TriggerCommand, closes the popup and passes the input to the callback, while
 * Cancel only closes it.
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
	class TriggerInputDialog : PopupPage
	{
		private TriggerInput _input = null;
		private string _title;
		private Picker selector;
		private IControlElementCallback _callback;
		/// <summary>
		/// -1 lists every command descriptor in the picker; other values trim the list as computed
		/// in BuildLayout.
		/// </summary>
		private int _selectorCount = -1;

		public TriggerInputDialog(String title, TriggerInput input, IControlElementCallback callback, int selectorCount)
		{
			_input = input;
			this._title = title;
			_callback = callback;
			_selectorCount = selectorCount;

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
			
			// InfoText is shown as it is, unlike the title, which is a key looked up in
			// RemoteStrings.
			Label infoLabel = new Label
			{
				VerticalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				Text = _input.InfoText,
				TextColor = ResourceProvider.GetInstance().GetColor(Colors.SolidBlack),
				Margin = new Thickness(0, 0, 0, 16)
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
			// With no selector the picker stays empty and UpdateContent hides it.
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
					// Keeps the descriptors before the unique ones plus the first _selectorCount
					// unique ones. For example, 6 descriptors with 3 unique and a count of 1 give
					// start 3 and items 0 to 3. The i < totalSelectors check caps a count that is
					// too large.
					int start = totalSelectors - uniqueSelectorCount;
					for (int i = 0; i < totalSelectors && i < start + _selectorCount; i++)
					{
						selector.Items.Add(_input.Selector().CommandDescriptors[i].description);
					}
				}
				// The handler is attached before SelectedIndex is set, so the initial selection
				// runs SelectorChanged and writes the same index back to the selector.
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
					infoLabel,
					selector,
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

		private void ApproveSelection()
		{
			// The command fires before the popup starts closing and before the callback receives
			// the input.
			_input.TriggerCommand();
			PopupNavigation.Instance.PopAsync();
			_callback.SelectionMade(_input);
		}


		private void UpdateContent()
		{
			_input.Selector()?.GetActiveCommandDescriptorIndex();

			if (_input.Selector() == null)
			{
				selector.IsVisible = false;
			}
		}

		private void SelectorChanged(object sender, EventArgs e)
		{
			Picker picker = (Picker)sender;
			// The selection is stored on the input immediately, so it stays in place even if the
			// dialog is then cancelled.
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
