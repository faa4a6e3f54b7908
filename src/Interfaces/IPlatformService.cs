using ZXing.Mobile;

namespace Authenticator.Interfaces
{
    /// <summary>
    /// What the app asks of the phone's platform, which registers the implementation with the
    /// DependencyService.
    /// </summary>
    public interface IPlatformService
    {
        /// <summary>
        /// Hides the app from screenshots and the task switcher.
        /// </summary>
        void AddSecureWindowFlag();

        void ClearSecureWindowFlag();

        void SetLocalDarkMode(bool isDark);

        /// <summary>
        /// False when the text could not be copied.
        /// </summary>
        bool CopyToClipboard(string text);

        /// <summary>
        /// The name of the phone's biometric method, or empty when it has none.
        /// </summary>
        string GetBiometricsDescription();

        MobileBarcodeScanningOptions GetScanningOptions();

        (int Width, int Height) ImageSizeFromBytes(byte[] imageBytes);
    }
}
