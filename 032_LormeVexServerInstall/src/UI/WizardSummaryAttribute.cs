using System;

namespace LormeVexServer.Install.UI
{
    /// <summary>
    /// Denotes a property that should be displayed in the wizard summary page
    /// </summary>
    /// <remarks>It's recommended that you resource-enable the strings in your application.</remarks>
    [AttributeUsage(AttributeTargets.Class)]
    public class WizardSummaryAttribute : Attribute
    {
        /// <summary>
        /// The class type of the resource container to use when accessing the resx file for string-translation
        /// </summary>
        /// <remarks>Example: typeof(Resources)</remarks>
        public Type ResourcesClass { get; set; }

        /// <summary>
        /// Specifies the resx key that gets the summary page title
        /// </summary>
        public string TitleResourceId { get; set; }
    }
}
