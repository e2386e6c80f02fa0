/*
 * Asks for a name in a popup with a text field, an optional preset picker and OK/Cancel buttons.
 * OK hands the entered text to the success callback only when it is not blank after trimming, and
 * otherwise shows an alert; Cancel calls deny. When presets are given, tapping the add icon opens
 * an action sheet of them and copies the chosen one into the field, so the user can either pick or
 * type a name. Neither button handler closes the popup itself.
 */
using System;
using BridgeApp.Resources.Values;
using BridgeApp.View.Controls;
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace BridgeApp.View.DialogPages
{
    public class AddDialog : PopupPage
    {

	    /// <summary>
	    /// presets may be null or empty, and in both cases the preset row is hidden so the name can
	    /// only be typed.
	    /// </summary>
	    public AddDialog(string title, Action<string> success, Action deny, string[] presets = null)
	    {

    			Animation = new Rg.Plugins.Popup.Animations.ScaleAnimation();

	        var entry = new StyleableEntry
	        {
	            VerticalOptions = LayoutOptions.Center,
	            HorizontalOptions = LayoutOptions.FillAndExpand,
	            Placeholder = Strings.NameHint,
	            PlaceholderColor = ResourceProvider.GetInstance().GetColor(Colors.PrimaryTextColor).MultiplyAlpha(0.25),
	            Mode = StyleableEntry.StyleMode.Red,
	            Margin = new Thickness(0, 0, 0, 24),
	        };

	        // Three spaces pad the OK text on each side on iOS, and none are added on Android or
	        // WinPhone.
	        var okButton = new Button
	        {
	            VerticalOptions = LayoutOptions.Center,
	            HorizontalOptions = LayoutOptions.FillAndExpand,
	            BackgroundColor = ResourceProvider.GetInstance().GetColor(Colors.AlmostWhite),
                WidthRequest=50,
                Text = Device.OnPlatform(
                    iOS: "   ",
                    Android: string.Empty,
                    WinPhone: string.Empty) + Strings.OK + Device.OnPlatform(
                    iOS: "   ",
                    Android: string.Empty,
                    WinPhone: string.Empty), TextColor = ResourceProvider.GetInstance().GetColor(Colors.OBDAVORed)
            };

	        var cancelButton = new Button
	        {
	            VerticalOptions = LayoutOptions.Center,
	            HorizontalOptions = LayoutOptions.FillAndExpand,
	            BackgroundColor = ResourceProvider.GetInstance().GetColor(Colors.AlmostWhite),
                    Text = Device.OnPlatform(
                        iOS: "   ",
                        Android: string.Empty,
                        WinPhone: string.Empty) + Strings.Cancel + Device.OnPlatform(
                        iOS: "   ",
                        Android: string.Empty,
                        WinPhone: string.Empty), TextColor = ResourceProvider.GetInstance().GetColor(Colors.IconGray)
            };

	        okButton.Clicked+= (s, e) =>
	        {
	            // For example, "  " trims to empty and triggers the alert, while " Car " passes
	            // and is handed on untrimmed as " Car ".
	            if (!string.IsNullOrEmpty(entry.Text?.Trim()))
	            {
	                success.Invoke(entry.Text);
	            }
	            else
	            {
	                // Only the alert appears; the popup stays open with the field unchanged.
	                DisplayAlert(Strings.NameNotSetTitle, Strings.NameNotSet, Strings.OK);
	            }
	        };

	        cancelButton.Clicked+= (s, e) => { deny.Invoke(); };

	        var addImage = new SvgCachedImage
	        {
	            Source = ResourceProvider.GetInstance().GetSvgImageFromRes("ic_circle_add.svg"),
	            HeightRequest = ResourceProvider.GetInstance().GetDimen(Dimensions.IconSizeSmall),
	            WidthRequest = ResourceProvider.GetInstance().GetDimen(Dimensions.IconSizeSmall),
	            HorizontalOptions = LayoutOptions.EndAndExpand,
	            VerticalOptions = LayoutOptions.Center
	        };

	        addImage.GestureRecognizers.Add(new TapGestureRecognizer
	        {
	            Command = new Command(async () =>
	            {
	                // Passing null as the destructive button leaves the sheet with the cancel
	                // button plus one button per preset.
	                var preset = await DisplayActionSheet(Strings.NamePreset, Strings.Cancel, null, presets);
	                // The sheet yields null when dismissed without a choice and the cancel text
	                // when Cancel is tapped, and both leave the field unchanged; with presets
	                // {"Home", "Car"}, tapping "Car" sets the field to "Car".
	                if (preset != null && !preset.Equals(Strings.Cancel))
	                {
	                    // Overwrites anything already typed in the field.
	                    entry.Text = preset;
	                }
	            })
	        });

	        // The row is hidden unless there is at least one preset, which also keeps the icon
	        // from opening an empty sheet.
	        var presetsLayout = new StackLayout
	        {
	            Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand, Children =
	            {
	                new Label {Text = Strings.NamePreset},
	                addImage
	            },
	            IsVisible = presets != null && presets.Length > 0,
	            Margin = new Thickness(0, 0, 0, 24)
	        };

            var frame = new Frame
            {
                Padding = new Thickness(24, 24, 24, 0),
                WidthRequest = 200,
                OutlineColor = ResourceProvider.GetInstance().GetColor(Colors.FrameShadow),
                BackgroundColor = ResourceProvider.GetInstance().GetColor(Colors.AlmostWhite),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HasShadow = false,
                InputTransparent = ResourceProvider.Android,
                Content = new StackLayout
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.Transparent,
                    Children =
                    {
                        new Label
                        {
                            VerticalOptions = LayoutOptions.Start,
                            HorizontalOptions = LayoutOptions.StartAndExpand,
                            Text = title,
                            TextColor = ResourceProvider.GetInstance().GetColor(Colors.SolidBlack),
                            Margin = new Thickness(0, 0, 0, 16)
                        },
                        entry,
                        presetsLayout,
                        new StackLayout
                        {
                            Orientation =  StackOrientation.Horizontal,
                            HorizontalOptions = LayoutOptions.End,
                            Children =
                            {
                                cancelButton,
                                okButton
                            }
                        }
                    }
                }
            };

            Content = frame;
	    }
	    
	    /// <summary>
	    /// Returning false keeps the popup open when the area outside the frame is tapped.
	    /// </summary>
	    protected override bool OnBackgroundClicked() => false;
	    
    }
}
