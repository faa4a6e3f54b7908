using Xamarin.Forms;

namespace Authenticator.CustomControls
{
    /// <summary>
    /// A button that the platform draws filled with the accent colour.
    /// </summary>
    public class SolidButton : Button
    {
    }
}
