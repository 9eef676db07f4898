// Stand-in for the Common framework: the comment and abuse-report types the gadget helpers (028) call,
// and the handler of the URI providers that give the public address of an entity (none is registered
// here, so no entity has one). Only the members called.

using System;

namespace LormeVexServer.Common
{
    public enum EntityStatus
    {
        None = 0,
        Approved = 1,
        Unchecked = 2,
        Disapproved = 3,
        Deleted = 4,
        PermanentlyDeleted = 5,
        Active = 6,
        Published = 7,
        Removed = 8
    }

    public partial interface IAuthor
    {
        string Name { get; }
    }
}

namespace LormeVexServer.Common.Comments
{
    public partial interface IComment
    {
        EntityStatus Status { get; }
        object CommentedEntity { get; }
    }
}

namespace LormeVexServer.Common.Reporting
{
    public enum ReportCaseStatus
    {
        New = 1,
        Handled = 2,
        Ignored = 3
    }

    public interface IReportCase
    {
        object ReportedEntity { get; }
    }

    public interface IReportedItemContent
    {
        /// <summary>
        /// The reported content: &lt;ReportedContent&gt;&lt;Text&gt;…&lt;/Text&gt;&lt;/ReportedContent&gt;.
        /// </summary>
        string ContentXml { get; }
    }
}

namespace LormeVexServer.Common.Uri
{
    public partial class UriProvider
    {
        /// <summary>
        /// The public address of an entity; null when it has none.
        /// </summary>
        public virtual System.Uri GetUri(object entity)
        {
            return null;
        }
    }

    public partial class UriProviderHandler
    {
        private static readonly UriProviderHandler _instance = new UriProviderHandler();
        private UriProvider _provider = new UriProvider();

        public static UriProviderHandler Instance
        {
            get { return _instance; }
        }

        public UriProvider GetUriProvider()
        {
            return _provider;
        }
    }
}
