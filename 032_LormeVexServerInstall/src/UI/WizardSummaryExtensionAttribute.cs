using System;

namespace LormeVexServer.Install.UI
{
    /// <summary>
    /// Decorates a field or property which is a container on which Wizard-decorated sub-elements can be found
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class WizardSummaryExtensionAttribute : Attribute
    {
        /// <summary>
        /// Default constructor
        /// </summary>
         public WizardSummaryExtensionAttribute()
         { }
    }
}
