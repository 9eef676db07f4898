/*
 * Describes one per-site configuration entry: a required community source element and a required
 * key SiteId, which must be at least one character long and defaults to "Default". The type is
 * marked obsolete as an error, so any use of it fails to compile.
 */
using System;
using System.Configuration;

namespace LormeVexServer.Mail.Sources.LormeVexServerCommunity.Configuration
{
    [Obsolete("Configuration is defined globally for an application and not per site", true)]
    public class SiteElement : ConfigurationElement
    {
        [ConfigurationProperty("communitySource",
        IsRequired = true)]
        public CommunitySourceElement CommunitySource
        {
            get { return this["communitySource"] as CommunitySourceElement; }
        }

        /// <summary>
        /// Gets or sets the ID of the site.
        /// </summary>
        /// <value>The ID of the site.</value>
        [ConfigurationProperty("siteId", IsRequired = true, IsKey = true, DefaultValue = "Default")]
        [StringValidator(MinLength = 1)]
        public string SiteId
        {
            get { return (string)base["siteId"]; }
            set { base["siteId"] = value; }
        }
    }

}
