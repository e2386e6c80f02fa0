/*
 * Receives the ZXing Result of a scanned barcode.
 */
using ZXing;

namespace BridgeApp.View.Pages
{
    public interface BarcodeScannedCallback
    {
         void OnBarcodeScanned(Result result);
    }
}
