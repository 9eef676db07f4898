using LormeVexServer.Common;
using LormeVexServer.Common.Attributes;
using LormeVexServer.Common.Cache;
using LormeVexServer.Common.Categories;
using LormeVexServer.Common.Comments;
using LormeVexServer.Common.Logging;
using LormeVexServer.Common.Rating;
using LormeVexServer.Common.Reporting;
using LormeVexServer.Common.Tags;
using LormeVexServer.Common.Visits;

namespace LormeVexServer.Community.Moblog
{
    /// <summary>
    /// Entity definition
    /// </summary>
    [EntityTypeOverride(typeof(IMessage))]
    public interface IMessage : IFrameworkEntity, IAttributeExtendableEntity, ITaggableEntity, ICategorizableEntity, IRatableEntity, IReportableEntity, ILoggableEntity, IVisitableEntity, ICommentableEntity
    {
        /// <summary>
        /// Gets the references code.
        /// </summary>
        /// <value>The code.</value>
        string ShortCode { get; }

        /// <summary>
        /// Gets the media code.
        /// </summary>
        /// <value>The code.</value>
        string MediaCode { get; }

        /// <summary>
        /// Gets the recipients.
        /// </summary>
        /// <value>The recipients.</value>
        MessageRecipientCollection Recipients { get; }

        /// <summary>
        /// Gets the sender.
        /// </summary>
        /// <value>The sender.</value>
        MessageRecipient Sender { get; }
    }
}
