using System.Configuration;

namespace GarriDex.Properties
{
    /// <summary>
    /// The package's user settings, saved per user by Save().
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>
        /// Rebuilds an Egret project when one of its .ts documents is saved.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool BuildOnSave
        {
            get { return (bool)this["BuildOnSave"]; }
            set { this["BuildOnSave"] = value; }
        }
    }
}
