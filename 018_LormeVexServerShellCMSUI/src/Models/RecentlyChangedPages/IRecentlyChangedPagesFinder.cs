using System.Collections.Generic;

namespace LormeVexServer.Shell.CMS.UI.Models.RecentlyChangedPages
{
    /// <summary>
    /// IRecentlyChangedPagesFinder interface
    /// </summary>
    public interface IRecentlyChangedPagesFinder
    {
        /// <summary>
        /// Gets a list of recently changed pages
        /// </summary>
        /// <param name="takeCount">The take count.</param>
        /// <param name="userName">The user name; if specified only pages changed by this user are returned, if null all pages are returned</param>
        /// <returns>Recently pages list</returns>
        IEnumerable<RecentlyChangedPage> Find(int takeCount, string userName);

        /// <summary>
        /// Gets a list of recently changed pages
        /// </summary>
        /// <param name="takeCount">The take count.</param>
        /// <returns>Recently pages list</returns>
        IEnumerable<RecentlyChangedPage> Find(int takeCount);
    }
}
