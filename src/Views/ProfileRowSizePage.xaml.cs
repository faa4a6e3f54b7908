/*
 * Stores the chosen code length as an integer in the settings view model's PinPassRowSize and then
 * returns to the previous page.
 */
using System;
using Xamarin.Forms.Xaml;

namespace Authenticator.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfileRowSizePage : Xamarin.Forms.ContentPage
    {
        public ProfileRowSizePage()
        {
            InitializeComponent();

            Title = "Code Length";
        }

        /// <summary>
        /// BindingContext must be a SettingsPageViewModel and e.Value must parse as an integer, or
        /// this handler throws.
        /// </summary>
        async void Handle_OnValueSelected(object sender, ValueSelectedEventArgs e)
        {
            ((ViewModels.SettingsPageViewModel)BindingContext).PinPassRowSize = int.Parse(e.Value);

            await Navigation.PopAsync();
        }
    }
}
