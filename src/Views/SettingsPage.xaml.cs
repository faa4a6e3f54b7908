/*
 * Builds the settings screen around one SettingsPageViewModel: the constructor binds it, then adds
 * table sections and cells in code according to its biometrics and profile-type flags. Row taps
 * either flip a view-model flag (on Android only) or push a sub-page that shares the same view
 * model, so edits there show up here. The biometrics switch asks for a fingerprint check whenever
 * it changes and reverts the value on failure; a suppress flag keeps that revert from prompting
 * again. Settings are saved when the page disappears and again just before the profiles page
 * opens.
 */
using System;
using Microsoft.AppCenter.Crashes;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Authenticator.CustomControls;
using Authenticator.Models;
using Authenticator.ViewModels;

namespace Authenticator.Views
{
    public partial class SettingsPage : ContentPage
    {
        /// <summary>
        /// The one view model shared by this page and by every sub-page pushed from it;
        /// SaveSettings on it persists edits made on any of them.
        /// </summary>
        private SettingsPageViewModel _vm;
        /// <summary>
        /// While true, the next Toggled event of the biometrics switch is swallowed and the flag is
        /// cleared. It is set once at construction and again before a failed authentication reverts
        /// the switch.
        /// </summary>
        private bool _supressBiometricToggle;

        public SettingsPage()
        {
            InitializeComponent();

            Title = "Settings";
            BindingContext = _vm = new SettingsPageViewModel();
            // Must run after _vm is assigned, because the sections it adds depend on the view
            // model's flags.
            AddCustomControls();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // In Xamarin.Forms this also fires when a sub-page is pushed on top, so settings are
            // saved each time one of the navigation rows is opened, not only when leaving
            // settings.
            _vm.SaveSettings();
        }

        private void OnShowKeyboardTapped(object sender, EventArgs e)
        {
            // On other platforms the tap does nothing here, so the value changes only through
            // whatever control the cell holds.
            if (Device.RuntimePlatform == Device.Android)
            {
                _vm.ShowKeyboard = !_vm.ShowKeyboard;
            }
        }

