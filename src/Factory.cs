/*
 * Holds one lazily made instance each of the database, crypto helper, main page and view models.
 * It also caches the settings and current profile that the rest of the app reads through it. The
 * cached settings and profile are objects shared by every caller, so an edit made on them is seen
 * everywhere before it is stored. ClearSettings and ClearProfile drop these caches, so the next
 * Get reloads from the database.
 */
using Authenticator.Models;
using Authenticator.ViewModels;
using Authenticator.Views;

namespace Authenticator
{
    /// <summary>
    /// The app's single instances, each made on first use, and the cached settings and current
    /// profile.
    /// </summary>
    public static class Factory
    {
        static Database _database;
        static Crypto _crypto;
        static Settings _settings;
        static Profile _profile;
        static MainPage _mainPage;
        static MainPageViewModel _mainPageViewModel;
        static ActionBarViewModel _actionBarViewModel;
        static PinGridViewModel _pinGridViewModel;
        static PinPassViewModel _pinPassViewModel;

        public static Database GetDatabase()
        {
            return _database ??= new Database();
        }

        public static Crypto GetCrypto()
        {
            return _crypto ??= new Crypto();
        }

        public static Settings GetSettings()
        {
            // Read once from the database, then reused until ClearSettings.
            return _settings ??= GetDatabase().GetSettings();
        }

        public static void ClearSettings()
        {
            _settings = null;
        }

        /// <summary>
        /// The profile that Settings.CurrentProfileName names. With none stored it is the first-start
        /// profile, with a new device id, which is stored when it is first saved.
        /// </summary>
        public static Profile GetProfile()
        {
            if (_profile == null)
            {
                var name = GetSettings().CurrentProfileName;
                // A name with no stored row yields null and falls through to the new profile
                // below.
                _profile = GetDatabase().GetCurrentProfile(name);
                if (_profile == null)
                {
                    _profile = new Profile
                    {
                        Name = name,
                        FirstStartProfile = true,
                        HardwareId = Crypto.GenerateSecureHardwareId()
                    };
                    // Runs after the initializer and sets the type, sizes and switches, leaving
                    // Name, FirstStartProfile and HardwareId as given above. Nothing is stored
                    // here. Id stays 0, so Database.UpdateProfileAsync inserts the profile on its
                    // first save.
                    _profile.SetDefaults();
                }
            }
            return _profile;
        }

        public static void ClearProfile()
        {
            _profile = null;
        }

        public static MainPage GetMainPage()
        {
            return _mainPage ??= new MainPage();
        }

        public static MainPageViewModel GetMainPageViewModel()
        {
            return _mainPageViewModel ??= new MainPageViewModel();
        }

        public static ActionBarViewModel GetActionBarViewModel()
        {
            return _actionBarViewModel ??= new ActionBarViewModel();
        }

        public static PinGridViewModel GetPinGridViewModel()
        {
            return _pinGridViewModel ??= new PinGridViewModel();
        }

        /// <summary>
        /// Lets a caller check whether the view model exists without creating it as a side effect.
        /// </summary>
        public static bool HasPinGridViewModel()
        {
            return _pinGridViewModel != null;
        }

        public static PinPassViewModel GetPinPassViewModel()
        {
            return _pinPassViewModel ??= new PinPassViewModel();
        }

        public static bool HasPinPassViewModel()
        {
            return _pinPassViewModel != null;
        }
    }
}
