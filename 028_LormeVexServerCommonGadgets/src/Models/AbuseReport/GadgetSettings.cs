using System;

namespace LormeVexServer.Common.Gadgets.Models.AbuseReport
{
    /// <summary>
    /// The settings of one abuse report gadget.
    /// </summary>
    public class GadgetSettings
    {
        /// <summary>
        /// Gets or sets the gadget the settings belong to
        /// </summary>
        public Guid GadgetId { get; set; }

        /// <summary>
        /// Gets or sets the number of reports on a page
        /// </summary>
        public int PageSize { get; set; }
    }
}
