using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Authenticator.Interfaces;
using Authenticator.Models;
using Authenticator.Themes;
using Authenticator.Views;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Xamarin.Essentials;
using Xamarin.Forms;
using PoppedToRootEventArgs = Xamarin.Forms.PoppedToRootEventArgs;

namespace Authenticator
{
    public partial class App : Application
    {
        public static double DisplayScreenWidth = 0;
        public static double DisplayScreenHeight = 0;
        public static double DisplayScaleFactor = 0;
        /// <summary>
        /// After this long in the background, resume sends the user back to the main page and asks
        /// for biometrics again if the profile uses them.
        /// </summary>
        public static TimeSpan SleepTimeout = new TimeSpan(0, 2, 0);
        /// <summary>
        /// Null until the first sleep. A null value makes the timeout comparison false, so resume
        /// is treated as a short break.
        /// </summary>
        public static DateTime? LastSleepTime;
        public static bool InMainPage;

        public App()
        {
            InitializeComponent();
            if (!Debugger.IsAttached)
                AppCenter.Start(
                    "android=<android-app-secret>;" +
                    "ios=<ios-app-secret>;",
                    typeof(Analytics), typeof(Crashes));

            var db = Factory.GetDatabase();
            var settings = Factory.GetSettings();
            // Blocks on the database before any page exists. With zero profiles the app starts in
            // add-profile mode.
            var hasProfiles = db.GetProfilesAsync().GetAwaiter().GetResult().Count > 0;

            // The secure window flag is only applied on Android, and only when screenshots are
            // disabled in settings.
            if (Device.RuntimePlatform == "Android" && !settings.EnableScreenShots)
                DependencyService.Get<IPlatformService>().AddSecureWindowFlag();

            //Set a main page
            var nav = new NavigationPage(Factory.GetMainPage());
            nav.SetDynamicResource(VisualElement.BackgroundColorProperty, "SettingsBackgroundColor");
            nav.Popped += NavigationPage_Popped;
            nav.PoppedToRoot += NavigationPage_PoppedToRoot;
            // GetNavigation casts MainPage to NavigationPage, so MainPage must stay a
            // NavigationPage.
            Current.MainPage = nav;

            //Load and set the application theme
            SetCurrentTheme(settings);

            //Start main page. This one starts biometrics check if its enabled.
            StartMainPage(!hasProfiles);
        }

        protected override void OnSleep()
        {
            base.OnSleep();

            // Outside the main page (biometrics or add-profile) no position is saved and no tokens
            // are hidden.
            if (InMainPage)
            {
                // This work runs later on the main thread. LastSleepTime below is set without
                // waiting for it.
                MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    //Save the selected position of the listview
                    var settings = Factory.GetSettings();
                    settings.TokenPosition = Factory.GetMainPageViewModel().GetItemPosition();
                    await Factory.GetDatabase().UpdateSettingsAsync(settings);

                    //Set securemode in all pages to hide sensitive pages while running in the background.
                    SetSecureMode(true);

                    //Cleans the tokens to prevent reading tokens in the background and to clean al the timouts
                    Factory.GetMainPageViewModel().DrawTokens();

                    // On other platforms a modal SwitchPage covers the content. Resume pops it
                    // through the ModalStack checks.
                    if (Device.RuntimePlatform != "Android")
                        await GetNavigation().PushModalAsync(new SwitchPage(), false);
                });
            }

