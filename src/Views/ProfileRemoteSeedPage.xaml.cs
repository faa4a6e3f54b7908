/*
 * Page code-behind that loads its XAML, sets its title, and makes the seed entry capitalize typed
 * characters.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Authenticator.Views
{
    public partial class ProfileRemoteSeedPage : ContentPage
    {
        public ProfileRemoteSeedPage()
        {
            // Must run before the keyboard setup below, because it creates RemoteSeedEntry from
            // the XAML.
            InitializeComponent();
            Title = "Remote Seed";
            RemoteSeedEntry.Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeCharacter);
        }
    }
}
