using LormeVexServer.Framework.Install.Common;
using LormeVexServer.Data.Dynamic;
using System;
using LormeVexServer.Install;
using System.Collections.Generic;
using System.Linq;

namespace LormeVexServer.Framework.Install.Upgrade
{
    /// <summary>
    /// Installation action for renaming properties of a type stored in the Dynamic Data Store.
    /// </summary>
    public class RemapDDSType : FrameworkInstallerBase
    {
        private string _type;
        private string _properties;

        /// <summary>
        /// Renames properties of a type stored in the Dynamic Data Store.
        /// </summary>
        /// <param name="type">The name of the type whose store is remapped.</param>
        /// <param name="properties">The property renames, in the format 'oldprop1=newprop1&amp;oldprop2=newprop2'.</param>
        public RemapDDSType(string type, string properties)
        {
            _type = type;
            _properties = properties;
        }

        /// <summary>
        /// Renames the properties in the type's store definition and remaps it to the type.
        /// </summary>
        public override void Install()
        {
            var searchType = TypeResolver.GetType(_type);
            // An unresolved type, an empty store name or a missing store definition ends the step
            // silently, with no progress message.
            if (searchType != null)
            {
                var storeName = DynamicDataStoreFactory.Instance.GetStoreNameForType(searchType);
                if(!string.IsNullOrEmpty(storeName))
                {
                    var store = StoreDefinition.Get(storeName);
                    if (store != null)
                    {
                        ProgressWrapper.WriteProgress(ProgressType.Info, "Remapping DDS type: " + _type);
                        // Renames run before Remap so that stored columns already carry the new
                        // names when they are matched against the type's current properties.
                        foreach (var propertyChange in PropertyChanges)
                        {
                            store.RenameProperty(propertyChange.Key, propertyChange.Value);
                        }
                        store.Remap(searchType);
                        store.CommitChanges();
                    }
                }
            }
        }

        /// <summary>
        /// Parsed afresh on every read; a format error throws only when Install enumerates this,
        /// after the type and store lookups have already succeeded.
        /// </summary>
        private IEnumerable<KeyValuePair<string, string>> PropertyChanges
        {
            get
            {
                // A null or empty list still remaps and commits the store, so the definition is
                // brought in line with the type without any renames.
                if (string.IsNullOrEmpty(_properties))
                {
                    return Enumerable.Empty<KeyValuePair<string, string>>();
                }
                var tuples = new List<KeyValuePair<string, string>>();
                var propertyCollection = _properties.Split('&');
                foreach (var propertyString in propertyCollection)
                {
                    var changedProperty = propertyString.Split('=');
                    // A pair such as "a=b=c", or an empty segment from "a=b&&c=d" or a trailing
                    // '&', fails this check and aborts the whole upgrade.
                    if (changedProperty.Length != 2)
                    {
                        throw new ArgumentException("Format should be of type 'oldprop1=newprop1&oldprop2=newprop2'");
                    }
                    tuples.Add(new KeyValuePair<string, string>(changedProperty[0], changedProperty[1]));
                }
                return tuples;
            }
        }
    }
}
