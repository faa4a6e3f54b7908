// Part of the phone stand-in host: what the Android renderers do with the app's pages, for a phone
// that draws nothing. The page that leaves the screen gets Disappearing and the page that comes
// gets Appearing, and the title of the page now shown is written to the console. A shown page is
// marked as having a platform, so that its alerts are sent to the platform.
using System;
using Xamarin.Forms;

namespace PhoneHost
{
    public static class Screen
    {
        /// <summary>
        /// Shows the app's navigation page and follows its pushes and pops.
        /// </summary>
        public static void Show(Application app)
        {
            var navigation = (NavigationPage)app.MainPage;
            var shown = navigation.CurrentPage;

            void Follow(object sender, NavigationEventArgs e)
            {
                if (navigation.CurrentPage == shown)
                    return;

                shown.SendDisappearing();
                shown = navigation.CurrentPage;
                shown.IsPlatformEnabled = true;
                shown.SendAppearing();
                Console.WriteLine($"[screen] {shown.Title}");
            }

            navigation.Pushed += Follow;
            navigation.Popped += Follow;
            navigation.PoppedToRoot += Follow;

            navigation.IsPlatformEnabled = true;
            shown.IsPlatformEnabled = true;
            navigation.SendAppearing();
            Console.WriteLine($"[screen] {shown.Title}");
        }
    }
}
