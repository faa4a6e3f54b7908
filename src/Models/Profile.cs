using System.Threading.Tasks;
using SQLite;

namespace Authenticator.Models
{
    public class Profile
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [Unique]
        public string Name { get; set; }

        public ProfileType ProfileType { get; set; }

        /// <summary>
        /// True only for the profile the app makes on a first start.
        /// </summary>
        public bool FirstStartProfile { get; set; }

        public string RemoteSeed { get; set; }

        /// <summary>
        /// The device id, given to the setup web page so that it can compute the same tokens.
        /// </summary>
        public string HardwareId { get; set; }

        /// <summary>
        /// 6 or 8.
        /// </summary>
        public int PinGridMatrixSize { get; set; }

        /// <summary>
        /// The PINpass code length: 6, 7 or 8.
        /// </summary>
        public int PinPassRowSize { get; set; }

        public bool ShowPinGrid { get; set; }

        public bool ShowPinPass { get; set; }

        public bool UseBiometrics { get; set; }

        /// <summary>
        /// Four comma-separated hex colours without '#', one for each quadrant of the grid.
        /// </summary>
        public string CustomColors { get; set; }

        /// <summary>
        /// Base64 of the logo image.
        /// </summary>
        public string CustomLogoImage { get; set; }

        public string CustomLogoDescription { get; set; }

        public bool IsDefaultProfile()
        {
            return FirstStartProfile;
        }

        public PinGridMatrixSizes GetPinGridMatrixSize()
        {
            return PinGridMatrixSize == 8 ? PinGridMatrixSizes.Eight : PinGridMatrixSizes.Six;
        }

        public void SetDefaults()
        {
            ProfileType = ProfileType.Google;
            PinGridMatrixSize = 6;
            PinPassRowSize = 6;
            ShowPinGrid = true;
            ShowPinPass = true;
            UseBiometrics = false;
        }

        public Task SetUseBiometrics(bool value)
        {
            UseBiometrics = value;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Keeps the id and stores the profile, as its callers save nothing after it.
        /// </summary>
        public async Task SetHardwareId(string hardwareId)
        {
            HardwareId = hardwareId;
            await Factory.GetDatabase().UpdateProfileAsync(this);
        }
    }
}
