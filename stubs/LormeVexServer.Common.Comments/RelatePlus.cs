// Stand-in for the Common framework: what the RelatePlus templates (019) call of the author, comment
// and URI-provider types beyond the rest of this file's folder: an author's status, a comment's
// header, body, author and date, and URI providers made by type name (the configured feed URI
// provider) with the site's address as their base.

using System;
using System.Collections.Generic;
using System.Web;

namespace LormeVexServer.Common
{
    public partial interface IAuthor
    {
        EntityStatus Status { get; }
    }
}

namespace LormeVexServer.Common.Comments
{
    public partial interface IComment
    {
        int ID { get; }
        IAuthor Author { get; }
        string Header { get; }
        string Body { get; }
        DateTime Created { get; }
    }
}

namespace LormeVexServer.Common.Uri
{
    public partial class UriProvider
    {
        /// <summary>
        /// The address of the site the provider's URIs lie on: the current request's site root.
        /// </summary>
        public virtual System.Uri BaseUri
        {
            get
            {
                HttpContext context = HttpContext.Current;
                return context == null ? new System.Uri("http://localhost/") : new System.Uri(context.Request.Url.GetLeftPart(UriPartial.Authority) + context.Request.ApplicationPath.TrimEnd('/') + "/");
            }
        }
    }

    public partial class UriProviderHandler
    {
        private readonly Dictionary<string, UriProvider> _providers = new Dictionary<string, UriProvider>();

        /// <summary>
        /// The provider of the type named ("Type, Assembly"), made once.
        /// </summary>
        public UriProvider GetUriProvider(string providerTypeName)
        {
            lock (_providers)
            {
                UriProvider provider;
                if (!_providers.TryGetValue(providerTypeName, out provider))
                {
                    provider = (UriProvider)Activator.CreateInstance(Type.GetType(providerTypeName, true));
                    _providers.Add(providerTypeName, provider);
                }
                return provider;
            }
        }
    }
}
