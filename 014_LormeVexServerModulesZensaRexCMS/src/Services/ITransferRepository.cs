using System;
using System.Collections.Generic;
using LormeVexServer.Modules.ZensaRex.Models;

namespace LormeVexServer.Modules.ZensaRex.CMS.Services
{
    /// <summary>
    /// The ITransferRepository interface provides methods for manipulating transfers for a site.
    /// </summary>
    public interface ITransferRepository
    {
        /// <summary>
        /// Registers that a visitor has changed page.
        /// </summary>
        /// <param name="hit">The visit to register</param>
        void AddTransfer(VisitorMessageData hit);

        /// <summary>
        /// Returns all visits done between from and to date
        /// </summary>
        IList<VisitorMessageData> GetVisits(DateTime from, DateTime to);

        /// <summary>
        /// Loads today's transfers of a website.
        /// </summary>
        /// <returns>A list of the transfers registered today.</returns>
        IList<Transfer> GetAllTransfers();

        /// <summary>
        /// Loads highways using site statistics.
        /// </summary>
        /// <returns>The most popular transfers for this site today.</returns>
        IList<Transfer> GetHighways();

        /// <summary>
        /// Loads recent visitors from the database.
        /// </summary>
        /// <returns>A list of recent visits.</returns>
        IList<VisitorMessageData> GetRecentUsers();

        /// <summary>
        /// Loads current site statistics from the database.
        /// </summary>
        SiteStatistics GetStatistics();
    }
}
