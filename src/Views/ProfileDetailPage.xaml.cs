/*
 * Shows one profile's details through a ProfileDetailViewModel built from the profile and the
 * settings view model, and offers an Edit action that opens ProfileEditPage and focuses its name
 * entry. On Android the Edit action goes into a custom title view; on other platforms it is a
 * toolbar item. When the view model reports CanSwitchProfile, a table section is added with a
 * button that records an analytics event and runs the SwitchProfile command.
 */
using System;
using Authenticator.CustomControls;
using Authenticator.ViewModels;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Authenticator.Views {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfileDetailPage : ContentPage {
        private ProfileDetailViewModel _vm;

        /// <summary>
        /// Kept only so it can be passed on to ProfileEditPage when editing starts.
        /// </summary>
        private ProfilesPage _profilesPage;

        public ProfileDetailPage(SettingsPageViewModel settingsPageViewModel, ProfilesPage profilesPage, Models.Profile profile) {
            InitializeComponent();
            Title = "Profile";
            _profilesPage = profilesPage;
            _vm = new ProfileDetailViewModel(profile, settingsPageViewModel);
            BindingContext = _vm;
            if (Device.RuntimePlatform == Device.Android) {
                var model = new NavigationTitleViewModel(Title, "Edit", OnEditButtonClicked, 40);
                var view = new NavigationTitleView(model);
                NavigationPage.SetTitleView(this, view);
            } else {
                var editToolbarItem = new ToolbarItem
                {
                    Text = "Edit"
                };
                editToolbarItem.Clicked += OnEditButtonClicked;
                ToolbarItems.Add(editToolbarItem);
            }
            if (_vm.CanSwitchProfile) {
                AddTableSection();
            }
            Title = "Profile";
        }

        void AddTableSection() {
            // Add transition button to switch profiles
            var section = new TableSection();
            // The new section is attached to the table root first and filled afterwards.
            ProfileDetailTableRoot.Add(section);
            var cell = new CustomViewCell
            {
                StyleId = "none"
            };
            section.Add(cell);
            var stackLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            cell.View = stackLayout;
            var switchButton = new LinkButton
            {
                Text = "Switch to this profile"
            };
            switchButton.Clicked += (sender, e) => {
                Analytics.TrackEvent("Switch Profile");
                // The command is run with a null parameter.
                _vm.SwitchProfile.Execute(null);
            };
            stackLayout.Children.Add(switchButton);
        }

        async void OnEditButtonClicked(object sender, EventArgs e) {
            var page = new ProfileEditPage(_vm, _profilesPage);
            // The lookup below runs only after the push completes, so the edit page is already on
            // the navigation stack when its entry is focused.
            await Navigation.PushAsync(page);
            // Any exception from finding or focusing the entry is reported to AppCenter Crashes
            // and not rethrown, so the edit page stays open.
            try {
                var entry = page.FindByName<Entry>("ProfileNameEntry");
                entry.Focus();
                if (!string.IsNullOrEmpty(entry.Text)) {
                    // Setting the cursor to Text.Length places it after the last character, e.g. a
                    // 7-character name gives position 7.
                    entry.CursorPosition = entry.Text.Length;
                }
            } catch (Exception ex) {
                Crashes.TrackError(ex);
            }
        }
    }
}
