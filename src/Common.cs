using Xamarin.Forms;

namespace Authenticator
{
    public static class Common
    {
        /// <summary>
        /// Shows an alert with an OK button over the app's page, without waiting for it.
        /// </summary>
        public static void DisplayAlert(string title, string message)
        {
            Application.Current.MainPage.DisplayAlert(title, message, "OK");
        }
    }
}
