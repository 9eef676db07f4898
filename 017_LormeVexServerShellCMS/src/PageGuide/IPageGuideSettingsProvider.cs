using System.Collections.Generic;
using LormeVexServer.Core;

namespace LormeVexServer.Shell.CMS.PageGuide
{
    /// <summary>
    /// Interface which enables retrieval of <see cref="PageGuideSettings"/> object.
    /// </summary>
    public interface IPageGuideSettingsProvider
    {
        /// <summary>
        /// Gets the guide settings and returns weather retrieval was possible or not.
        /// </summary>
        /// <param name="guideName">Name of the guide</param>
        /// <param name="settings">The <see cref="PageGuideSettings"/> for the guide</param>
        /// <returns></returns>
        bool TryLoad(string guideName, out PageGuideSettings settings);

        /// <summary>
        /// Lists all existing tours.
        /// </summary>
        /// <returns></returns>
        IList<PageGuideSettings> ListGuides();
    }   
}
