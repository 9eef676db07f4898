/*
 * Holds one row of the broken links report as display-ready strings; both dates are nullable so a
 * row can lack a broken-since or last-checked time.
 */
using System;

namespace LormeVexServer.Shell.CMS.Reports.BrokenLinks
{
    /// <summary>
    /// View data model for broken links report.
    /// </summary>
    public class LinkViewData
    {
        public string PageName { get; set; }
        public string EditUrl { get; set; }
        public string ToolTip { get; set; }
        public DateTime? BrokenSince { get; set; }
        public DateTime? LastChecked { get; set; }
        public string ReferredUrl { get; set; }
        public string StatusText { get; set; }
    }
}
