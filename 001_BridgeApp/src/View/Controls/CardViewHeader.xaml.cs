/*
 * Shows an editable card header with a title, a description and an options icon, and passes the
 * user's edits back through events. Listeners hear about an edit only when a field loses focus,
 * through OnNameChanged or OnDescriptionChanged with that field's current text. When a field gains
 * focus while still showing its default placeholder text, the text is cleared first.
 */
using System;
using BridgeApp.Resources.Values;
using BridgeApp.Transformations;
using FFImageLoading.Svg.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BridgeApp.View.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CardViewHeader : BaseButtonFrameView
    {
        public delegate void NameChanged(string name);

        public delegate void DescriptionChanged(string description);

        public event NameChanged OnNameChanged;

        public event DescriptionChanged OnDescriptionChanged;

        private bool _editTitleOnly;
        public CardViewHeader(bool editTitleOnly=false)
        {
            InitializeComponent();
            // This must be set before Editable on the next line, because the Editable setter reads
            // it to decide whether the description can be edited.
            _editTitleOnly = editTitleOnly;
            Editable = true;

            Options.Source = ResourceProvider.GetInstance().GetSvgImageFromRes("ic_arrow_right_white.svg");

            ManageContent();

            Header.Unfocused += HeaderUnfocused;
            Desc.Unfocused += DescUnfocused;
        }

        private void DescUnfocused(object sender, FocusEventArgs e)
        {
            OnDescriptionChanged?.Invoke(Desc.Text);
        }

        private void HeaderUnfocused(object sender, FocusEventArgs e)
        {
            OnNameChanged?.Invoke(Header.Text);
        }

        public void SetOnTapListener(Action<bool> action)
        {
            // Clearing first leaves one tap handler, so each call replaces the previous action
            // instead of adding another.
            Container.GestureRecognizers.Clear();
            Container.GestureRecognizers.Add( new TapGestureRecognizer
            {
                Command = new Command(()=>
                {
                    // Taps do nothing while no options image is set; otherwise the action always
                    // receives true.
                    if (Options.Source != null)
                    {
                        // The '#' becomes a space and is trimmed off, then '66' is added in front
                        // as the alpha, so a colour '#RRGGBB' becomes '#66RRGGBB'.
                        var colorFadeTransformation = new ColorFadeTransformation(Options, "#fff", "#66"+
                            Colors.OBDAVORed.Replace('#',' ').Trim(), false);
                        colorFadeTransformation.Start();
                        action.Invoke(true);
                    }
                })
            } );
        }
        public string Title
        {
            get => Header.Text;
            // Text longer than 25 characters is cut to 22 plus an ellipsis, so a 30-character
            // title shows as 25 characters, and the getter returns this shortened text.
            set => Header.Text = value.Length > 25 ? value.Substring(0,22) + "..." : value;
        }
        public string Description
        {
            get => Desc.Text;
            set => Desc.Text = value;
        }

        public SvgImageSource OptionsImage
        {
            get => null;
            set => Options.Source = value;
        }

        public bool HasOptionsMenu
        {
            get => Options.IsVisible;
            set => Options.IsVisible = value;
        }

        public bool Editable
        {
            get => Header.IsEnabled;
            set
            {
                Header.IsEnabled = value;

                Header.TextColor = ResourceProvider.GetInstance().GetColor(Colors.SolidWhite);
                Header.Focused += Header_Focused;

                // In title-only mode the description stays disabled whatever value is, and its
                // placeholder-clearing handler is removed.
                if (_editTitleOnly)
                {
                    Desc.IsEnabled = false;
                    Desc.Focused -= Desc_Focused;
                }
                else
                {
                    Desc.IsEnabled = value;
                    Desc.Focused += Desc_Focused;

                    Desc.TextColor = ResourceProvider.GetInstance().GetColor(Colors.SolidWhite);
                }
            }
        }

        private void Desc_Focused(object sender, FocusEventArgs e)
        {
            // Only the placeholder is cleared, so the user types into an empty field; any other
            // text is kept.
            if (Desc.Text.Equals(Strings.ProjectDescription))
            {
                Desc.Text = "";
            }
        }

        private void Header_Focused(object sender, FocusEventArgs e)
        {
            if (Header.Text.Equals(Strings.NewProject))
            {
               Header.Text = "";
            }
        }
    }
}
