using Xamarin.Forms;

namespace Authenticator.Interfaces
{
    /// <summary>
    /// Pages that want to know when the app's navigation page pops them.
    /// </summary>
    public interface ICustomPageEvents
    {
        void OnPagePopped(object sender, NavigationEventArgs e);

        void OnPagePoppedToRoot(object sender, PoppedToRootEventArgs e);
    }
}
