// Stand-in for ZXing.Net.Mobile.Forms: ZXingScannerView and ZXingDefaultOverlay. There is no
// camera: the phone's camera stand-in hands a code to Scan(), which raises OnScanResult on every
// view that is scanning, with a ZXing.Result from ZXing.Net.
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using ZXing;

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingScannerView : View
    {
        public delegate void ScanResultDelegate(Result result);

        private static readonly List<ZXingScannerView> Scanning = new List<ZXingScannerView>();

        public static readonly BindableProperty IsScanningProperty =
            BindableProperty.Create(nameof(IsScanning), typeof(bool), typeof(ZXingScannerView), false,
                propertyChanged: (b, o, n) =>
                {
                    lock (Scanning)
                    {
                        Scanning.Remove((ZXingScannerView)b);
                        if ((bool)n)
                            Scanning.Add((ZXingScannerView)b);
                    }
                });

        public static readonly BindableProperty IsTorchOnProperty =
            BindableProperty.Create(nameof(IsTorchOn), typeof(bool), typeof(ZXingScannerView), false);

        public event ScanResultDelegate OnScanResult;

        public bool IsScanning
        {
            get { return (bool)GetValue(IsScanningProperty); }
            set { SetValue(IsScanningProperty, value); }
        }

        public bool IsTorchOn
        {
            get { return (bool)GetValue(IsTorchOnProperty); }
            set { SetValue(IsTorchOnProperty, value); }
        }

        public void RaiseScanResult(Result result)
        {
            OnScanResult?.Invoke(result);
        }

        /// <summary>The camera: delivers a scanned code to the views that are scanning.</summary>
        public static void Scan(string text, BarcodeFormat format = BarcodeFormat.EAN_13)
        {
            ZXingScannerView[] views;
            lock (Scanning)
                views = Scanning.ToArray();
            foreach (var view in views)
                view.RaiseScanResult(new Result(text, null, null, format));
        }
    }

    public class ZXingDefaultOverlay : Grid
    {
        public delegate void FlashButtonClickedDelegate(Button sender, EventArgs e);

        public static readonly BindableProperty TopTextProperty =
            BindableProperty.Create(nameof(TopText), typeof(string), typeof(ZXingDefaultOverlay), string.Empty);

        public static readonly BindableProperty ShowFlashButtonProperty =
            BindableProperty.Create(nameof(ShowFlashButton), typeof(bool), typeof(ZXingDefaultOverlay), false);

        public event FlashButtonClickedDelegate FlashButtonClicked;

        public ZXingDefaultOverlay()
        {
            var topText = new Label { HorizontalTextAlignment = TextAlignment.Center, VerticalOptions = LayoutOptions.Start };
            topText.SetBinding(Label.TextProperty, new Binding(nameof(TopText), source: this));
            Children.Add(topText);

            var flash = new Button { Text = "Flash", HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Start };
            flash.SetBinding(IsVisibleProperty, new Binding(nameof(ShowFlashButton), source: this));
            flash.Clicked += (s, e) => FlashButtonClicked?.Invoke(flash, e);
            Children.Add(flash);
        }

        public string TopText
        {
            get { return (string)GetValue(TopTextProperty); }
            set { SetValue(TopTextProperty, value); }
        }

        public bool ShowFlashButton
        {
            get { return (bool)GetValue(ShowFlashButtonProperty); }
            set { SetValue(ShowFlashButtonProperty, value); }
        }
    }
}
