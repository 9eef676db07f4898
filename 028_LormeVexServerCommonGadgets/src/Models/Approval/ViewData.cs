using System;
using System.Collections.Generic;
using LormeVexServer.Common.Comments;
using LormeVexServer.Common.Gadgets.Models.Shared;
using LormeVexServer.Common.Sorting;

namespace LormeVexServer.Common.Gadgets.Models.Approval
{
    /// <summary>
    /// What the comment approval view shows and posts back: the page of comments, the status filter,
    /// the sorting and the actions on the selected comments.
    /// </summary>
    public class ViewData
    {
        /// <summary>
        /// Gets or sets the gadget shown
        /// </summary>
        public Guid GadgetId { get; set; }

        /// <summary>
        /// Gets or sets the paging of the comments
        /// </summary>
        public Paging Paging { get; set; }

        /// <summary>
        /// Gets or sets the status whose comments are shown
        /// </summary>
        public EntityStatus SelectedStatus { get; set; }

        /// <summary>
        /// Gets or sets the status filters with their counts
        /// </summary>
        public List<StatusFilterItem<EntityStatus>> StatusFilters { get; set; }

        /// <summary>
        /// Gets or sets the direction the comments are sorted in
        /// </summary>
        public SortingDirection SortDirection { get; set; }

        /// <summary>
        /// Gets or sets the comments of the current page
        /// </summary>
        public List<ListItem<IComment>> Items { get; set; }

        /// <summary>
        /// Gets or sets the actions on the selected comments
        /// </summary>
        public List<ActionButton<ApprovalAction>> Buttons { get; set; }
    }
}
