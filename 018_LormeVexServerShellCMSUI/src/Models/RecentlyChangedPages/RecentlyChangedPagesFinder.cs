/*
 * Collects up to a requested number of distinct pages from the change log, newest first, either
 * for all users or for one user. Find fetches log entries in batches and passes each batch to
 * FilterAndToRecentlyChangedPageList, which appends to one shared result list and skips repeats,
 * missing pages and filtered pages. After each batch the query moves on from the last entry's
 * sequence number, and RemoveExtraHits trims any overshoot. The finder is exported through MEF
 * under IRecentlyChangedPagesFinder.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using LormeVexServer.BaseLibrary;
using LormeVexServer.BaseLibrary.ChangeLog;
using LormeVexServer.ChangeLog;
using LormeVexServer.Core;
using LormeVexServer.Filters;
using LormeVexServer.Shell.CMS.UI.Extensions;
using System.Web;

namespace LormeVexServer.Shell.CMS.UI.Models.RecentlyChangedPages
{
    /// <summary>
    /// Provides a list of recently changed pages.
    /// </summary>
    [Export(typeof(IRecentlyChangedPagesFinder))]
    public class RecentlyChangedPagesFinder : IRecentlyChangedPagesFinder { 

        /// <summary>
        /// Gets or sets the change log.
        /// </summary>
        /// <value>The change log.</value>
        public IChangeLog ChangeLog { get; set; }

        /// <summary>
        /// Gets or sets the page factory.
        /// </summary>
        /// <value>The page factory.</value>
        public DataFactory PageFactory { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="RecentlyChangedPagesFinder"/> class.
        /// </summary>
        public RecentlyChangedPagesFinder()
        {
            // Dependencies come from DataFactory and ClassFactory, but both properties are
            // settable, so a caller can replace them.
            PageFactory = DataFactory.Instance;
            ChangeLog = (IChangeLog)ClassFactory.CreateInstance(typeof(IChangeLog));
        }

        /// <summary>
        /// Gets a list of recently changed pages
        /// </summary>
        /// <param name="takeCount">The take count.</param>
        /// <returns>
        /// Returns a list of RecentlyChangedPage models
        /// </returns>
        public IEnumerable<RecentlyChangedPage> Find(int takeCount)
        {
            return this.Find(takeCount, null);
        }

        /// <summary>
        /// Finds the recently changed pages.
        /// </summary>
        /// <param name="takeCount">The take count.</param>
        /// <param name="userName">Name of the user.</param>
        /// <returns></returns>
        public IEnumerable<RecentlyChangedPage> Find(int takeCount, string userName)
        {
            // An empty user name returns an empty list, while null means changes by any user.
            if (userName == string.Empty)
            {
                return new List<RecentlyChangedPage>();
            }

            IList<IChangeLogItem> logItems = null;
            var queryInfo = new ChangeLogQueryInfo();
            // Each batch asks for twice the wanted count, since many entries are dropped;
            // takeCount 5 fetches 10 records at a time.
            queryInfo.MaxRecordsToReturn = takeCount * 2;
            queryInfo.Category = 1;

            if (userName != null)
            {
                queryInfo.ChangedBy = userName;
            }

            IList<RecentlyChangedPage> recentlyChangedPages = new List<RecentlyChangedPage>();

            // Stops once enough pages are collected or the log returns no more entries.
            while (recentlyChangedPages.Count < takeCount)
            {
                logItems = this.ChangeLog.GetChanges(queryInfo, ReadDirection.Forward, SortOrder.Descending);

                if (logItems == null || logItems.Count == 0)
                {
                    break;
                }

                this.FilterAndToRecentlyChangedPageList(logItems, recentlyChangedPages);
                // The next GetChanges call starts from the last sequence number seen; a repeated
                // entry for a page already listed is dropped by IsPageInList.
                queryInfo.StartSequence = logItems[logItems.Count - 1].SequenceNumber;
            }

            // A batch can overshoot; with takeCount 5 and 8 collected, the last 3 go, which are
            // the oldest because the log is read in descending order.
            this.RemoveExtraHits(recentlyChangedPages, takeCount);

            return recentlyChangedPages;
        }

        private IList<RecentlyChangedPage> FilterAndToRecentlyChangedPageList(IList<IChangeLogItem> changedPages, IList<RecentlyChangedPage> recentlyChangedPages)
        {
            PageData page = null;
            foreach (IChangeLogItem cli in changedPages)
            {
                if (cli.Action == 4 || cli.Action == 6)
                {
                    PageReference pageRef = ((ChangeLogPage)cli).PageReference;

                    // Several versions of one page yield a single entry, the first one met, which
                    // is the newest.
                    if (this.IsPageInList(recentlyChangedPages, pageRef))
                        continue;

                    try
                    {
                        page = this.PageFactory.GetPage(pageRef);
                    }
                    catch (PageNotFoundException)
                    {
                        // Pages that can no longer be loaded are skipped rather than failing the
                        // whole list.
                        continue;
                    }

                    if (new FilterAccess().ShouldFilter(page))
                        continue;

                    recentlyChangedPages.Add(NewRecentlyChangedPage(page));
                }
            }
            // Returns the same list it was given after appending to it.
            return recentlyChangedPages;
        }

        private IList<RecentlyChangedPage> RemoveExtraHits(IList<RecentlyChangedPage> recentlyChangedPages, int takeCount)
        {
            while (recentlyChangedPages.Count > takeCount)
            {
                recentlyChangedPages.RemoveAt(recentlyChangedPages.Count - 1);
            }
            return recentlyChangedPages;
        }

        private bool IsPageInList(IList<RecentlyChangedPage> recentlyChangedPages, PageReference pageRef)
        {
            foreach (var page in recentlyChangedPages)
            {
                // Stored IDs hold only the page ID, so they are parsed back and compared ignoring
                // the work ID; each check scans the whole list.
                if (PageReference.Parse(page.ID).CompareToIgnoreWorkID(pageRef))
                    return true;
            }
            return false;
        } 
 
        private RecentlyChangedPage NewRecentlyChangedPage(PageData page)
        {
            return new RecentlyChangedPage
            {
                ID = page.PageLink.ID.ToString(),
                Name = page.PageName,
                Url = GetEditUrl(page),
                Changed = page.Saved,
                ChangedBy = page.ChangedBy,
                Path = page.ToExternalUrl(),
                TypeName = page.PageTypeName,
                Status = LocalizedVersionStatus(page.Status)
            };
        }

        private static string LocalizedVersionStatus(VersionStatus versionStatus)
        {
            // Published has its own resource key; any other status uses its enum name lowercased
            // under "/versionstatus/".
            if (versionStatus == VersionStatus.Published)
                return LanguageManager.Instance.Translate("/edit/globalizationcontrol/published");
            return LanguageManager.Instance.Translate("/versionstatus/" + versionStatus.ToString().ToLower());
        }

        private static string GetEditUrl(PageData page)
        {
            return UriSupport.ResolveUrlFromUIBySettings("edit/default.aspx?id=" + page.PageLink.ToString());
        }
    }
}
