namespace ValriRex.Properties
{
    /// <summary>
    /// User-scoped application settings kept in user.config.
    /// </summary>
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so calls from several threads are serialized, and
        /// Default always hands out this one wrapper.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        /// <summary>
        /// The screen-capture recordings as JSON.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string RecordingSettings
        {
            get
            {
                // The key must match the property name, because the settings base looks the
                // setting up by that name.
                return ((string)(this["RecordingSettings"]));
            }
            set
            {
                this["RecordingSettings"] = value;
            }
        }
    }
}
