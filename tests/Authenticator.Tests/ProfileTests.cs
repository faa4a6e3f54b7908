/*
 * Drives the profile screens on a simulated phone and checks both what the pages show and what the
 * database and settings hold afterwards. Each test builds its own Phone in a using block and sets
 * up a first profile by hand. OpenProfiles and Edit wait for each page before the next tap or
 * click. ExpectedCode recomputes the PINpass code from the current profile, and every comparison
 * with the shown code follows Tokens.WaitForFreshPeriod. A rename is applied by calling the
 * entry's unfocus handler through Phone.Invoke, not by setting Text alone.
 */
using System.Linq;
using Authenticator.Models;
using Authenticator.ViewModels;
using Authenticator.Views;
using Xamarin.Forms;
using Xunit;

namespace Authenticator.Tests
{
    public class ProfileTests
    {
        [Fact]
        public void Profiles_AddSwitchRenameAndDelete()
        {
            using var phone = new Phone();
            // The profile set up here with this seed is the one listed as Default below.
            phone.SetUpByHand("FIRSTSEED1");

            var profiles = OpenProfiles(phone);
            Assert.Equal(new[] { "Default" }, ProfileRows(profiles));
            // Add in the Profiles title bar leads into manual setup again, and the second seed
            // belongs to the new profile, which is expected to be named Profile 2 and become
            // current.
            phone.Click(NavigationPage.GetTitleView(profiles), "Add");
            phone.SetUpByHand("SECONDSEED");

            Assert.Equal("Profile 2", Factory.GetSettings().CurrentProfileName);
            Tokens.WaitForFreshPeriod(phone);
            Assert.Equal(ExpectedCode(), Tokens.PinPassText());
            // Tapping a row opens that profile's detail page and does not switch to it; switching
            // needs the explicit button.
            phone.Tap(OpenProfiles(phone), "Default");
            var detail = phone.WaitFor<ProfileDetailPage>();
            // Default, Google and No must each appear somewhere in the detail page's element tree;
            // their order is not checked.
            Assert.True(new[] { "Default", "Google", "No" }.All(text => Phone.Tree(detail).Any(e => Phone.HasText(e, text))));
            phone.Click(detail, "Switch to this profile");
            phone.WaitFor<MainPage>();

            // After the switch, the current seed must be the first one, so ExpectedCode now works
            // from FIRSTSEED1.
            Assert.Equal("FIRSTSEED1", Factory.GetProfile().RemoteSeed);
            Tokens.WaitForFreshPeriod(phone);
            Assert.Equal(ExpectedCode(), Tokens.PinPassText());

            // The variable is reassigned so that the later row checks read the page that is now
            // open.
            profiles = OpenProfiles(phone);
            phone.Tap(profiles, "Profile 2");
            var edit = Edit(phone);
            edit.FindByName<Entry>("ProfileNameEntry").Text = "Work";
            // The handler is called with a lost-focus event; this is what stores the new name.
            Phone.Invoke(edit, "ProfileNameEntry_Unfocused", edit, new FocusEventArgs(edit, false));
            // The ProfilesPage that is already open must show the new name without being reopened.
            Assert.Equal(new[] { "Default", "Work" }, ProfileRows(profiles));
            phone.Click(edit, "Delete profile");
            phone.WaitFor<ProfilesPage>();

            Assert.Equal(new[] { "Default" }, ProfileRows(profiles));
            Assert.Equal(new[] { "Default" }, Factory.GetDatabase().GetProfilesAsync().Result.Select(p => p.Name));
        }

