using System.Collections.Generic;
using LormeVexServer.Common.Comments;
using LormeVexServer.Common.Gadgets.Models.Shared;

namespace LormeVexServer.Common.Gadgets.Models.Approval
{
    /// <summary>
    /// Data access for the comment approval view. The data manager uses it to page comments by
    /// status, to change or delete them, and to supply the per-status counts for the filter list.
    /// DeleteItem and SetItemStatus return false when the change did not succeed.
    /// </summary>
    public interface IApprovalItemHandler
    {
        /// <summary>
        /// Deletes the comment
        /// </summary>
        /// <param name="approvalItem">The approval item, such as a comment, to handle</param>
        /// <returns>True if delete succeeded</returns>
        bool DeleteItem(ListItem<IComment> approvalItem);

        /// <summary>
        /// Sets the status of a comment
        /// </summary>
        /// <param name="approvalItem">The approval item, such as a comment, to handle</param>
        /// <param name="status">Status to set</param>
        /// <returns>True if update succeeded</returns>
        bool SetItemStatus(ListItem<IComment> approvalItem, EntityStatus status);

        /// <summary>
        /// Retrieves items to be displayed for approval
        /// </summary>
        /// <param name="pageIndex">The index of the page to retrieve</param>
        /// <param name="pageSize">The number of items to retrieve</param>
        /// <param name="status">The status that the items should have</param>
        /// <returns>List of items to be displayed</returns>
        List<ListItem<IComment>> GetItems(int pageIndex, int pageSize, EntityStatus status);

        /// <summary>
        /// Retrieves the count for each item status type.
        /// </summary>
        /// <returns>The item count by status</returns>
        List<StatusFilterItem<EntityStatus>> GetItemCountByStatus();
    }
}
