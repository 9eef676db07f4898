using System;

namespace LormeVexServer.Install.Wizard
{
    /// <summary>
    /// Defines an input item for a wizard summary.
    /// </summary>
    [AttributeUsageAttribute(AttributeTargets.Property | AttributeTargets.Field)]
    public class WizardSummaryItemAttribute : Attribute
    {
        /// <summary>
        /// Gets or sets the resource ID for a string providing the item descirption.
        /// </summary>
        public string DescriptionResourceId { get; set; }

        /// <summary>
        /// Gets or sets the resource ID for a string providing the category in which the item should be shown.
        /// </summary>
        public string CategoryResourceId { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the input should be masked (typically used for sensitive userinput).
        /// </summary>
        public bool MaskInput { get; set; }
    }
}
