namespace Authenticator.Models
{
    /// <summary>
    /// Google profiles are set up by hand, so their grid size and code length can be changed on the
    /// phone; QrCode profiles take those values from the scanned code.
    /// </summary>
    public enum ProfileType
    {
        Google,
        QrCode
    }
}
