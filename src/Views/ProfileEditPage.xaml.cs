/*
 * Edits a profile's name and, when the view model allows switching profiles, offers deletion. The
 * page shares the view model with the profiles list page and keeps a reference to that page.
 * Leaving the name entry validates the name, saves it through the view model's command and reloads
 * the list. The delete row is built in code and asks for confirmation before running the delete
 * command.
 */
using Authenticator.CustomControls;
using Authenticator.ViewModels;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Authenticator.Views
{
    public partial class ProfileEditPage : ContentPage
    {
        private ProfileDetailViewModel _vm;
        private ProfilesPage _profilesPage;

        public ProfileEditPage(ProfileDetailViewModel profileDetailViewModel, ProfilesPage profilesPage)
        {
            InitializeComponent();
            BindingContext = _vm = profileDetailViewModel;
            _profilesPage = profilesPage;
            // The delete row is added only when CanSwitchProfile is true.
            if (_vm.CanSwitchProfile)
                AddDeleteTableSection();
            Title = "Edit Profile";
        }

        async void ProfileNameEntry_Unfocused(object sender, FocusEventArgs e)
        {
            try
            {
                // A null message means the name is valid.
                var msg = _vm.ValidateProfileName();
                if (msg != null)
                {
                    await DisplayAlert("Invalid Value", msg, "Ok");
                    // Refocusing keeps the user on the entry, so an invalid name is not saved.
                    ProfileNameEntry.Focus();
                    if (!string.IsNullOrEmpty(ProfileNameEntry.Text))
                    {
                        // Position the cursor at the end.
                        ProfileNameEntry.CursorPosition = ProfileNameEntry.Text.Length;
                    }
                    return;
                }

                // The save runs before the reload so that the list shows the new name.
                _vm.SaveProfile.Execute(null);
                // Refresh the profile page list.
                _profilesPage.LoadProfiles();
            }
            catch (Exception ex)
            {
                // Exceptions are reported to App Center instead of escaping this async void
                // handler.
                Crashes.TrackError(ex);
            }
        }

        private void AddDeleteTableSection()
        {
            var tableSection = new TableSection();
            // The section is added after the sections from XAML, so it appears last in the table.
            ProfileEditTableRoot.Add(tableSection);

            var customCell = new CustomViewCell { StyleId = "none" };
            tableSection.Add(customCell);

            var stacklayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            customCell.View = stacklayout;
            var button = new LinkButton
            {
                Text = "Delete profile"
            };
            // A dynamic resource lets the color follow changes to the resource dictionary.
            button.SetDynamicResource(Button.TextColorProperty, "LinkButtonTextRed");
            button.Clicked += async (sender, e) =>
            {
                // Analytics and deletion run only when the user answers "Yes".
                if (await DisplayAlert("Confirm Delete", "Are you sure you want to remove this profile?", "Yes", "No"))
                {
                    Analytics.TrackEvent("Delete Profile");
                    _vm.DeleteProfile.Execute(null);
                }
            };
            stacklayout.Children.Add(button);
        }
    }
}
