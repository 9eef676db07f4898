using System;
using System.Configuration;
using LormeVexServer.Common.Configuration;

namespace LormeVexServer.Mail.Sources.LormeVexServerCommunity.Configuration
{
    /// <summary>
    /// Add, remove and clear entries in config all use the "site" element name.
    /// </summary>
    [ConfigurationCollection(typeof(SiteElement), AddItemName = "site")]
    [Obsolete("Configuration is defined globally for an application and not per site", true)]
    public class SiteElementCollection : ConfigurationElementCollection
    {
        /// <summary>
        /// Gets the name used to identify this collection of elements
        /// in the configuration file when overridden in a derived class.
        /// </summary>
        /// <returns>The name of the collection; otherwise, an empty string.
        /// The default is an empty string.</returns>
        protected override string ElementName
        {
            get { return "site"; }
        }

        /// <summary>
        /// Gets the type of the <see cref="T:System.Configuration.ConfigurationElementCollection"/>.
        /// </summary>
        /// <returns>The <see cref="T:System.Configuration.ConfigurationElementCollectionType"/> of this collection.</returns>
        public override ConfigurationElementCollectionType CollectionType
        {
            get { return ConfigurationElementCollectionType.AddRemoveClearMap; }
        }

        public SiteElement this[int index]
        {
            get { return (SiteElement)BaseGet(index); }
            // Replacing an index removes the old entry first, so the slot holds one element rather
            // than shifting the rest.
            set
            {
                if (BaseGet(index) != null) BaseRemoveAt(index);
                BaseAdd(index, value);
            }
        }

        public void Add(SiteElement element)
        {
            BaseAdd(element);

        }

        public void Clear()
        {
            BaseClear();
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new SiteElement();
        }

        /// <summary>
        /// Keys by SiteId, so Remove(string) and Remove(SiteElement) both act on the site id.
        /// </summary>
        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((SiteElement)element).SiteId;
        }

        public void Remove(SiteElement element)
        {
            BaseRemove(element.SiteId);
        }

        public void Remove(string siteId)
        {
            BaseRemove(siteId);
        }

        public void RemoveAt(int index)
        {
            BaseRemoveAt(index);
        }
    }

}
