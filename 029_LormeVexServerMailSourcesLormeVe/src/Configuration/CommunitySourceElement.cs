using System.Configuration;

namespace LormeVexServer.Mail.Sources.LormeVexServerCommunity.Configuration
{
    /// <summary>
    /// Holds the name of the boolean user attribute that marks a community member as subscribed;
    /// every query in the source filters on it.
    /// </summary>
    public class CommunitySourceElement : ConfigurationElement
    {
        /// <summary>
        /// Gets or sets the name of the property user attribute name.
        /// </summary>
        /// <value>The name of the property.</value>
        [ConfigurationProperty("subscriptionUserAttributeName", IsRequired = true)]
        public string SubscriptionUserAttributeName
        {
            get { return (string)this["subscriptionUserAttributeName"]; }
            set { this["subscriptionUserAttributeName"] = value; }
        }
    }
}
