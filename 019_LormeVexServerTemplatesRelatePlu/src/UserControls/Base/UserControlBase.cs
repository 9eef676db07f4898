/*
 * Gives user controls what their page knows by casting Page to the templates' PageBase and
 * forwarding to it, so these controls work only on pages derived from it. DisplayUser is the one
 * piece of state of its own: a user set on the control is kept by id in view state and looked up
 * again after a post-back. When no user is set, the page's displayed user is used. Texts come from
 * the language manager and pages from the data factory.
 */
using System;
using System.Web.UI;
using LormeVexServer.Common;
using LormeVexServer.Common.Security;
using LormeVexServer.Core;
using LormeVexServer.Templates.RelatePlus.Pages.Base;

namespace LormeVexServer.Templates.RelatePlus.UserControls.Base
{
    /// <summary>
    /// Base of the templates' user controls: what the page knows (the CMS page, the current and the
    /// displayed user, the rights checks) and the texts.
    /// </summary>
    public class UserControlBase : UserControl
    {
        /// <summary>
        /// Caches the set user for the current request; after a post-back it starts as null and is
        /// refilled from the view-state id.
        /// </summary>
        private IUser _displayUser;

        protected Pages.Base.PageBase PageBase
        {
            // A direct cast: on a page not derived from the templates' PageBase it throws
            // InvalidCastException.
            get { return (Pages.Base.PageBase)Page; }
        }

        public PageData CurrentPage
        {
            get { return PageBase.CurrentPage; }
        }

        public IUser CurrentUser
        {
            get { return PageBase.CurrentUser; }
        }

        /// <summary>
        /// The user the control shows: the one set (kept across post-backs), else the page's.
        /// </summary>
        public virtual IUser DisplayUser
        {
            get
            {
                // Only the id survives a post-back, so the user is fetched once per request; if
                // that lookup yields null, the page's displayed user is returned instead.
                if (_displayUser == null && ViewState["displayUserId"] != null)
                    _displayUser = Pages.Base.PageBase.DefaultSecurity.GetUser((int)ViewState["displayUserId"]);
                return _displayUser ?? PageBase.DisplayUser;
            }
            set
            {
                _displayUser = value;
                // Setting null removes the stored id, so the control again follows the page's
                // displayed user.
                ViewState["displayUserId"] = value == null ? (object)null : value.ID;
            }
        }

        public bool IsAdminOrModerator
        {
            get { return PageBase.IsAdminOrModerator; }
        }

        public bool IsCurrentUserAdminOrOwner(IAuthor author)
        {
            return PageBase.IsCurrentUserAdminOrOwner(author);
        }

        public bool IsCurrentUserAdminOrOwner(IUser user)
        {
            return PageBase.IsCurrentUserAdminOrOwner(user);
        }

        public string Translate(string key)
        {
            return LanguageManager.Instance.Translate(key);
        }

        public string GetErrorMessage(string key)
        {
            // Error messages are ordinary translated texts looked up by key.
            return Translate(key);
        }

        public PageData GetPage(PageReference pageLink)
        {
            return DataFactory.Instance.GetPage(pageLink);
        }

        public PageData GetPage(ContentReference contentLink)
        {
            return DataFactory.Instance.GetPage(contentLink.ToPageReference());
        }
    }
}
