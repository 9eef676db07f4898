/*
 * Contract for changing a report case's status, with a bool result.
 */
using LormeVexServer.Common.Reporting;

namespace LormeVexServer.Common.Gadgets.Models.AbuseReport
{
    public interface IReportCaseHandler
    {
        bool SetItemStatus(IReportCase item, ReportCaseStatus status);
    }
}
