using System.Configuration;

namespace File_System_Explorer.Properties
{
    /// <summary>
    /// User settings of the explorer, kept by the .NET settings provider in the user's profile.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static readonly Settings _default = (Settings)Synchronized( new Settings() );

        public static Settings Default
        {
            get { return _default; }
        }

        /// <summary>
        /// Folder of the exploration database; empty until the engine picks one on first start.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue( "" )]
        public string databaseLocation
        {
            get { return (string)this["databaseLocation"]; }
            set { this["databaseLocation"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue( "True" )]
        public bool useLocalMongo
        {
            get { return (bool)this["useLocalMongo"]; }
            set { this["useLocalMongo"] = value; }
        }

        /// <summary>
        /// Address of the MongoDB server that the explorer starts on this machine.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue( "mongodb://localhost" )]
        public string connectionString
        {
            get { return (string)this["connectionString"]; }
            set { this["connectionString"] = value; }
        }
    }
}