        [Fact]
        public void Rename_RefusesAnEmptyOrTakenNameAndKeepsTheCurrentProfileInStep()
        {
            using var phone = new Phone();
            phone.SetUpByHand();
            // Storing Other straight into the database makes it a taken name for the checks below.
            Factory.GetDatabase().InsertProfileAsync(new Profile { Name = "Other" }).Wait();
            phone.Tap(OpenProfiles(phone), "Default");
            var edit = Edit(phone);
            var entry = edit.FindByName<Entry>("ProfileNameEntry");

            // Both bad names go through the same unfocus path, and each must raise its own alert,
            // empty name first, then duplicate.
            foreach (var name in new[] { "", "Other" })
            {
                entry.Text = name;
                Phone.Invoke(edit, "ProfileNameEntry_Unfocused", edit, new FocusEventArgs(edit, false));
            }
            Assert.Equal(new[] { "Please enter a profile name.", "A profile with this name already exists." }, phone.Alerts);
            Assert.Equal(new[] { "Default", "Other" }, Factory.GetDatabase().GetProfilesAsync().Result.Select(p => p.Name));
            // While Default, the current profile here, is being edited, no Delete profile button
            // may appear.
            Assert.DoesNotContain(Phone.Tree(edit), e => Phone.HasText(e, "Delete profile"));

            entry.Text = "Home";
            // A null result means Home passes validation, since it is neither empty nor taken.
            Assert.Null(((ProfileDetailViewModel)edit.BindingContext).ValidateProfileName());
            Phone.Invoke(edit, "ProfileNameEntry_Unfocused", edit, new FocusEventArgs(edit, false));
            // Four Backs leave the edit, detail, profiles and settings pages in turn, which should
            // end on MainPage.
            phone.Back();
            phone.Back();
            phone.Back();
            phone.Back();

            Assert.IsType<MainPage>(phone.Shown);
            // The rename of the current profile must also reach CurrentProfileName in the stored
            // settings and the profile that Factory returns.
            Assert.Equal("Home", Factory.GetDatabase().GetSettings().CurrentProfileName);
            Assert.Equal(new[] { "Home", "Other" }, Factory.GetDatabase().GetProfilesAsync().Result.Select(p => p.Name));
            Assert.Equal("Home", Factory.GetProfile().Name);
        }

        [Fact]
        public void SavedProfileAndSettings_SurviveARestart()
        {
            using var phone = new Phone();
            phone.SetUpByHand("KEEPSEED12");
            // The hardware id is kept so the restart check can show that the same id is loaded
            // again.
            var deviceId = Factory.GetProfile().HardwareId;

            // The app is started again on the same Phone instance, and the checks below read the
            // profile as it stands after that start.
            phone.Start();

            phone.RunUntil(() => App.InMainPage);
            Assert.IsType<MainPage>(phone.Shown);
            Assert.Equal(("KEEPSEED12", deviceId), (Factory.GetProfile().RemoteSeed, Factory.GetProfile().HardwareId));
            Tokens.WaitForFreshPeriod(phone);
            Assert.Equal(ExpectedCode(), Tokens.PinPassText());
        }

        /// <summary>
        /// Opens Settings, taps Profiles and returns the ProfilesPage once it is shown.
        /// </summary>
        static ProfilesPage OpenProfiles(Phone phone)
        {
            phone.Tap(phone.OpenSettings(), "Profiles");
            return phone.WaitFor<ProfilesPage>();
        }

        /// <summary>
        /// A detail page must already be opening; its Edit button in the title view leads to the
        /// edit page, which is returned.
        /// </summary>
        static ProfileEditPage Edit(Phone phone)
        {
            var detail = phone.WaitFor<ProfileDetailPage>();
            phone.Click(NavigationPage.GetTitleView(detail), "Edit");
            return phone.WaitFor<ProfileEditPage>();
        }

        /// <summary>
        /// Every Label text under the page is taken in tree order, so any other label on the page
        /// would also show up in the comparison.
        /// </summary>
        static string[] ProfileRows(ProfilesPage page)
        {
            return Phone.Tree(page).OfType<Label>().Select(label => label.Text).ToArray();
        }

        /// <summary>
        /// The current profile's PINpass code, worked out from its seed and device id.
        /// </summary>
        static string ExpectedCode()
        {
            var profile = Factory.GetProfile();
            // The seed is the SHA-256 of the UTF-8 bytes of RemoteSeed followed straight by
            // HardwareId, with no separator between them.
            var seed = System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(profile.RemoteSeed + profile.HardwareId));
            var pinPass = new PinPass();
            // The message is built from the current time step, and the code length comes from the
            // profile's PinPassRowSize.
            return pinPass.GetTOTPToken(seed, pinPass.GetMessage(Crypto.TimeStep), profile.PinPassRowSize);
        }
    }
}
