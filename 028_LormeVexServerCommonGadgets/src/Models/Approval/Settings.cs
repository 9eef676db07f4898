using System;

namespace LormeVexServer.Common.Gadgets.Models.Approval
{
    /// <summary>
    /// The settings of one comment approval gadget.
    /// </summary>
    public class Settings
    {
        /// <summary>
        /// Gets or sets the gadget the settings belong to
        /// </summary>
        public Guid GadgetId { get; set; }

        /// <summary>
        /// Gets or sets the number of comments on a page
        /// </summary>
        public int PageSize { get; set; }
    }
}
