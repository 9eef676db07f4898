using System.Runtime.Serialization;

namespace LormeVexServer.Shell.CMS.UI.Models.RecentlyChangedPages
{
    /// <summary>
    /// Settings for gagets provider
    /// </summary>
    [DataContract]
    public class Settings
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Settings"/> class.
        /// </summary>
        public Settings()
        {
            SmallNumberOfItems = 5;
            LargeNumberOfItems = 20;
            ShowCurrentUserDefault = false;
        }

        /// <summary>
        /// Gets or sets the small number of items.
        /// </summary>
        /// <value>The small number of items.</value>
        [DataMember]
        public int SmallNumberOfItems { get; set; }

        /// <summary>
        /// Gets or sets the large number of items.
        /// </summary>
        /// <value>The large number of items.</value>
        [DataMember]
        public int LargeNumberOfItems { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to [show current user default].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [show current user default]; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        public bool ShowCurrentUserDefault { get; set; }
    }
}
