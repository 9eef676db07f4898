using System.Collections.Generic;
using System.Linq;

namespace LormeVexServer.Install.MetaData
{
    /// <summary>
    /// Represents a product as it is installed on the computer
    /// </summary>
    public class InstalledProduct
    {
        /// <summary>
        /// Versions is stored as given, not copied, so later changes to that list show through this
        /// product.
        /// </summary>
        public InstalledProduct(string name, string displayName, IList<InstalledVersion> versions)
        {
            this.DisplayName = displayName;
            this.Name = name;
            this.Versions = versions;
        }

        /// <summary>
        /// A human readable display name for this product, something
        /// good to show in the UI.
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// An internal name for this product. Typically "CMS", "Commerce" etc..
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// A list of all versions of this INSTALLED product.
        /// </summary>
        public IList<InstalledVersion> Versions { get; set; }
        
        public override string ToString()
        {
            return Name + ": " + string.Join(", ", Versions.Select(v => v.Version.ToString()).ToArray());
        }
    }
}
