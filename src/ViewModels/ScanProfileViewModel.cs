using System.Collections.Specialized;
using System.Threading.Tasks;
using Authenticator.Models;

namespace Authenticator.ViewModels
{
    /// <summary>
    /// The setup pages: the start page with or without the manual-setup choice, and the complete
    /// page with the checked values of a scanned QR code.
    /// </summary>
    public class ScanProfileViewModel : BaseViewModel
    {
        NameValueCollection _values;

        public ScanProfileViewModel(bool showManual)
        {
            ShowManual = showManual;
        }

        public ScanProfileViewModel(NameValueCollection values)
        {
            _values = values;
        }

        public bool ShowManual { get; }

        public bool HideManual => !ShowManual;

        public bool HasCheckedCameraPermissions { get; set; }

        public string DisplayDeviceId => Factory.GetProfile().HardwareId;

        /// <summary>
        /// Stores the code's values in the current profile: remote seed, grid size and code length
        /// where given, and the custom colours and logo, which are removed where not given.
        /// </summary>
        public async Task UpdateProfileFromValues()
        {
            var profile = Factory.GetProfile();
            profile.ProfileType = ProfileType.QrCode;
            profile.RemoteSeed = _values["rs"];
            if (!string.IsNullOrEmpty(_values["gs"]))
                profile.PinGridMatrixSize = int.Parse(_values["gs"]);
            if (!string.IsNullOrEmpty(_values["cl"]))
                profile.PinPassRowSize = int.Parse(_values["cl"]);
            profile.CustomColors = _values["cc"];
            profile.CustomLogoImage = _values["logobytesbase64"];
            profile.CustomLogoDescription = profile.CustomLogoImage == null ? null : profile.Name + " logo";

            await Factory.GetDatabase().UpdateProfileAsync(profile);
        }
    }
}
