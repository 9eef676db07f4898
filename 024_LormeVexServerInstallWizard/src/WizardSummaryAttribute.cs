using System;

namespace LormeVexServer.Install.Wizard
{
    /// <summary>
    /// Defines Summary data for a WizardBase subclass.
    /// </summary>
    [AttributeUsageAttribute(AttributeTargets.Class)]
    public class WizardSummaryAttribute : Attribute
    {
        /// <summary>
        /// Gets or sets the class providing resources used to create the wizard summary.
        /// </summary>
        public Type ResourcesClass { get; set; }

        /// <summary>
        /// Gets or sets the resource ID for a string providing the wizard summary title.
        /// </summary>
        public string TitleResourceId { get; set; }
    }
}
