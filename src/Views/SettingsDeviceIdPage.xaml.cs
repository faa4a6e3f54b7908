/*
 * Page showing a device id; it binds to the passed settings view model and forwards link-button
 * clicks to that model's copy command.
 */
using System;
using Authenticator.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Authenticator.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsDeviceIdPage : ContentPage
    {
        private SettingsPageViewModel _vm;

        public SettingsDeviceIdPage(SettingsPageViewModel settingsPageViewModel)
        {
            InitializeComponent();
            BindingContext = _vm = settingsPageViewModel;
            Title = "Device Id";
        }

        private void LinkButton_Clicked(object sender, EventArgs e)
        {
            // The command runs only when CanExecute allows it; otherwise the click does nothing.
            if (_vm.CopyDeviceId.CanExecute(null))
            {
                _vm.CopyDeviceId.Execute(null);
            }
        }
    }
}
