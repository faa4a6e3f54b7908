// Part of the phone stand-in host: the app's IPlatformService as the Android platform gives it.
// The clipboard, the secure-window flag and the dark-mode state are kept here and written to the
// console; the phone has a fingerprint sensor; image sizes are read from the image's header.
using System;
using System.IO;
using Authenticator.Interfaces;
using StbImageSharp;
using ZXing;
using ZXing.Mobile;

namespace PhoneHost
{
    public class PlatformService : IPlatformService
    {
        public string ClipboardText { get; private set; }

        public bool SecureWindow { get; private set; }

        public bool DarkMode { get; private set; }

        public void AddSecureWindowFlag()
        {
            SecureWindow = true;
            Console.WriteLine("[phone] secure window on");
        }

        public void ClearSecureWindowFlag()
        {
            SecureWindow = false;
            Console.WriteLine("[phone] secure window off");
        }

        public void SetLocalDarkMode(bool isDark)
        {
            DarkMode = isDark;
            Console.WriteLine($"[phone] dark mode {(isDark ? "on" : "off")}");
        }

        public bool CopyToClipboard(string text)
        {
            ClipboardText = text;
            Console.WriteLine($"[phone] clipboard: {text}");
            return true;
        }

        public string GetBiometricsDescription() => "Fingerprint";

        public MobileBarcodeScanningOptions GetScanningOptions()
        {
            return new MobileBarcodeScanningOptions { PossibleFormats = { BarcodeFormat.QR_CODE } };
        }

        public (int Width, int Height) ImageSizeFromBytes(byte[] imageBytes)
        {
            var info = ImageInfo.FromStream(new MemoryStream(imageBytes))
                ?? throw new InvalidDataException("The bytes are not an image.");
            return (info.Width, info.Height);
        }
    }
}
