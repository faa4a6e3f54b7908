using System.Linq;
using System.Windows.Input;
using Authenticator.Models;
using Authenticator.Views;
using Xamarin.Forms;

namespace Authenticator.ViewModels
{
    /// <summary>
    /// One profile on the profile and edit pages. The current profile is edited through the app's
    /// own instance, so that a later save of the settings keeps its new name.
    /// </summary>
    public class ProfileDetailViewModel : BaseViewModel
    {
        Profile _profile;
        SettingsPageViewModel _settingsPageViewModel;
        string _name;

        public ICommand SwitchProfile { get; private set; }
        public ICommand SaveProfile { get; private set; }
        public ICommand DeleteProfile { get; private set; }

        public ProfileDetailViewModel(Profile profile, SettingsPageViewModel settingsPageViewModel)
        {
            _settingsPageViewModel = settingsPageViewModel;
            CanSwitchProfile = profile.Name != Factory.GetSettings().CurrentProfileName;
            _profile = CanSwitchProfile ? profile : Factory.GetProfile();
            _name = _profile.Name;

            SwitchProfile = new Command(OnSwitchProfile);
            SaveProfile = new Command(OnSaveProfile);
            DeleteProfile = new Command(OnDeleteProfile);
        }

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                SetProperty(ref _name, value);
            }
        }

        public ProfileType ProfileType => _profile.ProfileType;

        public string HasCustomLogoValue => _profile.CustomLogoImage == null ? "No" : "Yes";

        /// <summary>
        /// Every profile but the current one can be switched to and deleted.
        /// </summary>
        public bool CanSwitchProfile { get; }

        /// <summary>
        /// Null when Name can be saved, else the message that tells why not.
        /// </summary>
        public string ValidateProfileName()
        {
            if (string.IsNullOrWhiteSpace(Name))
                return "Please enter a profile name.";

            var profiles = Factory.GetDatabase().GetProfilesAsync().GetAwaiter().GetResult();
            if (profiles.Any(p => p.Name == Name && p.Id != _profile.Id))
                return "A profile with this name already exists.";

            return null;
        }

        async void OnSwitchProfile()
        {
            var settings = Factory.GetSettings();
            settings.TokenPosition = 0;
            settings.CurrentProfileName = _profile.Name;
            await Factory.GetDatabase().UpdateSettingsAsync(settings);

            App.ReloadProfile(addProfile: false);
        }

        void OnSaveProfile()
        {
            var database = Factory.GetDatabase();
            if (!CanSwitchProfile)
            {
                var settings = Factory.GetSettings();
                settings.CurrentProfileName = Name;
                database.UpdateSettingsAsync(settings).GetAwaiter().GetResult();
                _settingsPageViewModel.CurrentProfileName = Name;
            }

            _profile.Name = Name;
            database.UpdateProfileAsync(_profile).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Removes the profile and goes back to the refreshed profiles list.
        /// </summary>
        async void OnDeleteProfile()
        {
            await Factory.GetDatabase().DeleteProfileAsync(_profile);

            var navigation = App.GetNavigation();
            var profilesPage = navigation.NavigationStack.OfType<ProfilesPage>().First();
            profilesPage.LoadProfiles();
            while (navigation.NavigationStack.Last() != profilesPage)
                await navigation.PopAsync();
        }
    }
}
