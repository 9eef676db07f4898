using System.Collections.Generic;
using LormeVexServer.Core;
using LormeVexServer.Modules.ZensaRex.Models;

namespace LormeVexServer.Modules.ZensaRex.CMS.Services
{
    public interface IPageRepository
    {
        /// <summary>
        /// Gives null for IDs of zero or less and for pages the user cannot read.
        /// </summary>
        Node GetPage(int pageLinkID);

        /// <summary>
        /// Retrieve the (sub-)pages of a certain page.
        /// </summary>
        /// <param name="parentId">ID of the parent page</param>
        IList<Node> GetChildren(int parentId);
    }
}
