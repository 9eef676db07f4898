// Stand-in for the Common framework (LormeVexServer.Common): its configuration section
// <lormeVexServerCommon> in the host's .config file. It names the security handlers, the entity
// providers, the attribute data type providers and the Common modules the host loads, and holds the
// replication element the replication module reads. Types are given as "Type, Assembly".

using System;
using System.Configuration;
using System.Net;

namespace LormeVexServer.Common.Configuration
{
    public partial class LormeVexServerCommonSection : ConfigurationSection
    {
        public const string SectionName = "lormeVexServerCommon";

        public static LormeVexServerCommonSection Instance
        {
            get
            {
                LormeVexServerCommonSection section = ConfigurationManager.GetSection(SectionName) as LormeVexServerCommonSection;
                return section ?? new LormeVexServerCommonSection();
            }
        }

        /// <summary>Unique name of the handler Settings.DefaultSecurity gives; empty: the first.</summary>
        [ConfigurationProperty("defaultSecurityHandler", DefaultValue = "")]
        public string DefaultSecurityHandler
        {
            get { return (string)this["defaultSecurityHandler"]; }
        }

        /// <summary>Name of the connection string (under connectionStrings) of the framework's database.</summary>
        [ConfigurationProperty("connectionStringName", DefaultValue = "LormeVexServerCommon")]
        public string ConnectionStringName
        {
            get { return (string)this["connectionStringName"]; }
        }

        [ConfigurationProperty("securityHandlers")]
        public TypeElementCollection SecurityHandlers
        {
            get { return (TypeElementCollection)this["securityHandlers"]; }
        }

        [ConfigurationProperty("entityProviders")]
        public TypeElementCollection EntityProviders
        {
            get { return (TypeElementCollection)this["entityProviders"]; }
        }

        [ConfigurationProperty("attributeDataTypeProviders")]
        public TypeElementCollection AttributeDataTypeProviders
        {
            get { return (TypeElementCollection)this["attributeDataTypeProviders"]; }
        }

        [ConfigurationProperty("modules")]
        public TypeElementCollection Modules
        {
            get { return (TypeElementCollection)this["modules"]; }
        }

        [ConfigurationProperty("replication")]
        public Replication.ReplicationElement ReplicationElement
        {
            get { return (Replication.ReplicationElement)this["replication"]; }
        }
    }

    /// <summary>
    /// An &lt;add type="..."/&gt; entry; entity providers also name the entity type they build
    /// (entityType="...").
    /// </summary>
    public class TypeElement : ConfigurationElement
    {
        [ConfigurationProperty("type", IsRequired = true, IsKey = true)]
        public string TypeName
        {
            get { return (string)this["type"]; }
        }

        [ConfigurationProperty("entityType", DefaultValue = "")]
        public string EntityTypeName
        {
            get { return (string)this["entityType"]; }
        }

        public Type Type
        {
            get { return System.Type.GetType(TypeName, true); }
        }
    }

    public class TypeElementCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new TypeElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((TypeElement)element).EntityTypeName + "|" + ((TypeElement)element).TypeName;
        }
    }
}

namespace LormeVexServer.Common.Configuration.Replication
{
    /// <summary>
    /// &lt;replication&gt;: the &lt;subscriber&gt; element of this server, when it is one of a farm.
    /// </summary>
    public class ReplicationElement : ConfigurationElement
    {
        [ConfigurationProperty("subscriber")]
        public SubscriberElement Subscriber
        {
            get
            {
                SubscriberElement subscriber = (SubscriberElement)this["subscriber"];
                return subscriber.ElementInformation.IsPresent ? subscriber : null;
            }
        }
    }

    /// <summary>
    /// This server's name in the farm, the site (instance) it replicates, the UDP ports and broadcast
    /// address of cache replication, and the address and port of the replication service for files.
    /// </summary>
    public class SubscriberElement : ConfigurationElement
    {
        [ConfigurationProperty("serverName", IsRequired = true)]
        public string ServerName
        {
            get { return (string)this["serverName"]; }
        }

        [ConfigurationProperty("siteName", IsRequired = true)]
        public string SiteName
        {
            get { return (string)this["siteName"]; }
        }

        [ConfigurationProperty("port", DefaultValue = 0)]
        public int Port
        {
            get { return (int)this["port"]; }
        }

        [ConfigurationProperty("alternatePort", DefaultValue = 0)]
        public int AlternatePort
        {
            get { return (int)this["alternatePort"]; }
        }

        [ConfigurationProperty("broadcastAddress", DefaultValue = "255.255.255.255")]
        public string BroadcastAddressText
        {
            get { return (string)this["broadcastAddress"]; }
        }

        public IPAddress BroadcastAddress
        {
            get { return IPAddress.Parse(BroadcastAddressText); }
        }

        [ConfigurationProperty("serviceAddress", DefaultValue = "")]
        public string ServiceAddress
        {
            get { return (string)this["serviceAddress"]; }
        }

        [ConfigurationProperty("servicePort", DefaultValue = 0)]
        public int ServicePort
        {
            get { return (int)this["servicePort"]; }
        }
    }
}
