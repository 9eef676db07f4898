using System;
using System.Linq;
using System.Web;
using LormeVexServer.Common;
using LormeVexServer.Common.Security;
using LormeVexServer.Community;
using LormeVexServer.Core;
using LormeVexServer.Templates.RelatePlus.Utils;

namespace LormeVexServer.Templates.RelatePlus.Pages.Base
{
    /// <summary>
    /// Base of the templates' pages: the CMS page shown (the query string's id), the current user and
    /// the user the page is about (the query string's userId, else the current user), the rights
    /// checks, the redirects for errors, and the pages of the site the templates link to (found by
    /// their page type).
    /// </summary>
    public class PageBase : LormeVexServer.PageBase
    {
        private PageData _currentPage;
        private IUser _currentUser;
        private IUser _displayUser;
        private bool _displayUserRead;

        #region Pages

        public virtual PageData CurrentPage
        {
            get
            {
                if (_currentPage == null)
                {
                    _currentPage = DataFactory.Instance.GetPage(CurrentPageLink);
                }
                return _currentPage;
            }
        }

        /// <summary>
        /// The first page of the page type (by name), or null.
        /// </summary>
        public static PageData GetPageOfType(string pageTypeName)
        {
            return DataFactory.Instance.GetPagesOfType(pageTypeName).FirstOrDefault();
        }

        public static PageData StartPage
        {
            get { return DataFactory.Instance.GetPage(ContentReference.StartPage.ToPageReference()); }
        }

        public static PageData MyPage
        {
            get { return GetPageOfType("MyPage"); }
        }

        public static PageData MyBlogPage
        {
            get { return GetPageOfType("MyBlog"); }
        }

        public PageData ImageGalleriesPage
        {
            get { return GetPageOfType("ImageGalleries"); }
        }

        public PageData VideoGalleryPage
        {
            get { return GetPageOfType("VideoGallery"); }
        }

        /// <summary>
        /// The address of the search page for the (encoded) search text.
        /// </summary>
        public string GetSearchPageUrl(string key)
        {
            return UriSupport.AddQueryString(GetPageOfType("Search").LinkURL, "q", key);
        }

        #endregion

        #region Users

        public static ISecurityHandler DefaultSecurity
        {
            get { return CommunitySystem.CurrentContext.DefaultSecurity; }
        }

        public IUser CurrentUser
        {
            get
            {
                if (_currentUser == null)
                {
                    _currentUser = DefaultSecurity.CurrentUser;
                }
                return _currentUser;
            }
        }

        public IUser DisplayUser
        {
            get
            {
                if (!_displayUserRead)
                {
                    int userId;
                    _displayUser = int.TryParse(Request.QueryString["userId"], out userId) ? DefaultSecurity.GetUser(userId) : CurrentUser;
                    _displayUserRead = true;
                }
                return _displayUser;
            }
        }

        public bool IsAdminOrModerator
        {
            get { return CurrentUser.IsAdminOrModerator(); }
        }

        public bool IsCurrentUserAdminOrOwner(IAuthor author)
        {
            return IsAdminOrModerator || IsLoggedInUser(author);
        }

        public bool IsCurrentUserAdminOrOwner(IUser user)
        {
            return IsAdminOrModerator || IsLoggedInUser(user);
        }

        public bool IsLoggedInUser(IAuthor author)
        {
            return CurrentUser != null && CurrentUser.CompareUserId(author);
        }

        public bool IsLoggedInUser(IUser user)
        {
            return CurrentUser != null && user != null && CurrentUser.ID == user.ID;
        }

        #endregion

        #region Texts and redirects

        /// <summary>
        /// A page asked for about a member (userId) who does not exist gets the general error page.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            if (Request.QueryString["userId"] != null && DisplayUser == null)
            {
                GeneralErrorRedirect();
            }
            base.OnLoad(e);
        }

        public string Translate(string key)
        {
            return LanguageManager.Instance.Translate(key);
        }

        public string CustomTitle
        {
            set { Title = value; }
        }

        /// <summary>
        /// Sends a visitor to the start page to log in; a logged-in user to the access denied page.
        /// </summary>
        public void AccessViolationRedirect()
        {
            if (CurrentUser == null)
                AccessViolationRedirect(Request.Url);
            else
                Response.Redirect("~/Error.aspx?reason=accessdenied");
        }

        /// <summary>
        /// Sends the visitor to the start page to log in, and then back to the address.
        /// </summary>
        public void AccessViolationRedirect(Uri returnUrl)
        {
            Response.Redirect(UriSupport.AddQueryString(StartPage.LinkURL, "returnUrl", returnUrl.PathAndQuery));
        }

        public void GeneralErrorRedirect()
        {
            Response.Redirect("~/Error.aspx?reason=error");
        }

        public void MemberDeletedRedirect()
        {
            Response.Redirect("~/Error.aspx?reason=memberdeleted");
        }

        #endregion
    }
}
