using System;
using Xamarin.Forms;

namespace Authenticator.Views
{
    public partial class ProfileGridSizePage : ContentPage
    {
        public ProfileGridSizePage()
        {
            InitializeComponent();
            Title = "Grid Size";
        }

        /// <summary>
        /// Stores the selected value on the page's BindingContext, which must be a
        /// SettingsPageViewModel, then leaves the page.
        /// </summary>
        async void Handle_OnValueSelected(object sender, ValueSelectedEventArgs e)
        {
            ((ViewModels.SettingsPageViewModel)BindingContext).PinGridMatrixSizeFormatted = e.Value;
            // Runs after the value is stored.
            await Navigation.PopAsync();
        }
    }

}
