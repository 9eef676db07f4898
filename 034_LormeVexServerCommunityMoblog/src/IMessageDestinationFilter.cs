using System;
using LormeVexServer.Common;
using LormeVexServer.Common.Cache;

namespace LormeVexServer.Community.Moblog
{
    /// <summary>
    /// Defines a message destination filter.
    /// </summary>
    public interface IMessageDestinationFilter : ICacheable, LormeVexServer.Common.Cache.ICloneable, System.ICloneable
    {
        /// <summary>
        /// Gets the ID
        /// </summary>
        /// <value>The ID.</value>
        int ID { get; }

        /// <summary>
        /// Gets or sets the short code.
        /// </summary>
        /// <value>The short code.</value>
        string ShortCode { get; set; }

        /// <summary>
        /// Gets or sets the media code.
        /// </summary>
        /// <value>The media code.</value>
        string MediaCode { get; set; }

        /// <summary>
        /// Gets or sets the site.
        /// </summary>
        /// <value>The site.</value>
        ISite Site { get; set; }

        /// <summary>
        /// Determines whether the specified message match the filter.
        /// </summary>
        /// <param name="message">The messsage.</param>
        /// <returns>
        /// 	<c>true</c> if it match; otherwise, <c>false</c>.
        /// </returns>
        bool Match(IMessage message);
    }
}
