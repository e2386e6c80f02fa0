/*
 * Shows a tappable button whose taps run the OnTap of the listener set most recently. The Title
 * and Icon setters pass their values directly to the TitleLabel and SvgIcon elements.
 */
using BridgeApp.Resources.Values;
using FFImageLoading.Svg.Forms;
using SkiaSharp;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Command = Xamarin.Forms.Command;

namespace BridgeApp.View.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FloatingActionButton : ContentView
    {
        private float _size;
        private float factor = 0;
        private readonly SKPaint _paint = new SKPaint();
        private OnTapListener _listener;

        private bool touched = false;
        private long startTime;


        public FloatingActionButton()

        {
            InitializeComponent();
            // The command reads _listener each time a tap fires, so a listener set after
            // construction still takes effect. With no listener set, a tap does nothing.
            FabButton.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(() => { _listener?.OnTap(); }) }) ;
        }

        /// <summary>
        /// Replaces any earlier listener; passing null makes later taps do nothing.
        /// </summary>
        public void SetOnTapListener(OnTapListener listener)
        {
            _listener = listener; 
        }

       

        public string Title
        {
            get { return null; }
            set { TitleLabel.Text = value; }

        }

        public ImageSource Icon
        {
            get { return null; }
           

            set { 
                SvgIcon.Source = value;
                
            }
        }


      
    }
}
