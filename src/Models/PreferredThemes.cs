/*
 * Theme choices. Settings stores the name and falls back to System on unknown text.
 */
namespace Authenticator.Models
{
    public enum PreferredThemes
    {
        System,
        Light,
        Dark
    }
}
