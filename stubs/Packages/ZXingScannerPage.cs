// Stand-in for the ZXing.Net.Mobile.Forms camera scanner page and its options (the phone's camera,
// a device). When the page appears, its camera frame is read from the image file that the
// environment variable AUTHENTICATOR_CAMERA_FRAME names (PNG, JPEG or BMP), ZXing.Net
// decodes it, turned as the camera would see it over its frames, and a decoded code is raised
// through OnScanResult, as the camera thread would.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using StbImageSharp;
using Xamarin.Forms;
using ZXing.Common;
using ZXing.Mobile;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        public List<BarcodeFormat> PossibleFormats { get; set; } = new List<BarcodeFormat>();
    }
}

namespace ZXing.Net.Mobile.Forms
{
    public delegate void ScanResultDelegate(Result result);

    public class ZXingScannerPage : ContentPage
    {
        readonly MobileBarcodeScanningOptions _options;

        public event ScanResultDelegate OnScanResult;

        public ZXingScannerPage(MobileBarcodeScanningOptions options = null, View customOverlay = null)
        {
            _options = options ?? new MobileBarcodeScanningOptions();
            Content = customOverlay;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            var framePath = Environment.GetEnvironmentVariable("AUTHENTICATOR_CAMERA_FRAME");
            if (!string.IsNullOrEmpty(framePath))
                Task.Run(() => ScanFrame(framePath));
        }

        void ScanFrame(string framePath)
        {
            var image = ImageResult.FromMemory(File.ReadAllBytes(framePath), ColorComponents.Grey);
            var reader = new BarcodeReaderGeneric
            {
                AutoRotate = true,
                Options = new DecodingOptions { PossibleFormats = _options.PossibleFormats, TryHarder = true }
            };
            var result = reader.Decode(new RGBLuminanceSource(image.Data, image.Width, image.Height,
                RGBLuminanceSource.BitmapFormat.Gray8));
            if (result != null)
                OnScanResult?.Invoke(result);
        }
    }
}
