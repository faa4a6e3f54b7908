/*
 * Lists the profile names held by the settings view model as tappable table cells, and creates new
 * profiles. Tapping a cell reads that profile from the database and opens a detail page that is
 * given this page, so it can call LoadProfiles again. The Add action creates a profile with a free
 * default name, saves it, makes it the current profile at token position 0, and reloads the app
 * profile.
 */
using System;
using System.Collections.Generic;
using Authenticator.CustomControls;
using Authenticator.ViewModels;
using Xamarin.Forms;

namespace Authenticator.Views
{
    public partial class ProfilesPage : ContentPage
    {

        SettingsPageViewModel _vm;

        public ProfilesPage(SettingsPageViewModel viewModel)
        {
            InitializeComponent();

            Title = "Profiles";
            _vm = viewModel;
            // On Android, Add sits in a custom title view. Other platforms use a standard toolbar
            // item wired to the same handler.
            if (Device.RuntimePlatform == Device.Android)
            {
                var titleView = new NavigationTitleView(new NavigationTitleViewModel(Title, "Add", OnAddButtonClicked, 34));
                NavigationPage.SetTitleView(this, titleView);

            }
            else
            {
                var addItem = new ToolbarItem();
                addItem.Text = "Add";
                addItem.Clicked += OnAddButtonClicked;
                ToolbarItems.Add(addItem);
            }

            LoadProfiles();
        }

        public void LoadProfiles()
        {
            // Clearing first lets LoadProfiles be called again without duplicating rows.
            ProfilesTableSection.Clear();

            foreach (var profileName in _vm.ProfileNames)
            {
                var view = new StackLayout { Orientation = StackOrientation.Horizontal };
                view.HorizontalOptions = LayoutOptions.FillAndExpand;
                view.VerticalOptions = LayoutOptions.FillAndExpand;

                var cell = new CustomViewCell { StyleId = "disclosure", View = view };
                // Each cell captures its own profileName. The profile is read from the database
                // when the cell is tapped, not when the list is built.
                cell.Tapped += async delegate
                {
                    Models.Profile profile = Factory.GetDatabase().GetCurrentProfile(profileName);
                    await Navigation.PushAsync(new ProfileDetailPage(_vm, this, profile));
                };
                var label = new Label { Text = profileName, VerticalOptions = LayoutOptions.Center };

                label.SetDynamicResource(VisualElement.StyleProperty, "SettingsViewCellStyle");
                view.Children.Add(label);

                ProfilesTableSection.Add(cell);
            }
        }

        private async void OnAddButtonClicked(object sender, EventArgs e)
        {
            Database db = Factory.GetDatabase();
            List<Models.Profile> profiles = await db.GetProfilesAsync();

            Models.Profile newProfile = new Models.Profile();
            newProfile.SetDefaults();

            // check for defeault name conflict
            bool checkForConflict = true;
            // Starts at count + 1 and steps up on each clash, rescanning the list each time. With
            // "Profile 1" and "Profile 3" present, it tries 3, clashes, then settles on "Profile
            // 4".
            var newNameNumber = profiles.Count + 1;
            while (checkForConflict)
            {
                checkForConflict = false;
                newProfile.Name = $"Profile {newNameNumber}";

                foreach (var p in profiles)
                {
                    if (p.Name == newProfile.Name)
                    {
                        newNameNumber++;
                        checkForConflict = true;
                        break;
                    }
                }
            }
            await db.InsertProfileAsync(newProfile);
            await newProfile.SetHardwareId(Crypto.GenerateSecureHardwareId());

            // set current profile and token position 0
            Models.Settings settings = Factory.GetSettings();
            settings.TokenPosition = 0;
            settings.CurrentProfileName = newProfile.Name;
            // Settings are saved before App.ReloadProfile runs, so the reload sees the new current
            // profile name.
            await Factory.GetDatabase().UpdateSettingsAsync(settings);

            App.ReloadProfile(addProfile: true);
        }
    }
}
