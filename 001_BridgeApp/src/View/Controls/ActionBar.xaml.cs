/*
 * A reusable header view: tapping the back button plays a color fade on its image, then calls
 * whatever callback SetCallback registered. Pages set the title, show or hide the back button, and
 * add, remove or swap their own views in the option area. On Android, iOSStatus is removed from
 * the layout once, during construction.
 */
using System;
using System.Collections.Generic;
using BridgeApp.Resources.Values;
using BridgeApp.Transformations;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BridgeApp.View.Controls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ActionBar : ContentView
	{
		public interface ActionBarCallback
		{
			bool OnNavigateBack(bool callHome = false);
		}

		private ActionBarCallback _callback;

		public ActionBar()
		{
			InitializeComponent();
			BackBtn.Source = ResourceProvider.GetInstance().GetSvgImageFromRes("ic_back_red.svg");
			BackBtnContainer.GestureRecognizers.Add(new TapGestureRecognizer()
			{
				Command = new Command(()=> {

					ColorFadeTransformation transformation;
					transformation = new ColorFadeTransformation(BackBtn, Colors.SolidWhite,Colors.LightGray,false);
					transformation.Start();

					// With no callback set, a tap only plays the fade; callHome keeps its default
					// of false.
					_callback?.OnNavigateBack();
				})
			});

			if (ResourceProvider.Android)
			{
				Wrapper.Children.Remove(iOSStatus);
			}
		}

		public void SetCallback(ActionBarCallback callback)
		{
			_callback = callback;
		}

		public void AddActionBarItem(Xamarin.Forms.View item)
		{
			OptionContainer.Children.Add(item);
		}

		public void RemoveActionBarItem(Xamarin.Forms.View item)
		{
			OptionContainer.Children.Remove(item);
		}

		public void ReplaceActionBarItem(Xamarin.Forms.View existing, Xamarin.Forms.View replacer)
		{
			// existing must already be in the option area, since IndexOf would return -1 and
			// Insert would throw; inserting first keeps replacer at existing's position.
			OptionContainer.Children.Insert(OptionContainer.Children.IndexOf(existing), replacer);
			OptionContainer.Children.Remove(existing);
		}

		public string Title
		{
			get { return TitleLbl.Text; }
			set { TitleLbl.Text = value; }
		}

		public bool HasBackButton
		{
			get { return BackBtnContainer.IsVisible; }
			// Hiding the container also hides its tap target.
			set { BackBtnContainer.IsVisible = value; }
		}
	}
}
