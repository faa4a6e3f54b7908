/*
 * Drives the first step of adding a profile from a QR code. On first appearance the page asks for
 * camera permission and enables or disables the scan button. A scan click pushes a scanner page
 * and handles each distinct scanned text once. Each text is read as a URL query and validated as a
 * version-1 profile, which may include downloading a custom logo into the values as base64. Valid
 * values go to a ScanProfileComplete page. Popping this page restores main-page state, and the
 * manual button opens settings from the main page.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Authenticator.Interfaces;
using Authenticator.Scanner;
using Authenticator.ViewModels;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing;

namespace Authenticator.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScanProfileStart : ContentPage, ICustomPageEvents
    {
        /// <summary>
        /// The view model is shared with bindings through BindingContext, and its
        /// HasCheckedCameraPermissions flag keeps OnAppearing from prompting again each time the
        /// page reappears.
        /// </summary>
        ScanProfileViewModel _vm;

        public ScanProfileStart(bool showManual)
        {
            InitializeComponent();

            // The one instance is stored both in the field and as BindingContext, so code-behind
            // and bindings read the same state.
            BindingContext = _vm = new ScanProfileViewModel(showManual);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Once a permission request has completed, later appearances, such as returning from
            // the scanner page, skip the check entirely.
            if (_vm.HasCheckedCameraPermissions)
                return;

            // The call is not awaited, so OnAppearing returns before the permission prompt
            // resolves; the work runs on the main thread because it changes button state and shows
            // alerts.
            Device.InvokeOnMainThreadAsync(async () =>
            {
                var status = await Xamarin.Essentials.Permissions.CheckStatusAsync<Xamarin.Essentials.Permissions.Camera>();
                // Only Unknown or Denied triggers a request; a status that is already Granted
                // leaves both the button and the flag untouched.
                if (status == PermissionStatus.Unknown || status == PermissionStatus.Denied)
                {
                    try
                    {
                        var result = await Xamarin.Essentials.Permissions.RequestAsync<Xamarin.Essentials.Permissions.Camera>();
                        SolidButtonControl.IsEnabled = result.HasFlag(PermissionStatus.Granted);

                        // The flag is set only when the request completes, so if RequestAsync
                        // throws it stays false and the next appearance asks again.
                        _vm.HasCheckedCameraPermissions = true;
                    }
                    catch (Exception ex)
                    {
                        SolidButtonControl.IsEnabled = false;
                        DisplayAlert("Camera Permission", "Error accessing camera. " + ex.Message, "OK");
                    }
                }
            });
        }

        /// <summary>
        /// When this page leaves the stack, the app is marked as back on the main page, secure mode
        /// is turned off and the carousel is reloaded so a newly added profile can appear.
        /// </summary>
        public void OnPagePopped(object sender, NavigationEventArgs e)
        {
            App.InMainPage = true;
            App.SetSecureMode(false);
            Factory.GetMainPageViewModel().LoadCarouselItems();
        }

        public void OnPagePoppedToRoot(object sender, PoppedToRootEventArgs e)
        {

        }

        private async void OnManualClicked(object sender, EventArgs args)
        {
            try
            {
                Analytics.TrackEvent("Manual Setup Clicked");
                // Returning to the main page first means the settings page is pushed onto the main
                // page rather than on top of this one.
                await App.PopToMainPage(false);
                await App.GetNavigation().PushAsync(new SettingsPage());
            }
            catch (Exception ex)
            {
                // Failures here are only reported to AppCenter, with no alert to the user.
                Crashes.TrackError(ex);
            }

        }

        private async void OnScanButtonClicked(object sender, EventArgs args)
        {
            // Permission is checked again at click time because it may have changed since
            // OnAppearing; if it is not granted, the button that raised the event is disabled and
            // no scanner is pushed.
            var permissionStatus = await Xamarin.Essentials.Permissions.CheckStatusAsync<Xamarin.Essentials.Permissions.Camera>();
            if (permissionStatus != PermissionStatus.Granted)
            {
                ((Button)sender).IsEnabled = false;
                return;
            }

            try
            {
                Analytics.TrackEvent("Scan Button Clicked");

                // The platform's scanning options, with no custom overlay
                var scanningOptions = DependencyService.Get<IPlatformService>().GetScanningOptions();
                // The set lives only as long as this scanner page, so a text seen again is
                // ignored; a code that failed validation is not parsed again until the scanner is
                // reopened.
                var scans = new HashSet<string>();
                var qrScanningPage = new QrScannerPage(scanningOptions, null)
                {
                    Title = "Scan QR Code"
                };
                qrScanningPage.OnScanResult += (result) =>
                {
                    if (!scans.Contains(result.Text))
                    {
                        scans.Add(result.Text);

                        // Parsing shows alerts and the success path pushes pages, so the handler's
                        // work is moved onto the main thread.
                        Device.InvokeOnMainThreadAsync(async () =>
                        {
                            var nameValues = await ParseQrResult(result.Text);
                            if (nameValues != null)
                            {
                                // Push the add profile page on
                                ScanProfileComplete addProfileCompletePage = new ScanProfileComplete(nameValues);
                                // The completion page is pushed over the scanner page, and only
                                // after the push is its view model told to load its profile from
                                // the values.
                                await Navigation.PushAsync(addProfileCompletePage);
                                await ((ScanProfileViewModel)addProfileCompletePage.BindingContext).UpdateProfileFromValues();
                            }
                        });
                    }
                };

                // Navigate to our scanner page
                await Navigation.PushAsync(qrScanningPage);

            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private async Task<NameValueCollection> ParseQrResult(string text)
        {
            try
            {
                // Relative or malformed text makes the Uri constructor throw, which the catch
                // below reports with the exception's type name.
                Uri uri = new Uri(text);

                var query = System.Web.HttpUtility.ParseQueryString(uri.Query);
                if (query.Count == 0)
                {
                    Common.DisplayAlert("Scan QR Code", "QR Code Url was not valid.");
                    return null;
                }

                var version = query["v"];
                if (version == null)
                {
                    Common.DisplayAlert("Scan QR Code", "Invalid QR Code. No version number found.");
                    return null;
                }

                if (version == "1")
                    return await ValidateVersion1(query);
                else
                {
                    Common.DisplayAlert("Scan QR Code", "Invalid QR Code Version. Please Rescan.");
                    return null;
                }
            }
            catch (Exception ex)
            {
                Common.DisplayAlert("Scan QR Code", $"The QR code provided was not valid. ({ex.GetType()})");
            }

            return null;
        }

        /// <summary>
        /// Parameters are checked in order, and the first failure shows an alert and returns null:
        /// rs and dt are required, while gs, cl and cc are optional but must be valid when
        /// non-empty. A failing lu only alerts and still returns the values.
        /// </summary>
        private async Task<NameValueCollection> ValidateVersion1(NameValueCollection values)
        {
            if(values["rs"] == null)
            {
                Common.DisplayAlert("Scan QR Code", "No remote seed parameter found.");
                return null;
            }

            if(values["dt"] == null)
            {
                Common.DisplayAlert("Scan QR Code", "No device type parameter found.");
                return null;
            }

            // dt must match exactly; any platform other than iOS is expected to send "android".
            var deviceType = (Device.RuntimePlatform == Device.iOS ? "ios" : "android");
            if(values["dt"] != deviceType)
            {
                Common.DisplayAlert("Scan QR Code", "QR Code generated was not for this type of device.");
                return null;
            }

            if(!string.IsNullOrEmpty(values["gs"]))
            {
                var val = values["gs"];
                // Only "6" or "8" are accepted, so gs=7 rejects the whole code.
                if (val != "6" && val != "8")
                {
                    Common.DisplayAlert("Scan QR Code", "Invalid grid size.");
                    return null;
                }
            }

            if(!string.IsNullOrEmpty(values["cl"]))
            {
                var val = values["cl"];
                if(val != "6" && val != "7" && val != "8")
                {
                    Common.DisplayAlert("Scan QR Code", "Invalid code length.");
                    return null;
                }
            }

            if(!string.IsNullOrEmpty(values["cc"]))
            {
                // cc holds four hex colours without '#', e.g. "ff0000,00ff00,0000ff,000000" splits
                // into 4 parts.
                var colorsParam = values["cc"].Split(',');
                try
                {
                    if (colorsParam.Length != 4)
                    {
                        Common.DisplayAlert("Scan QR Code", "Invalid custom color length.");
                        return null;
                    }

                    // ToArray forces the lazy Select to run inside the try, so an exception from
                    // any colour parse reaches the catch.
                    var colors = colorsParam.Select(c => { return Color.FromHex("#" + c); }).ToArray();
                }
                catch
                {
                    Common.DisplayAlert("Scan QR Code", "One or more invalid custom colors.");
                    return null;
                }
            }

            if(!string.IsNullOrEmpty(values["lu"]))
            {
                try
                {
                    // A non-absolute lu makes the constructor throw, which falls to the generic
                    // catch and its download-failed message.
                    Uri uri = new Uri(values["lu"]);
                    if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
                        throw new ApplicationException("Unsupported custom logo url scheme");

                    byte[] bytes;
                    using (WebClient client = new WebClient())
                    using (var stream = await client.OpenReadTaskAsync(uri))
                    using (var ms = new MemoryStream())
                    {
                        // Reading in 8 KB chunks and checking the size before each write abandons
                        // the download once it would pass 32,768 bytes; e.g. after four full
                        // chunks the stream holds 32768 bytes, and any further read throws.
                        var buffer = new byte[8192];
                        int read;
                        while ((read = await stream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                        {
                            if (ms.Length + read > 32768)
                                throw new ApplicationException("Custom logo is greater than 32k in size");
                            ms.Write(buffer, 0, read);
                        }
                        bytes = ms.ToArray();
                    }

                    // Pixel limits apply only after the whole image is downloaded: at most 900
                    // wide and 212 high.
                    var (width, height) = DependencyService.Get<IPlatformService>().ImageSizeFromBytes(bytes);
                    if (width > 900)
                        throw new ApplicationException("Custom Logo width is greater than 900px");

                    if (height > 212)
                        throw new ApplicationException("Custom Logo height is greater than 212px");

                    // The logo is added to the same collection under a new key, so it travels with
                    // the other values to the completion page.
                    values["logobytesbase64"] = Convert.ToBase64String(bytes);
                }
                catch(ApplicationException ex)
                {
                    // Scheme, size and dimension checks throw ApplicationException so their own
                    // message is shown; either way the values are still returned and the profile
                    // continues with the default logo.
                    Common.DisplayAlert("Scan QR Code", ex.Message + ". Default logo will be used instead.");
                }
                catch(Exception)
                {
                    Common.DisplayAlert("Scan QR Code", "Custom Logo could not be downloaded. Default logo will be used instead.");
                }
            }

            return values;
        }
    }
}
