using System.Configuration;

namespace SoldaNex.Properties
{
    /// <summary>
    /// The user's settings, kept between runs.
    /// </summary>
    public sealed class UserSettings : ApplicationSettingsBase
    {
        private static readonly UserSettings defaultInstance = (UserSettings)Synchronized(new UserSettings());

        /// <summary>
        /// Gets the settings instance.
        /// </summary>
        public static UserSettings Default => defaultInstance;

        /// <summary>
        /// Gets or sets the home folder; empty until the user sets one.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string HomeFolder
        {
            get => (string)this[nameof(HomeFolder)];
            set => this[nameof(HomeFolder)] = value;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the Quick Start tab opens on start up.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool QuickStartShowOnStartUp
        {
            get => (bool)this[nameof(QuickStartShowOnStartUp)];
            set => this[nameof(QuickStartShowOnStartUp)] = value;
        }
    }
}
