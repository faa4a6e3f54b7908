/*
 * Builds a support settings page in code rather than in XAML rows. The constructor binds the page
 * to a shared settings view model, then appends rows in a fixed order: version, build, an
 * Android-only screenshot switch, and finally a separate section with a permissions link. Each row
 * is a custom view cell wrapping a horizontal stack, and its label colors and styles come from
 * dynamic resources so theme changes reach them. The switch writes its state back through binding
 * and also tells a platform service to change the window's secure flag at once.
 */
using System;
using Authenticator.ViewModels;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;
using Authenticator.CustomControls;
using Xamarin.Essentials;
using Authenticator.Interfaces;

namespace Authenticator.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsSupport : ContentPage
    {

        /// <summary>
        /// Read by AddScreenShotSwitchCell for the switch's starting state, so it must be assigned
        /// before that method runs, which the constructor's order ensures.
        /// </summary>
        SettingsPageViewModel _vm;

        public SettingsSupport(SettingsPageViewModel viewModel)
        {
            InitializeComponent();
            this.Title = "Support";
			// Set before any row is built so the bindings on VersionNumber, BuildNumber and
			// EnableScreenShots resolve against this view model.
			this.BindingContext = _vm = viewModel;

            AddDataCell("Version", "VersionNumber");
            AddDataCell("Build", "BuildNumber");

            // On other platforms the switch row is never created and its Toggled handler is never
            // attached.
            if(Device.RuntimePlatform == Device.Android)
            {
                AddScreenShotSwitchCell();
            }

            AddPermissionsCell();
        }
        #region SwitchControl Screenshot
        void AddScreenShotSwitchCell()
        {
            var currentViewCell = new CustomViewCell() { StyleId = "none" };
            {
                var mainStackLayout = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };
                currentViewCell.View = mainStackLayout;

                var label = new Label
                {
                    Text = "Disable Safe Task Switching",
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                };
                label.SetDynamicResource(Label.TextColorProperty, "SettingsTextColor");
                label.SetDynamicResource(VisualElement.StyleProperty, "SettingsViewCellStyle");

                mainStackLayout.Children.Add(label);

                var switchControl = new Switch { HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center };
                // The Toggled handler is subscribed only after this assignment and the binding, so
                // setting the starting value does not call the platform service.
                switchControl.IsToggled = _vm.EnableScreenShots;
                switchControl.SetBinding(Switch.IsToggledProperty, "EnableScreenShots");
                switchControl.Toggled += SwitchControl_Toggled;
                AutomationProperties.SetIsInAccessibleTree(switchControl, true);
                AutomationProperties.SetName(switchControl, "EnableScreenshots");

                mainStackLayout.Children.Add(switchControl);
            }
            SupportSettingsTableSection.Add(currentViewCell);
        }

        /// <summary>
        /// A toggled-on switch means screenshots are enabled, so the secure flag is cleared;
        /// toggling off adds the flag back to block screenshots.
        /// </summary>
        void SwitchControl_Toggled(object sender, ToggledEventArgs e)
        {
            // The service is looked up on every toggle rather than cached on the page.
            IPlatformService platform = DependencyService.Get<IPlatformService>();
            if(e.Value)
            {
                platform.ClearSecureWindowFlag();
            }
            else
            {
                platform.AddSecureWindowFlag();
            }
        }
        #endregion

        /// <summary>
        /// Adds one row with a fixed caption on the left and, on the right, the text bound to the
        /// view model property named by binding.
        /// </summary>
        void AddDataCell(string text, string binding)
        {
            var currentViewCell = new CustomViewCell() { StyleId = "none" };
            SupportSettingsTableSection.Add(currentViewCell);
            {
                var mainStackLayout = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };
                currentViewCell.View = mainStackLayout;

                var label = new Label
                {
                    Text = text,
                    VerticalOptions = LayoutOptions.Center
                };
                label.SetDynamicResource(Label.TextColorProperty, "SettingsTextColor");
                label.SetDynamicResource(VisualElement.StyleProperty, "SettingsViewCellStyle");

                mainStackLayout.Children.Add(label);

                var data = new Label
                {
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.Center
                };
                data.SetDynamicResource(Label.TextColorProperty, "SettingsValueColor");
                data.SetDynamicResource(VisualElement.StyleProperty, "SettingsViewCellStyle");
                // Only the path string is given, so the value comes from the page's
                // BindingContext, the view model set in the constructor.
                data.SetBinding(Label.TextProperty, binding);

                mainStackLayout.Children.Add(data);
            }
        }
        void AddPermissionsCell()
        {
            //Add 2nd TableSection for spacing
            TableSection permissionsTableSection = new TableSection();
            // Appended to the root after the support section, so the permissions link sits in its
            // own group below every other row.
            SupportSettingsTableRoot.Add(permissionsTableSection);

            var currentViewCell = new CustomViewCell() { StyleId = "none" };
            permissionsTableSection.Add(currentViewCell);
            {
                var mainStackLayout = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };
                currentViewCell.View = mainStackLayout;

                var linkButton = new LinkButton
                {
                    Text = "Show Permissions"
                };
                linkButton.Clicked += (sender, e) =>
                {
                    // Opens the operating system's settings screen for this app, where its
                    // permissions can be viewed or changed.
                    AppInfo.ShowSettingsUI();
                };

                mainStackLayout.Children.Add(linkButton);
            }
        }
    }
}
