namespace LormeVexServer.Common.Gadgets.Models.Approval
{
    /// <summary>
    /// Action specified by the user
    /// </summary>
    public enum ApprovalAction
    {
        /// <summary>
        /// The user can approve a comment
        /// </summary>
        Approve = 1,
        /// <summary>
        /// The user can disapprove a comment
        /// </summary>
        Disapprove = 2,
        /// <summary>
        /// The user can mark a comment as deleted
        /// </summary>
        Delete = 3,
        /// <summary>
        /// The user can restore a comment
        /// </summary>
        Restore = 4,
        /// <summary>
        /// The user can permanently delete a comment
        /// </summary>
        PermanentDelete = 5
    }
}
