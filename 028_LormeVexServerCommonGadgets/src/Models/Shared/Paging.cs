using System;
using System.Collections.Generic;

namespace LormeVexServer.Common.Gadgets.Models.Shared
{
    /// <summary>
    /// Paging information of a list: the current page, the page numbers to show and the range of items shown.
    /// </summary>
    public class Paging
    {
        /// <summary>
        /// Creates the paging of a list.
        /// </summary>
        /// <param name="pageNumber">The current page, starting at 1</param>
        /// <param name="pageSize">The number of items on a page</param>
        /// <param name="totalItemsCount">The number of items in the list</param>
        public Paging(int pageNumber, int pageSize, int totalItemsCount)
        {
            TotalItemsCount = totalItemsCount;
            TotalPagesCount = pageSize > 0 ? (totalItemsCount + pageSize - 1) / pageSize : 0;
            PageNumber = Math.Max(1, Math.Min(pageNumber, TotalPagesCount));
            MinIndexOfItem = totalItemsCount == 0 ? 0 : (PageNumber - 1) * pageSize + 1;
            MaxIndexOfItem = Math.Min(PageNumber * pageSize, totalItemsCount);
            Pages = GetPages();
        }

        /// <summary>
        /// Gets the current page, starting at 1
        /// </summary>
        public int PageNumber { get; private set; }

        /// <summary>
        /// Gets the number of pages
        /// </summary>
        public int TotalPagesCount { get; private set; }

        /// <summary>
        /// Gets the number of items in the list
        /// </summary>
        public int TotalItemsCount { get; private set; }

        /// <summary>
        /// Gets the index of the first item shown, starting at 1
        /// </summary>
        public int MinIndexOfItem { get; private set; }

        /// <summary>
        /// Gets the index of the last item shown
        /// </summary>
        public int MaxIndexOfItem { get; private set; }

        /// <summary>
        /// Gets the page numbers to show: the first and last page and those next to the current one,
        /// with 0 in place of each run of pages left out, e.g. 1, 0, 4, 5, 6, 0, 9 on page 5 of 9.
        /// </summary>
        public IList<int> Pages { get; private set; }

        private IList<int> GetPages()
        {
            var pages = new List<int>();
            for (int i = 1; i <= TotalPagesCount; i++)
            {
                if (i == 1 || i == TotalPagesCount || Math.Abs(i - PageNumber) <= 1)
                {
                    pages.Add(i);
                }
                else if (pages[pages.Count - 1] != 0)
                {
                    pages.Add(0);
                }
            }
            return pages;
        }
    }
}
