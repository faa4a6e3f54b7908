using Xamarin.Forms;

namespace Authenticator.Effects
{
    /// <summary>
    /// Lets the platform draw a selectable control with a transparent background.
    /// </summary>
    public class TransparentSelectableEffect : RoutingEffect
    {
        public TransparentSelectableEffect() : base("Authenticator.TransparentSelectableEffect")
        {
        }
    }
}
