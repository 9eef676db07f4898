/*
 * Exposes the community mail source configuration section as a typed object, using the generic
 * base's GetInstance with the section name it passes in. The CommunitySource element carries the
 * required subscription attribute name. The per-site members are marked obsolete as errors, so any
 * code that references them fails to compile.
 */
using System;
using LormeVexServer.Common.Configuration;
using System.Configuration;
using LormeVexServer.Common;
using System.Reflection;

namespace LormeVexServer.Mail.Sources.LormeVexServerCommunity.Configuration
{
    public class CommunitySourceSection : ConfigurationSectionBase<CommunitySourceSection>
    {
        public static CommunitySourceSection Instance
        {
            // The string must match the section name registered in the application's config file,
            // or the base cannot find the section.
            get { return GetInstance("episerver.mail.communitysource"); /* Config section name must correspond to registration in web/app.config */ }
        }

        /// <summary>
        /// Gets the community source.
        /// </summary>
        [ConfigurationProperty("communitySource",
             IsRequired = true)]
        public CommunitySourceElement CommunitySource
        {
            get { return this["communitySource"] as CommunitySourceElement; }
        }

        [Obsolete("Configuration is defined globally for an application and not per site", true)]
        public SiteElement CurrentSite { get; set; }

        [Obsolete("Configuration is defined globally for an application and not per site", true)]
        public SiteElementCollection Sites
        {
            get { return this["sites"] as SiteElementCollection; }
        }

        public static CommunitySourceSection GetInstanceFromEmbeddedAssemblyConfig(Assembly assembly, string configName)
        {
            // Uses the same section name as Instance, but looks it up through the
            // embedded-assembly variant of the base, reading the named config carried in the given
            // assembly.
            var section = GetInstanceFromEmbeddedAssemblyConfig(assembly, configName, "episerver.mail.communitysource");

            return section;
        }

        protected override void OnPostInit()
        {
        }

    }
}
