namespace LormeVexServer.Install.Configuration
{
    using System.Configuration;

    /// <summary>
    /// A folder that holds products, one subfolder a product, as listed under roots.
    /// </summary>
    public class RootElement : ConfigurationElement
    {
        [ConfigurationProperty("path", IsRequired = true, IsKey = true)]
        public string Path
        {
            get { return (string)base["path"]; }
            set { base["path"] = value; }
        }

        [ConfigurationProperty("displayName")]
        public string DisplayName
        {
            get { return (string)base["displayName"]; }
            set { base["displayName"] = value; }
        }
    }
}
