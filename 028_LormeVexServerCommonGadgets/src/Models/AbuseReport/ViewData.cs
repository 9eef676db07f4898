using System;
using System.Collections.Generic;
using LormeVexServer.Common.Gadgets.Models.Shared;
using LormeVexServer.Common.Reporting;

namespace LormeVexServer.Common.Gadgets.Models.AbuseReport
{
    /// <summary>
    /// What the abuse report view shows and posts back: the page of report cases, the status filter
    /// and the actions on the selected cases.
    /// </summary>
    public class ViewData
    {
        /// <summary>
        /// Gets or sets the gadget shown
        /// </summary>
        public Guid GadgetId { get; set; }

        /// <summary>
        /// Gets or sets the paging of the report cases
        /// </summary>
        public Paging Paging { get; set; }

        /// <summary>
        /// Gets or sets the status whose report cases are shown
        /// </summary>
        public ReportCaseStatus SelectedStatus { get; set; }

        /// <summary>
        /// Gets or sets the status filters with their counts
        /// </summary>
        public List<StatusFilterItem<ReportCaseStatus>> StatusFilters { get; set; }

        /// <summary>
        /// Gets or sets the report cases of the current page
        /// </summary>
        public List<ListItem<IReportCase>> Items { get; set; }

        /// <summary>
        /// Gets or sets the actions on the selected report cases
        /// </summary>
        public List<ActionButton<AbuseHandlingAction>> Buttons { get; set; }
    }
}
