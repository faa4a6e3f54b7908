using Xamarin.Forms;

namespace Authenticator.CustomControls
{
    /// <summary>
    /// An entry that the platform draws without a border.
    /// </summary>
    public class BorderlessEntry : Entry
    {
    }
}
