/*
 * Code-behind for the token carousel page, bound to a view model obtained from Factory. Each time
 * the page appears it reloads the carousel items and reapplies the action bar from stored
 * settings. Depending on view model flags, it may also start a biometric unlock loop or open the
 * add-profile flow. Carousel height is corrected in two places: on size allocation for iOS devices
 * with a bottom safe-area inset, and whenever the carousel's Height changes; both are skipped
 * while the keyboard flag is set. The height handler is attached in OnAppearing and detached in
 * OnDisappearing, so handlers do not pile up across appearances.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using Authenticator.Effects;
using Authenticator.Interfaces;
using Authenticator.Models;
using Authenticator.ViewModels;
using Microsoft.AppCenter.Analytics;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace Authenticator.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : ContentPage
    {
        public MainPage()
        {
            InitializeComponent();
            Title = "Tokens";
            BindingContext = Factory.GetMainPageViewModel();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            if (Device.RuntimePlatform == "iOS")
            {
                if (On<iOS>().SafeAreaInsets().Bottom > 0)
                {
                    // Add some padding to the bottom of the Action bar to account for devices with a home indicator
                    (ActionBar.FindByName<StackLayout>("ActionStack")).Padding = new Thickness(0, 0, 0, 14);

                    // Catch issue where iOS was not correctly accounting for the NavigationPage TitleView spacing
                    if (!Factory.GetMainPageViewModel().KeyboardActive)
                    {
                        // The carousel gets the allocated height minus the action bar and title
                        // view heights. For example, an 800-high page with a 60-high action bar
                        // and a 44-high title view gives a height of 696.
                        CarouselViewControl.HeightRequest = height - ActionBar.Height - TitleViewLayout.Height;
                    }
                }
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            MainPageViewModel viewModel = Factory.GetMainPageViewModel();
            // Items are reloaded on every appearance, so returning from a pushed page rebuilds the
            // carousel.
            viewModel.LoadCarouselItems();

            Settings settings = Factory.GetSettings();
            ActionBarViewModel actionViewModel = Factory.GetActionBarViewModel();
            actionViewModel.ConfigureFromSettings(settings);
            // Settings are applied to the action bar view model before its toggle values are set.
            actionViewModel.SetToggleValues();

            // This subscription is paired with the removal in OnDisappearing, so each visible
            // period has exactly one handler attached.
            CarouselViewControl.PropertyChanged += CarouselPropertyChanged;

            // The biometric check is started before any add-profile navigation is scheduled.
            if (viewModel.BiometricsActive)
            {
                BiometricsAuthenticate();
            }

            if (viewModel.AddProfileActive)
            {
                // ShowAddProfile clears the flag itself, so the reappearance after that page is
                // popped does not open it again.
                ShowAddProfile();
            }

            IndicatorViewControl.Position = viewModel.GetItemPosition();

            if (Device.RuntimePlatform == "Android")
            {
                // On Android the indicator is shown only when there are at least two items.
                IndicatorViewControl.IsVisible = viewModel.ItemCollection.Count > 1;
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            CarouselViewControl.PropertyChanged -= CarouselPropertyChanged;
        }

        protected async void OnImageButtonClicked(object sender, EventArgs e)
        {
            ActionBarViewModel viewModel = Factory.GetActionBarViewModel();
            // If a transaction is active, its entry command runs with a null parameter before the
            // page is left.
            if (viewModel.TransactionActive)
            {
                viewModel.EntryCommand.Execute(null);
            }

            Settings settings = Factory.GetSettings();

            // save the token position
            settings.TokenPosition = Factory.GetMainPageViewModel().GetItemPosition();

            // we have to push asynchronously to not crash the app on Android
            await Navigation.PushAsync(new SettingsPage());
            // The token position was stored on the settings object before the push, and it is
            // written to the database only after the push completes.
            await Factory.GetDatabase().UpdateSettingsAsync(settings);
        }

        public void ShowAddProfile()
        {
            // The flag is cleared before the delayed push, so an appearance during the wait does
            // not schedule a second push.
            Factory.GetMainPageViewModel().AddProfileActive = false;
            // A background task sleeps 500 ms. The continuation then runs on the synchronization
            // context captured here, so the unanimated push happens on the UI thread.
            Task.Factory.StartNew(() =>
            {
                Thread.Sleep(500);
            }).ContinueWith(async t =>
            {
                await Navigation.PushAsync(new ScanProfileStart(showManual: true), false);
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        public void BiometricsAuthenticate()
        {
            // The whole retry loop runs on the main thread, and each pass shows the platform
            // authentication prompt once.
            MainThread.InvokeOnMainThreadAsync(async () =>
            {
                var authenticated = false;
                var disabled = false;

                // Keep trying to authenticate until successful or we stop trying
                while (!authenticated)
                {
                    var request = new AuthenticationRequestConfiguration("Authentication", "Unlock your phone to continue.");
                    var result = await CrossFingerprint.Current.AuthenticateAsync(request);

                    // Check if user disabled biometric authentication within OS
                    disabled = result.Status == FingerprintAuthenticationResultStatus.Denied || result.Status == FingerprintAuthenticationResultStatus.NotAvailable;

                    // A Denied or NotAvailable status turns biometrics off in the profile and
                    // saves it. The loop also ends in that case, so the user gets in without
                    // biometrics.
                    if (disabled)
                    {
                        Profile profile = Factory.GetProfile();
                        Database database = Factory.GetDatabase();

                        await profile.SetUseBiometrics(false);
                        await database.UpdateProfileAsync(profile);
                    }

                    if (result.Authenticated)
                    {
                        Analytics.TrackEvent("Successfully authenticated with biometrics.");
                    }

                    await MainThread.InvokeOnMainThreadAsync(async () => // let's make sure the result does not attempt to overlap with the authenticate dialog
                    {
                        // Success or a disabled status ends the loop and unlocks the page: secure
                        // mode is turned off, the main-page flag is set, BiometricsActive is
                        // cleared and the tokens are drawn. Any other result, such as a cancelled
                        // prompt, logs the status, waits for the alert to be dismissed and then
                        // prompts again.
                        if (result.Authenticated || disabled)
                        {
                            authenticated = true;
                            App.SetSecureMode(false);
                            App.InMainPage = true;
                            MainPageViewModel model = Factory.GetMainPageViewModel();
                            model.BiometricsActive = false;
                            model.DrawTokens();
                        }
                        else
                        {
                            var properties = new Dictionary<string, string>
                            {
                               { "status", result.ToString() }
                            };
                            Analytics.TrackEvent("Authentication failure", properties);

                            await DisplayAlert("Authentication Failure", "Unable to authenticate. Press OK to try again.", "OK");
                        }
                    });
                }
            });
        }

        private void CarouselPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Height" && !Factory.GetMainPageViewModel().KeyboardActive)
            {
                // Whenever the carousel's Height changes, its requested height is set to match the
                // scroll control.
                CarouselViewControl.HeightRequest = ScrollControl.Height;
            }
        }

        private async Task<bool> RunCheckBiometrics(Database database)
        {
            var description = DependencyService.Get<IPlatformService>().GetBiometricsDescription();
            // A null or empty description from the platform service means no biometrics. In that
            // case false is returned without asking and without changing the profile.
            if (string.IsNullOrEmpty(description))
            {
                return false;
            }

            // The generic label is replaced with a longer phrase for the question shown to the
            // user.
            if (description == "Biometrics")
            {
                description = "Biometric authentication";
            }

            var result = false;
            await MainThread.InvokeOnMainThreadAsync(async () => // let's make sure the result does not attempt to overlap with the authenticate dialog
            {
                result = await DisplayAlert("Biometrics", $"Would you like to enable {description}?", "Yes", "No");
            });

            Profile profile = Factory.GetProfile();
            // Both a Yes and a No answer are stored on the profile and saved, and the same answer
            // is returned.
            await profile.SetUseBiometrics(result);
            await database.UpdateProfileAsync(profile);

            return result;
        }
    }
}
