/*
 * Takes the cached settings and current profile from Factory, copies each editable value into its
 * own field, and exposes those fields for binding. Edits stay in the fields until SaveSettings
 * writes them back onto the same shared objects, stores both and has the main page rebuild its
 * carousel. The theme works differently: it writes straight into the shared settings and applies
 * at once, but it reaches the database only with the next write of the settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Authenticator.Interfaces;
using Authenticator.Models;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Authenticator.ViewModels
{
    /// <summary>
    /// Shared by the settings page and its sub-pages. It edits copies of the settings and of the
    /// current profile; SaveSettings stores them, so the tokens never see a half-made change.
    /// </summary>
    public class SettingsPageViewModel : BaseViewModel
    {
        /// <summary>
        /// The shared Factory objects themselves; any code holding them sees the values once
        /// SaveSettings writes into them.
        /// </summary>
        Settings _settings;
        Profile _profile;
        /// <summary>
        /// Working values for the bound properties. They are read once in the constructor and
        /// written back only in SaveSettings.
        /// </summary>
        bool _showKeyboard;
        bool _showTransactionSigning;
        bool _enableScreenShots;
        bool _showPinGrid;
        bool _showPinPass;
        bool _useBiometrics;
        string _remoteSeed;
        /// <summary>
        /// Exists only in this view model; it is neither loaded from nor saved to the profile.
        /// </summary>
        bool _remoteSeedIsPassword;
        int _pinGridMatrixSize;
        int _pinPassRowSize;
        string _currentProfileName;
        /// <summary>
        /// Asked once from the platform. An empty answer hides the biometric switch through
        /// ShowBiometrics.
        /// </summary>
        string _biometricsDescription;

        public ICommand CopyDeviceId { get; private set; }

        public SettingsPageViewModel()
        {
            _settings = Factory.GetSettings();
            _profile = Factory.GetProfile();

            _showKeyboard = _settings.ShowKeyboard;
            _showTransactionSigning = _settings.ShowTransactionSigning;
            _enableScreenShots = _settings.EnableScreenShots;
            _currentProfileName = _settings.CurrentProfileName;
            _showPinGrid = _profile.ShowPinGrid;
            _showPinPass = _profile.ShowPinPass;
            _useBiometrics = _profile.UseBiometrics;
            _remoteSeed = _profile.RemoteSeed;
            _pinGridMatrixSize = _profile.PinGridMatrixSize;
            _pinPassRowSize = _profile.PinPassRowSize;
            _biometricsDescription = DependencyService.Get<IPlatformService>().GetBiometricsDescription();

            // Copies the device id that the profile holds, the same one the setup web page needs.
            CopyDeviceId = new Command(() => DependencyService.Get<IPlatformService>().CopyToClipboard(DisplayDeviceId));
        }

        public bool ShowKeyboard
        {
            get
            {
                return _showKeyboard;
            }
            set
            {
                SetProperty(ref _showKeyboard, value);
            }
        }

        public bool ShowTransactionSigning
        {
            get
            {
                return _showTransactionSigning;
            }
            set
            {
                SetProperty(ref _showTransactionSigning, value);
            }
        }

        public bool EnableScreenShots
        {
            get
            {
                return _enableScreenShots;
            }
            set
            {
                SetProperty(ref _enableScreenShots, value);
            }
        }

        public bool ShowPinGrid
        {
            get
            {
                return _showPinGrid;
            }
            set
            {
                // SetProperty returns true only on a change, so the enabled flag is announced only
                // when it can have moved.
                if (SetProperty(ref _showPinGrid, value))
                    OnPropertyChanged(nameof(PinGridSettingsEnabled));
            }
        }

        public bool ShowPinPass
        {
            get
            {
                return _showPinPass;
            }
            set
            {
                // Same pattern as ShowPinGrid, for the code-length choice.
                if (SetProperty(ref _showPinPass, value))
                    OnPropertyChanged(nameof(PinPassSettingsEnabled));
            }
        }

        /// <summary>
        /// The grid size can be chosen while the PINgrid is shown.
        /// </summary>
        public bool PinGridSettingsEnabled => ShowPinGrid;

        /// <summary>
        /// The code length can be chosen while the PINpass is shown.
        /// </summary>
        public bool PinPassSettingsEnabled => ShowPinPass;

        public bool UseBiometrics
        {
            get
            {
                return _useBiometrics;
            }
            set
            {
                SetProperty(ref _useBiometrics, value);
            }
        }

        public string BiometricsDescription => _biometricsDescription;

        /// <summary>
        /// The biometric switch is offered when the phone names a biometric method.
        /// </summary>
        public bool ShowBiometrics => !string.IsNullOrEmpty(_biometricsDescription);

        /// <summary>
        /// Read live from the profile rather than a working copy, since nothing here edits it.
        /// </summary>
        public string DisplayDeviceId => _profile.HardwareId;

        public ProfileType ProfileType => _profile.ProfileType;

        public string RemoteSeed
        {
            get
            {
                return _remoteSeed;
            }
            set
            {
                SetProperty(ref _remoteSeed, value);
            }
        }

        public bool RemoteSeedIsPassword
        {
            get
            {
                return _remoteSeedIsPassword;
            }
            set
            {
                SetProperty(ref _remoteSeedIsPassword, value);
            }
        }

        /// <summary>
        /// A profile set up from a QR code keeps the remote seed of its code.
        /// </summary>
        public bool RemoteSeedSettingsEnabled => ProfileType == ProfileType.Google;

        /// <summary>
        /// "6 x 6" or "8 x 8".
        /// </summary>
        public string PinGridMatrixSizeFormatted
        {
            get
            {
                // Example: 8 gives "8 x 8".
                return $"{_pinGridMatrixSize} x {_pinGridMatrixSize}";
            }
            set
            {
                // Any text but "8 x 8" maps to 6, as Profile.GetPinGridMatrixSize does for any
                // value other than 8. CallerMemberName raises PinGridMatrixSizeFormatted, which is
                // the bound name.
                SetProperty(ref _pinGridMatrixSize, value == "8 x 8" ? 8 : 6);
            }
        }

        public int PinPassRowSize
        {
            get
            {
                return _pinPassRowSize;
            }
            set
            {
                // Stored as given, with no check against the 6, 7 or 8 that Profile documents.
                SetProperty(ref _pinPassRowSize, value);
            }
        }

        public string CurrentProfileName
        {
            get
            {
                return _currentProfileName;
            }
            set
            {
                // ProfileDetailViewModel sets this when the current profile is renamed.
                // SaveSettings does not copy it back, because that rename already stored the
                // settings.
                SetProperty(ref _currentProfileName, value);
            }
        }

        /// <summary>
        /// Queries the database on every read and blocks until it answers. Names come in profile Id
        /// order.
        /// </summary>
        public IEnumerable<string> ProfileNames =>
            Factory.GetDatabase().GetProfilesAsync().GetAwaiter().GetResult().Select(p => p.Name);

        /// <summary>
        /// The declared names System, Light and Dark, the same strings Settings.GetPreferredTheme
        /// parses.
        /// </summary>
        public IEnumerable<string> Themes => Enum.GetNames(typeof(PreferredThemes));

        /// <summary>
        /// A chosen theme is applied at once and stored with the settings.
        /// </summary>
        public string PreferredThemeValue
        {
            get
            {
                return _settings.PreferredTheme;
            }
            set
            {
                // Unlike the other properties, this writes into the shared settings at once, so
                // App.SetCurrentTheme sees the choice. Setting the same value again still raises
                // the event and applies the theme again.
                _settings.PreferredTheme = value;
                OnPropertyChanged(nameof(PreferredThemeValue));
                App.SetCurrentTheme(_settings);
            }
        }

        public string VersionNumber => AppInfo.VersionString;

        public string BuildNumber => AppInfo.BuildString;

        /// <summary>
        /// Stores the settings and the profile, then reloads the main page's tokens.
        /// </summary>
        public void SaveSettings()
        {
            // Copies back every working value except CurrentProfileName and RemoteSeedIsPassword.
            _settings.ShowKeyboard = ShowKeyboard;
            _settings.ShowTransactionSigning = ShowTransactionSigning;
            _settings.EnableScreenShots = EnableScreenShots;
            _profile.ShowPinGrid = ShowPinGrid;
            _profile.ShowPinPass = ShowPinPass;
            _profile.UseBiometrics = UseBiometrics;
            _profile.RemoteSeed = RemoteSeed;
            _profile.PinGridMatrixSize = _pinGridMatrixSize;
            _profile.PinPassRowSize = PinPassRowSize;

            var database = Factory.GetDatabase();
            // Settings first, then the profile, each waited on, so both are stored before the
            // carousel reloads. A profile whose Id is still 0 is inserted here.
            database.UpdateSettingsAsync(_settings).GetAwaiter().GetResult();
            database.UpdateProfileAsync(_profile).GetAwaiter().GetResult();

            // The main page's tokens read the shared Factory objects, so this reload picks up the
            // saved values.
            Factory.GetMainPageViewModel().LoadCarouselItems();
        }
    }
}