            //Init sleeptimer for locking on resume.
            LastSleepTime = DateTime.Now;
        }

        protected override void OnResume()
        {
            base.OnResume();

            //On Android onPostResume works when biometrics are OFF
            if (Device.RuntimePlatform != "Android")
                OnPostResume();
        }

        public static void OnPostResume()
        {
            //See if the user is in the main page of the app
            if (InMainPage)
                MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    try
                    {
                        //Settings could have been changed in the background, so make sure that the latest settings theme is set.
                        SetCurrentTheme();

                        var navStack = GetNavigation();
                        // For example, sleep at 10:00 with the 2 minute timeout and resume at
                        // 10:03: 10:02 < 10:03, so re-authentication runs. A resume at 10:01 is a
                        // short break.
                        if (LastSleepTime + SleepTimeout < DateTime.Now)
                        {
                            //If the user has been away for a while the app was sent to a background thread.
                            if (navStack.ModalStack.Count() > 0)
                                await navStack.PopModalAsync(false);

                            await PopToMainPage();

                            //Check of the auth check is using biometrics
                            if (Factory.GetProfile().UseBiometrics)
                            {
                                // Cleared so that sleep and resume during the biometric prompt
                                // skip the main-page handling above.
                                InMainPage = false;
                                Factory.GetMainPage().BiometricsAuthenticate();
                            }
                            else
                            {
                                //Set secure mode and turn popup window on.
                                SetSecureMode(false);
                                Factory.GetMainPageViewModel().DrawTokens();
                            }
                        }
                        else
                        {
                            //There was only a small break away from the app. Token codes might of changed
                            //while the app was running in the background...Set views to not secure.
                            SetSecureMode(false);
                            Factory.GetMainPageViewModel().DrawTokens();

                            //See if the user was in a pin or password popup view while the app was sent to a backgroundt thread.
                            if (navStack.ModalStack.Count() > 0)
                                await navStack.PopModalAsync(false);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors are reported and not rethrown, because nothing awaits this task.
                        Crashes.TrackError(ex);
                    }
                });

        }

        public static void ReloadProfile(bool addProfile)
        {
            if (InMainPage)
                MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    try
                    {
                        // Cached settings and profile are dropped so the next reads load the newly
                        // selected profile.
                        Factory.ClearSettings();
                        Factory.ClearProfile();
                        Factory.GetSettings(); //Force a new load of the profile in memory

                        SetSecureMode(true);
                        // PopToRootAsync raises PoppedToRoot once for the whole stack, not Popped
                        // for each page.
                        await PopToMainPage(true);
                        var profile = Factory.GetProfile();
                        var viewModel = Factory.GetMainPageViewModel();

                        if (addProfile)
                        {
                            // Add-profile mode keeps the main-page sleep and resume handling off
                            // until a profile is added.
                            InMainPage = false;
                            SetSecureMode(true);

                            viewModel.AddProfileActive = true;
                            Factory.GetMainPage().ShowAddProfile();
                        }
                        else
                        {
                            if (profile.UseBiometrics)
                            {
                                InMainPage = false;
                                Factory.GetMainPage().BiometricsAuthenticate();
                            }
                            else
                            {
                                SetSecureMode(false);
                                viewModel.DrawTokens();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Crashes.TrackError(ex);
                    }
                });
        }

        /// <summary>
        /// Only sets view model flags and InMainPage. InMainPage becomes true only when a profile
        /// exists and biometrics are off.
        /// </summary>
        public static void StartMainPage(bool addProfile)
        {
            var profile = Factory.GetProfile();
            var viewModel = Factory.GetMainPageViewModel();
            if (addProfile)
            {
                InMainPage = false;
                SetSecureMode(true);

                //No profiles, so need to add profile first
                viewModel.AddProfileActive = true;
            }
            else
            {
                if (profile.UseBiometrics)
                {
                    InMainPage = false;
                    SetSecureMode(true);

                    viewModel.BiometricsActive = true;
                }
                else
                {
                    InMainPage = true;
                    SetSecureMode(false);
                }
            }
        }

        /// <summary>
        /// Both PIN view models are switched together so neither shows codes while the other is
        /// hidden.
        /// </summary>
        public static void SetSecureMode(bool value)
        {
            Factory.GetPinGridViewModel().SetSecure(value);
            Factory.GetPinPassViewModel().SetSecure(value);
        }

        #region xamarin navigation and pop page events

        // Note!!! When popping multiple pages as in root only this navstack will have the poppedtoroot event.
        // When a new page is pushed the childpages events are set in that page using <ai:PageEvents.PushedCommand="{Binding PushedCommand}"

        //Trigger the popped event in the custom page. This is only called when popping back to the previuos page with the back button.
        private void NavigationPage_Popped(object sender, NavigationEventArgs e)
        {
            if (e.Page is ICustomPageEvents)
                ((ICustomPageEvents)e.Page).OnPagePopped(sender, e);
        }

        //If we pop to root from a stack this method is triggered for every popped page on the stack.
        private void NavigationPage_PoppedToRoot(object sender, NavigationEventArgs e)
        {
            // PoppedToRoot delivers PoppedToRootEventArgs, which lists every page removed by the
            // pop.
            var arg = (PoppedToRootEventArgs)e;
            foreach (var page in arg.PoppedPages)
            {
                if (page is ICustomPageEvents)
                    ((ICustomPageEvents)page).OnPagePoppedToRoot(sender, arg);
            }
        }

        /// <summary>
        /// By default pages are popped one at a time, so Popped fires for each page instead of
        /// PoppedToRoot.
        /// </summary>
        public static async Task PopToMainPage(bool usePopToRoot = false)
        {
            var nav = GetNavigation();
            if (usePopToRoot)
                await nav.PopToRootAsync(false);
            else
                while (nav.NavigationStack.Count > 1)
                    await nav.PopAsync(false);
        }

        public static INavigation GetNavigation()
        {
            return ((NavigationPage)Current.MainPage).Navigation;
        }

        #endregion

        public static void SetCurrentTheme(Settings settings = null)
        {
            try
            {
                //set theme at startup
                if (settings == null)
                    settings = Factory.GetSettings();

                var isDark = false;
                var theme = settings.GetPreferredTheme();
                // System follows the OS theme. Otherwise the stored choice decides.
                if (theme == PreferredThemes.System)
                {
                    if (Current.RequestedTheme == OSAppTheme.Dark)
                        isDark = true;
                }
                else if (theme == PreferredThemes.Dark)
                {
                    isDark = true;
                }

                if (isDark)
                    Current.Resources = new Dark();
                else
                    Current.Resources = new Light();


                //Xamarin does not support user defined theme selection in android. Set it locally
                if (theme != PreferredThemes.System)
                    DependencyService.Get<IPlatformService>().SetLocalDarkMode(isDark);
            }
            catch (Exception ex)
            {
                // On failure the error is reported and the current resources stay as they were.
                Crashes.TrackError(ex);
            }
        }
    }
}
