using System;

namespace LormeVexServer.Install.UI
{
    /// <summary>
    /// Denotes a property that should be displayed in the wizard summary page
    /// </summary>
    /// <remarks>It's recommended that you resource-enable the strings in your application.</remarks>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class WizardSummaryItemAttribute : Attribute
    {
        /// <summary>
        /// Gets or sets the resx key which specifies the item's name
        /// </summary>
        public string DescriptionResourceId { get; set; }

        /// <summary>
        /// Gets or sets the resx key which specifies the category this item should belong to
        /// </summary>
        public string CategoryResourceId { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether or not the item should be masked in the UI
        /// </summary>
        public bool MaskInput { get; set; }

        /// <summary>
        /// Gets or sets the importance of the item
        /// </summary>
        /// <remarks>Importance affects the items' ForeColor when displayed on screen</remarks>
        public Importance Importance { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether or not the item should be omitted 
        /// if the Value is null or empty string.
        /// </summary>
        public bool HideIfEmpty { get; set; }
    }
}
