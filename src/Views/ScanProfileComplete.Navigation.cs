/*
 * Closes the completed-scan page by popping straight to the root without animation; the
 * root-reached callback then marks the main page as active, turns secure mode off and reloads the
 * main view model's carousel items.
 */
using Authenticator.Interfaces;
using System;
using Xamarin.Forms;

namespace Authenticator.Views
{
    public partial class ScanProfileComplete : ContentPage, ICustomPageEvents
    {
        private async void OnCloseButtonClicked(object sender, EventArgs args)
        {
            await Navigation.PopToRootAsync(false);
        }

        #region ICustomPageEvents

        public void OnPagePopped(object sender, NavigationEventArgs e)
        {

        }

        public void OnPagePoppedToRoot(object sender, PoppedToRootEventArgs e)
        {
            App.InMainPage = true;
            App.SetSecureMode(false);
            Factory.GetMainPageViewModel().LoadCarouselItems();
        }

        #endregion
    }
}
