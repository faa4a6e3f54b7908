using Xamarin.Forms;
using ZXing.Mobile;
using ZXing.Net.Mobile.Forms;

namespace Authenticator.Scanner
{
    /// <summary>
    /// The camera page that scans a profile's setup QR code.
    /// </summary>
    public class QrScannerPage : ZXingScannerPage
    {
        public QrScannerPage(MobileBarcodeScanningOptions options, View customOverlay) : base(options, customOverlay)
        {
        }
    }
}
