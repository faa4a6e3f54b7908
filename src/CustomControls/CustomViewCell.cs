using Xamarin.Forms;

namespace Authenticator.CustomControls
{
    /// <summary>
    /// A view cell whose StyleId tells the platform which accessory to draw: "none", "disclosure"
    /// or "checkmark".
    /// </summary>
    public class CustomViewCell : ViewCell
    {
    }
}
