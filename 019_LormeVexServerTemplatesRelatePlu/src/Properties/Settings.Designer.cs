namespace LormeVexServer.Templates.RelatePlus.Properties
{
    /// <summary>
    /// The templates' settings (Settings.settings), read from the site's web.config
    /// (applicationSettings/LormeVexServer.Templates.RelatePlus.Properties.Settings).
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public int RootForumId
        {
            get { return ((int)(this["RootForumId"])); }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("ClubMembership")]
        public string ActionClubMembership
        {
            get { return ((string)(this["ActionClubMembership"])); }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1970-01-01")]
        public global::System.DateTime DefaultUserBirthdate
        {
            get { return ((global::System.DateTime)(this["DefaultUserBirthdate"])); }
        }
    }
}