        private void OnVerificationTapped(object sender, EventArgs e)
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                _vm.ShowTransactionSigning = !_vm.ShowTransactionSigning;
            }
        }

        private void OnShowPinGridTapped(object sender, EventArgs e)
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                _vm.ShowPinGrid = !_vm.ShowPinGrid;
            }
        }

        private void OnShowPinPassTapped(object sender, EventArgs e)
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                _vm.ShowPinPass = !_vm.ShowPinPass;
            }
        }

        private async void OnDeviceIdTapped(object sender, EventArgs e)
        {
            var page = new SettingsDeviceIdPage(_vm);
            await Navigation.PushAsync(page);
        }

        private async void OnRemoteSeedTapped(object sender, EventArgs e)
        {
            var page = new ProfileRemoteSeedPage
            {
                BindingContext = _vm
            };

            var profile = Factory.GetProfile();
            // True when the current profile already has a remote seed and false when it is null or
            // empty; the pushed page binds to this same view model.
            _vm.RemoteSeedIsPassword = !string.IsNullOrEmpty(profile.RemoteSeed);

            // The entry is looked up only after the push completes. Any failure here, such as the
            // named entry not being found, is reported to App Center rather than escaping this
            // async void handler.
            await Navigation.PushAsync(page);

            try
            {
                var entry = page.FindByName<Entry>("RemoteSeedEntry");
                entry.Focus();

                if (!string.IsNullOrEmpty(entry.Text))
                {
                    // Puts the caret after the last character, e.g. text "abcd" gives position 4.
                    entry.CursorPosition = entry.Text.Length;
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private async void OnGridSizeTapped(object sender, EventArgs e)
        {
            // Rows for other profile types ignore the tap, even though the row is only added for
            // Google profiles and is also bound to an enabled flag.
            if (_vm.ProfileType == ProfileType.Google)
            {
                var page = new ProfileGridSizePage
                {
                    BindingContext = _vm
                };

                await Navigation.PushAsync(page);
            }
        }

        private async void OnRowSizeTapped(object sender, EventArgs e)
        {
            if (_vm.ProfileType == ProfileType.Google)
            {
                var page = new ProfileRowSizePage
                {
                    BindingContext = _vm
                };

                await Navigation.PushAsync(page);
            }
        }

        private async void OnProfilesTapped(object sender, EventArgs e)
        {
            // Persists current edits before the profiles page opens, so it starts from the saved
            // state.
            _vm.SaveSettings();
            var page = new ProfilesPage(_vm);
            await Navigation.PushAsync(page);
        }

        private async void OnThemeTapped(object sender, EventArgs e)
        {
            var page = new ThemesPage(_vm);
            await Navigation.PushAsync(page);
        }

        private async void OnOtherTapped(object sender, EventArgs e)
        {
            var page = new SettingsSupport(_vm);
            await Navigation.PushAsync(page);
        }

        /// <summary>
        /// Order matters: the biometrics cell goes to the top of the XAML section, and the PIN
        /// sections and then the Other section are appended to the table root in call order.
        /// </summary>
        private void AddCustomControls()
        {
            if (_vm.ShowBiometrics)
            {
                AddBiometricsSwitchCell();
            }

            if (_vm.ProfileType == ProfileType.Google)
            {
                AddPinGridTableSection();
                AddPinPassTableSection();
            }

            AddOtherSection();
        }

        private void AddBiometricsSwitchCell()
        {
            var viewCell = new CustomViewCell { StyleId = "none" };
            // On Android a tap anywhere on the row flips the value; the switch follows through its
            // binding and then raises Toggled like a direct switch change.
            viewCell.Tapped += (sender, e) =>
            {
                if (Device.RuntimePlatform == Device.Android)
                {
                    _vm.UseBiometrics = !_vm.UseBiometrics;
                }
            };

            var layout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            viewCell.View = layout;

            var label = new Label
            {
                Text = _vm.BiometricsDescription, 
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
            label.SetDynamicResource(VisualElement.StyleProperty, "SettingsViewCellStyle");

            layout.Children.Add(label);

            var switchControl = new Switch
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center
            };

            // When biometrics start enabled, the first Toggled event after subscribing is ignored
            // without an authentication prompt.
            _supressBiometricToggle = _vm.UseBiometrics;
            switchControl.IsToggled = _vm.UseBiometrics;
            // Switch.IsToggled binds two-way by default, so flipping the switch writes
            // UseBiometrics, and setting UseBiometrics moves the switch and raises Toggled.
            switchControl.SetBinding(Switch.IsToggledProperty, new Binding("UseBiometrics"));
            switchControl.Toggled += SwitchControl_Toggled;
            AutomationProperties.SetIsInAccessibleTree(switchControl, true);
            AutomationProperties.SetName(switchControl, _vm.BiometricsDescription);

            layout.Children.Add(switchControl);
            // Index 0 places biometrics above whatever cells the XAML section already holds.
            AppSettingsTableSection.Insert(0, viewCell);
        }

        /// <summary>
        /// Reacts to a biometrics switch change by asking for a fingerprint check, and puts the
        /// setting back if the check does not succeed.
        /// </summary>
        private void SwitchControl_Toggled(object sender, ToggledEventArgs e)
        {
            if (_supressBiometricToggle)
            {
                _supressBiometricToggle = false;
                return;
            }

            // When App.InMainPage is false, the change is kept with no prompt.
            if (App.InMainPage)
            {
                // The returned task is not awaited, so the handler returns at once and the switch
                // already shows the new value while the prompt is open.
                MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    try
                    {
                        // Cleared for the length of the prompt and restored in the finally block,
                        // even if authentication throws.
                        App.InMainPage = false;

                        var request = new AuthenticationRequestConfiguration("Authentication", "Confirm change to settings.");
                        var result = await CrossFingerprint.Current.AuthenticateAsync(request);

                        // Any status other than Succeeded reverts the change: e.g. switching it on
                        // (e.Value true) and then cancelling sets UseBiometrics back to false. The
                        // suppress flag is set first because that revert moves the switch and
                        // raises Toggled again.
                        if (result.Status != FingerprintAuthenticationResultStatus.Succeeded)
                        {
                            _supressBiometricToggle = true;
                            _vm.UseBiometrics = !e.Value;
                        }
                    }
                    catch (Exception ex)
                    {
                        Crashes.TrackError(ex);
                    }
                    finally
                    {
                        App.InMainPage = true;
                    }
                });
            }
        }

        private void AddPinGridTableSection()
        {
            // A new section at the end of the table root, holding a single disclosure row that
            // opens the grid size page.
            var section = new TableSection("PINgrid Settings");
            AppSettingsTableRoot.Add(section);

            var viewCell = new CustomViewCell { StyleId = "disclosure" };
            viewCell.Tapped += OnGridSizeTapped;
            // The row is enabled or greyed out by the view model's PinGridSettingsEnabled value.
            viewCell.SetBinding(Cell.IsEnabledProperty, "PinGridSettingsEnabled");
            section.Add(viewCell);

            var layout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            viewCell.View = layout;

            var label = new Label
            {
                Text = "Grid Size", 
                VerticalOptions = LayoutOptions.Center
            };
            label.SetDynamicResource(VisualElement.StyleProperty, "SettingsViewCellStyle");

            layout.Children.Add(label);

            var valueLabel = new Label
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
            };
            valueLabel.SetDynamicResource(VisualElement.StyleProperty, "SettingsViewCellValueStyle");

            // The right-aligned value follows the view model, so a change made on the grid size
            // page appears here on return.
            valueLabel.SetBinding(Label.TextProperty, "PinGridMatrixSizeFormatted");
            layout.Children.Add(valueLabel);
        }

        private void AddPinPassTableSection()
        {
            // Same construction as the PINgrid section: one row that opens the row size page and
            // is enabled by PinPassSettingsEnabled.
            var section = new TableSection("PINpass Settings");
            AppSettingsTableRoot.Add(section);

            var viewCell = new CustomViewCell { StyleId = "disclosure" };
            viewCell.Tapped += OnRowSizeTapped;
            viewCell.SetBinding(Cell.IsEnabledProperty, "PinPassSettingsEnabled");
            section.Add(viewCell);

            var layout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            viewCell.View = layout;

            var label = new Label
            {
                Text = "Code Length", 
                VerticalOptions = LayoutOptions.Center
            };
            label.SetDynamicResource(VisualElement.StyleProperty, "SettingsViewCellStyle");

            layout.Children.Add(label);

            var valueLabel = new Label
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
            };
            valueLabel.SetDynamicResource(VisualElement.StyleProperty, "SettingsViewCellValueStyle");

            // Shows the current PinPassRowSize next to the "Code Length" label.
            valueLabel.SetBinding(Label.TextProperty, "PinPassRowSize");
            layout.Children.Add(valueLabel);
        }

        /// <summary>
        /// Builds the Support, Profiles and Theme rows, but adds them in the order Profiles, Theme,
        /// Support, with Theme on Android only.
        /// </summary>
        private void AddOtherSection()
        {
            var section = new TableSection("Other Settings");
            AppSettingsTableRoot.Add(section);

            var layout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            // The cell keeps this layout instance, so reassigning the layout variable below leaves
            // this row unchanged.
            var supportViewCell = new CustomViewCell { StyleId = "disclosure", View = layout };
            supportViewCell.Tapped += OnOtherTapped;

            var label = new Label
            {
                Text = "Support",
                VerticalOptions = LayoutOptions.Center
            };
            label.SetDynamicResource(VisualElement.StyleProperty, "SettingsViewCellStyle");

            layout.Children.Add(label);

            // A fresh layout for the next row; each cell owns its own StackLayout.
            layout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            var profileViewCell = new CustomViewCell { StyleId = "disclosure", View = layout };
            profileViewCell.Tapped += OnProfilesTapped;

            label = new Label
            {
                Text = "Profiles",
                VerticalOptions = LayoutOptions.Center
            };
            label.SetDynamicResource(VisualElement.StyleProperty, "SettingsViewCellStyle");

            layout.Children.Add(label);

            var valueLabel = new Label
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
            };
            valueLabel.SetDynamicResource(VisualElement.StyleProperty, "SettingsViewCellValueStyle");

            // Shows the active profile name next to the "Profiles" label.
            valueLabel.SetBinding(Label.TextProperty, "CurrentProfileName");
            layout.Children.Add(valueLabel);

            layout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            var themeViewCell = new CustomViewCell { StyleId = "disclosure", View = layout };
            themeViewCell.Tapped += OnThemeTapped;

            label = new Label
            {
                Text = "Theme",
                VerticalOptions = LayoutOptions.Center
            };
            label.SetDynamicResource(VisualElement.StyleProperty, "SettingsViewCellStyle");

            layout.Children.Add(label);

            valueLabel = new Label
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
            };
            valueLabel.SetDynamicResource(VisualElement.StyleProperty, "SettingsViewCellValueStyle");

            // Shows the chosen theme next to the "Theme" label.
            valueLabel.SetBinding(Label.TextProperty, "PreferredThemeValue");
            layout.Children.Add(valueLabel);

            section.Add(profileViewCell);

            // The theme row is created on every platform but added only on Android.
            if (Device.RuntimePlatform == Device.Android)
            {
                section.Add(themeViewCell);
            }
            section.Add(supportViewCell);
        }
    }
}
