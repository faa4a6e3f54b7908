/*
 * Checks that each settings screen saves its choice on the current profile or in the settings, and
 * that the app follows it. The grid size and the switches change the main page. The device id is
 * shown and copied, the theme replaces the application resources, the support switch changes
 * screenshot protection, and the fingerprint switch controls the biometric lock. Each test opens
 * Settings through the Phone helper and reads the results back from Factory, from phone.Platform
 * and from phone.Output. The biometric tests set the process-wide AUTHENTICATOR_FINGERPRINT
 * environment variable to choose how the fingerprint prompt turns out.
 */
using System;
using System.Linq;
using Authenticator.Themes;
using Authenticator.Views;
using Xamarin.Forms;
using Xunit;

namespace Authenticator.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void Settings_SwitchesAndGridSizeAreSavedAndTheMainPageFollowsThem()
        {
            using var phone = new Phone();
            phone.SetUpByHand();
            var settings = phone.OpenSettings();

            phone.Tap(settings, "Grid Size");
            var gridSize = phone.WaitFor<ProfileGridSizePage>();
            // The current grid size row carries a StyleId of checkmark, and on a fresh profile
            // that row must be 6 x 6.
            Assert.Equal("checkmark", Phone.Tree(gridSize).OfType<Cell>().Single(c => Phone.Tree(c).Any(e => Phone.HasText(e, "6 x 6"))).StyleId);
            // Picking a size goes back to Settings by itself, so the test waits for SettingsPage
            // instead of pressing Back.
            phone.Tap(gridSize, "8 x 8");
            phone.WaitFor<SettingsPage>();
            // The switches are flipped by setting IsToggled directly, with no tap, and the page
            // must still save the change.
            phone.SwitchOf(settings, "One Time Code Copy").IsToggled = false;
            phone.SwitchOf(settings, "Show PINpass").IsToggled = false;
            phone.Back();

            var profile = Factory.GetDatabase().GetCurrentProfile("Default");
            // Only the PINpass is turned off, so ShowPinGrid stays true. One Time Code Copy is
            // checked below as ShowKeyboard in the settings, not on the profile.
            Assert.Equal((8, true, false), (profile.PinGridMatrixSize, profile.ShowPinGrid, profile.ShowPinPass));
            Assert.False(Factory.GetDatabase().GetSettings().ShowKeyboard);
            Assert.IsType<PinGridView>(Factory.GetMainPageViewModel().ItemCollection.Single());
            // An 8 x 8 grid gives 8 * 8 = 64 one-character values.
            Assert.Equal(64, Tokens.GridValues().Count(value => value.Length == 1));
            var actionBar = Factory.GetActionBarViewModel();
            // With copying off, the action bar is expected to start in transaction mode, with
            // Verify as its button and no toggle.
            Assert.Equal((true, false, "Verify"), (actionBar.TransactionActive, actionBar.CanToggleFunctions, actionBar.ButtonText));
        }

        [Fact]
        public void DeviceId_IsShownAndCopied()
        {
            using var phone = new Phone();
            phone.SetUpByHand();
            var deviceId = Factory.GetProfile().HardwareId;

            phone.Tap(phone.OpenSettings(), "Device ID");
            var page = phone.WaitFor<SettingsDeviceIdPage>();
            Assert.Contains(Phone.Tree(page).OfType<Label>(), label => label.Text == deviceId);
            phone.Click(page, "Copy Device Id");

            // The device id must be exactly ten digits or capital letters.
            Assert.Matches("^[0-9A-Z]{10}$", deviceId);
            // Copy Device Id must place that same id on phone.Platform's clipboard.
            Assert.Equal(deviceId, phone.Platform.ClipboardText);
        }

        [Fact]
        public void Theme_IsStoredAndItsResourcesApplied()
        {
            using var phone = new Phone();
            phone.SetUpByHand();
            // Light is the resource set before any theme is chosen.
            Assert.IsType<Light>(Application.Current.Resources);
            var settings = phone.OpenSettings();

            phone.Tap(settings, "Theme");
            phone.Tap(phone.WaitFor<ThemesPage>(), "Dark");
            phone.WaitFor<SettingsPage>();

            Assert.IsType<Dark>(Application.Current.Resources);
            // Choosing Dark must also set the platform's dark mode flag.
            Assert.True(phone.Platform.DarkMode);
            phone.Back();
            // After the restart, Dark must be applied again from the stored PreferredTheme.
            phone.Start();
            Assert.IsType<Dark>(Application.Current.Resources);
            Assert.Equal("Dark", Factory.GetSettings().PreferredTheme);
        }

        [Fact]
        public void Support_ShowsVersionSwitchesScreenshotsAndOpensPermissions()
        {
            using var phone = new Phone();
            phone.SetUpByHand();
            // The window starts secure, so screenshots stay blocked until the support switch
            // allows them.
            Assert.True(phone.Platform.SecureWindow);

            phone.Tap(phone.OpenSettings(), "Support");
            var support = phone.WaitFor<SettingsSupport>();
            // The version is shown in two labels, Major.Minor.Build from ToString(3) and the
            // revision on its own, and both are looked for.
            var version = typeof(App).Assembly.GetName().Version;
            Assert.Contains(Phone.Tree(support).OfType<Label>(), label => label.Text == version.ToString(3));
            Assert.Contains(Phone.Tree(support).OfType<Label>(), label => label.Text == version.Revision.ToString());
            // The page must hold exactly one Switch, the screenshot switch; Single throws
            // otherwise.
            var screenshots = Phone.Tree(support).OfType<Switch>().Single();
            // Each flip must change SecureWindow at once, and the two assignments test both
            // directions.
            screenshots.IsToggled = true;
            Assert.False(phone.Platform.SecureWindow);
            screenshots.IsToggled = false;
            Assert.True(phone.Platform.SecureWindow);
            phone.Click(support, "Show Permissions");

            // Show Permissions is checked only through the line it writes to phone.Output.
            Assert.Contains("[AppInfo] app settings shown", phone.Output);
        }

        [Fact]
        public void Biometrics_LockTurnsOnAfterAFingerprintAndIsAskedAtTheStart()
        {
            using var phone = new Phone();
            phone.SetUpByHand();
            var settings = phone.OpenSettings();

            phone.SwitchOf(settings, "Fingerprint").IsToggled = true;
            // Run lets the fingerprint prompt finish before its output is checked.
            phone.Run();
            Assert.Contains("Confirm change to settings.", phone.Output);
            phone.Back();
            // After a successful prompt, UseBiometrics is stored on the Default profile.
            Assert.True(Factory.GetDatabase().GetCurrentProfile("Default").UseBiometrics);

            phone.Start();
            phone.RunUntil(() => App.InMainPage);

            // At start the unlock prompt must show, and the main page must still be reached with a
            // live code.
            Assert.Contains("Unlock your phone to continue.", phone.Output);
            Assert.Equal(Factory.GetPinPassViewModel().OneTimeCode, Tokens.PinPassText());
        }

        [Fact]
        public void Biometrics_RefusedSensorLeavesTheSwitchOffAndAnUnavailableOneTurnsTheLockOff()
        {
            using var phone = new Phone();
            phone.SetUpByHand();
            var settings = phone.OpenSettings();
            // With Denied set, the switch is expected to turn back off after the prompt.
            Environment.SetEnvironmentVariable("AUTHENTICATOR_FINGERPRINT", "Denied");

            phone.SwitchOf(settings, "Fingerprint").IsToggled = true;
            phone.Run();

            Assert.False(phone.SwitchOf(settings, "Fingerprint").IsToggled);
            // Clearing the variable lets the next attempt succeed and store the lock.
            Environment.SetEnvironmentVariable("AUTHENTICATOR_FINGERPRINT", null);
            phone.SwitchOf(settings, "Fingerprint").IsToggled = true;
            phone.Run();
            phone.Back();
            Assert.True(Factory.GetDatabase().GetCurrentProfile("Default").UseBiometrics);

            // With NotAvailable at start, the stored lock must be turned off, and the main page
            // must still show a valid code.
            Environment.SetEnvironmentVariable("AUTHENTICATOR_FINGERPRINT", "NotAvailable");
            phone.Start();
            phone.RunUntil(() => App.InMainPage);

            Assert.False(Factory.GetDatabase().GetCurrentProfile("Default").UseBiometrics);
            Assert.Equal(Factory.GetPinPassViewModel().OneTimeCode, Tokens.PinPassText());
        }
    }
}
