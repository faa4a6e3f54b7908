using System;
using SQLite;

namespace Authenticator.Models
{
    /// <summary>
    /// The app's one settings row. A new instance holds the first-start defaults.
    /// </summary>
    public class Settings
    {
        public const int SettingsId = 1;

        [PrimaryKey]
        public int Id { get; set; } = SettingsId;

        public string CurrentProfileName { get; set; } = "Default";

        public int TokenPosition { get; set; }

        public bool ShowKeyboard { get; set; } = true;

        public bool ShowTransactionSigning { get; set; } = true;

        public bool EnableScreenShots { get; set; }

        /// <summary>
        /// One of the PreferredThemes names, as the theme page lists them.
        /// </summary>
        public string PreferredTheme { get; set; } = nameof(PreferredThemes.System);

        public PreferredThemes GetPreferredTheme()
        {
            return Enum.TryParse(PreferredTheme, out PreferredThemes theme) ? theme : PreferredThemes.System;
        }
    }
}
