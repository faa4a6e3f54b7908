using Xamarin.Forms;

namespace Authenticator.CustomControls
{
    /// <summary>
    /// A button that the platform draws as a text link.
    /// </summary>
    public class LinkButton : Button
    {
    }
}
