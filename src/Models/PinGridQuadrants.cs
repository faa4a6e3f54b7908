/*
 * The grid's four quadrants, each given one of Profile.CustomColors.
 */
namespace Authenticator.Models
{
    public enum PinGridQuadrants
    {
        One,
        Two,
        Three,
        Four
    }
}
