using System.Collections.Generic;
using LormeVexServer.Common.Gadgets.Models.Shared;

namespace LormeVexServer.Common.Gadgets.Models.Approval
{
    /// <summary>
    /// Provides all methods for getting and storing view data
    /// </summary>
    public interface IDataManager
    {
        /// <summary>
        /// Updates the <see cref="ViewData"/> with paging, filtering, sorting and ordering informations and loads the items for the current page.
        /// </summary>
        /// <param name="settings">Contains information about view's settings</param>
        /// <param name="viewData">A data object holding all information which the approval view needs to fetch and store the data</param>
        ViewData GetViewData(Settings settings, ViewData viewData);

        /// <summary>
        /// Updates the status on the selected items.
        /// </summary>
        /// <param name="viewData">View data</param>
        /// <param name="action">The action specified by the user</param>
        void UpdateStatus(ViewData viewData, ApprovalAction action);

        ///<summary>
        ///Updates current Settings
        ///</summary>
        ///<param name="viewData">View data</param>
        ///<param name="settings">Gadget user settings</param>
        ///<returns>True if settings are updated, false if otherwise</returns>
        bool UpdateSettings(ViewData viewData, Settings settings);

        /// <summary>
        /// Gets buttons from available actions for the currenct item status.
        /// </summary>
        /// <param name="status">The item status</param>
        List<ActionButton<ApprovalAction>> GetApprovalButtons(EntityStatus status);

    }
}
