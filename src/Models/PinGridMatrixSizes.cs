/*
 * Grid sizes. Profile.GetPinGridMatrixSize maps 8 to Eight and anything else to Six.
 */
namespace Authenticator.Models
{
    public enum PinGridMatrixSizes
    {
        Six,
        Eight
    }
}
