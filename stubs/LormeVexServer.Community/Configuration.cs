// Stand-in for the Community framework (LormeVexServer.Community): its configuration section
// <lormeVexServerCommunity>: the Community modules to start, and the elements of the ConnectionLink
// (<connectionLink>) and Moblog (<moblog>) modules.

using System;
using System.Configuration;
using LormeVexServer.Common.Configuration;

namespace LormeVexServer.Community.Configuration
{
    public partial class LormeVexServerCommunitySection : ConfigurationSection
    {
        public const string SectionName = "lormeVexServerCommunity";

        public static LormeVexServerCommunitySection Instance
        {
            get
            {
                LormeVexServerCommunitySection section = ConfigurationManager.GetSection(SectionName) as LormeVexServerCommunitySection;
                return section ?? new LormeVexServerCommunitySection();
            }
        }

        [ConfigurationProperty("modules")]
        public TypeElementCollection Modules
        {
            get { return (TypeElementCollection)this["modules"]; }
        }

        [ConfigurationProperty("connectionLink")]
        public ConnectionLink.ConnectionLinkElement ConnectionLinkElement
        {
            get { return (ConnectionLink.ConnectionLinkElement)this["connectionLink"]; }
        }

        [ConfigurationProperty("moblog")]
        public Moblog.MoblogElement MoblogElement
        {
            get { return (Moblog.MoblogElement)this["moblog"]; }
        }
    }
}

namespace LormeVexServer.Community.Configuration.ConnectionLink
{
    public class ConnectionLinkElement : ConfigurationElement
    {
        [ConfigurationProperty("enabled", DefaultValue = false)]
        public bool Enabled
        {
            get { return (bool)this["enabled"]; }
        }

        /// <summary>Deepest search; negative: no limit.</summary>
        [ConfigurationProperty("BFSMaxDepth", DefaultValue = -1)]
        public int BFSMaxDepth
        {
            get { return (int)this["BFSMaxDepth"]; }
        }

        [ConfigurationProperty("shortestPathCacheTime", DefaultValue = "00:10:00")]
        public TimeSpan ShortestPathCacheTime
        {
            get { return (TimeSpan)this["shortestPathCacheTime"]; }
        }

        [ConfigurationProperty("timeoutLock", DefaultValue = "00:00:10")]
        public TimeSpan TimeoutLock
        {
            get { return (TimeSpan)this["timeoutLock"]; }
        }
    }
}

namespace LormeVexServer.Community.Configuration.Moblog
{
    public class MoblogElement : ConfigurationElement
    {
        /// <summary>The user attribute that holds a user's MSISDN (mobile number).</summary>
        [ConfigurationProperty("msIsdnAttributeName", DefaultValue = "MsIsdn")]
        public string MsIsdnAttributeName
        {
            get { return (string)this["msIsdnAttributeName"]; }
        }
    }
}
