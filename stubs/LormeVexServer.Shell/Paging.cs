// Stand-in for the Shell's paging: the pager a report binds from the request, the page of items it
// shows, and SelectRange, which takes one page out of a sequence.

using System.Collections.Generic;
using System.Linq;

namespace LormeVexServer.Shell
{
    /// <summary>
    /// Which page a list shows; bound from the request's "PageNumber" and "PageSize".
    /// </summary>
    public class Pager
    {
        public Pager()
        {
            PageNumber = 1;
            PageSize = 20;
        }

        public int PageNumber { get; set; }
        public int PageSize { get; set; }
        public int TotalItemsCount { get; set; }

        public int SkipCount
        {
            get { return (PageNumber - 1) * PageSize; }
        }

        public int PageCount
        {
            get { return PageSize > 0 ? (TotalItemsCount + PageSize - 1) / PageSize : 0; }
        }
    }

    /// <summary>
    /// One page of items and the pager that chose it.
    /// </summary>
    public class Pageable<T>
    {
        public Pager Pages { get; set; }
        public IEnumerable<T> Items { get; set; }
    }
}

namespace LormeVexServer.Shell.Extensions
{
    public static class EnumerableExtensions
    {
        public static IEnumerable<T> SelectRange<T>(this IEnumerable<T> source, int skipCount, int takeCount)
        {
            return source.Skip(skipCount).Take(takeCount);
        }
    }
}
