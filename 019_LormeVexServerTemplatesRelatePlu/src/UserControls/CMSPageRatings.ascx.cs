/*
 * Shows a star rating for the current CMS page and stores the signed-in user's vote. The page's
 * CMSPageEntity is looked up by page guid, language and work page id, and it is created and added
 * on first access if none exists, so reading CurrentEntity can write to the store. OnLoad hides
 * the control unless it is enabled, a Dynamic Data Store provider exists for the entity type, a
 * user is signed in and that user did not create the page. DataBind shows the user's existing
 * rating. A rating change stores a new Rating, rebinds and raises OnPageRated.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using LormeVexServer.Templates.RelatePlus.UserControls.Base;
using UserControlBase = LormeVexServer.Templates.RelatePlus.UserControls.Base.UserControlBase;
using LormeVexServer.Templates.RelatePlus.WebControls;
using AjaxControlToolkit;
using System.Web.UI.WebControls.WebParts;
using LormeVexServer.Common;
using LormeVexServer.Common.Rating;
using LormeVexServer.Sample.DynamicDataStoreEntity;
using LormeVexServer.Core;
using LormeVexServer.Data.Dynamic;
using LormeVexServer.Data;
using LormeVexServer.Data.Entity;
using LormeVexServer.Common.Security;
using System.Data.SqlClient;

namespace LormeVexServer.Templates.RelatePlus.UserControls
{
    public partial class CMSPageEntityRatings : UserControlBase
    {

        #region Private fields
        
        /// <summary>
        /// Static, so the provider check runs once per application domain and is shared by every
        /// instance; the setter changes it for all of them.
        /// </summary>
        private static bool? _isCMSPageEntitySupported;
        CMSPageEntity _currentEntity;
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the current CMSPageEntity.
        /// </summary>
        /// <value>The current entity.</value>
        public CMSPageEntity CurrentEntity
        {
            set { _currentEntity = value; }
            get
            {
                if (_currentEntity == null)
                {
                    // The entity is keyed by the page guid, language and work page id together, so
                    // each combination has its own entity and its own ratings.
                    _currentEntity = CMSPageEntityHandler.Instance.GetEntity(CurrentPage.PageGuid, CurrentPage.LanguageID, CurrentPage.WorkPageID);

                    if (_currentEntity == null)
                    {
                        _currentEntity = new CMSPageEntity(CurrentPage.PageGuid, CurrentPage.LanguageID,
                                                                       CurrentPage.WorkPageID);
                        // AddEntity's return value replaces the local object, so later reads use
                        // the instance the handler returned.
                        _currentEntity = CMSPageEntityHandler.Instance.AddEntity(_currentEntity);
                    }
                    return _currentEntity;
                }
                return _currentEntity;
            }
        }


        /// <summary>
        /// Gets a value indicating whether the Dynamic Data Store is supported for for CMSPageEntity.
        /// </summary>
        /// <value>
        /// <c>true</c> if the Dynamic Data Store is supported; otherwise, <c>false</c>.
        /// </value>
        private bool IsCMSPageEntitySupported
        {
            get
            {
                if (!_isCMSPageEntitySupported.HasValue)
                {
                    // A missing provider for CMSPageEntity means ratings cannot be stored; the
                    // result is cached in the static field.
                    _isCMSPageEntitySupported = (EntityProviderHandler.Instance.GetEntityProvider(typeof (CMSPageEntity)) != null);
                }
                return _isCMSPageEntitySupported.Value;
            }
            set { _isCMSPageEntitySupported = value; }
        }


        /// <summary>
        /// Checks if the current user is the creator of the current page.
        /// </summary>
        /// <returns>True if the current user is the page creator otherwise false.</returns>
        private bool IsCurrentUserPageCreator
        {
            get
            {
                // The creator is matched by the user name in CreatedBy; if no user has that name,
                // or nobody is signed in, the current user is not treated as the creator.
                IUser pageCreator = SecurityHandler.Instance.GetUserByUserName(CurrentPage.CreatedBy);

                if (pageCreator != null && CurrentUser != null)
                {
                    if (!CurrentUser.Equals(pageCreator))
                        return false;
                    else
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// An auto-property bool defaults to false, so the control stays hidden unless the host
        /// sets Enabled.
        /// </summary>
        public bool Enabled { get; set; }

        #endregion

        #region Protected Methods

      
		protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Set visibility of rating control depending on user (anonymous, page creator etc) and permissions
            Visible = Enabled && IsCMSPageEntitySupported && CurrentUser != null && !IsCurrentUserPageCreator;
        }

        public override void DataBind()
        {
            if (CurrentUser != null)
            {
                var currentRating = RatingHandler.Instance.GetRating(CurrentEntity, new UserAuthor(CurrentUser));
                if (currentRating != null)
                {
                    // RatingValue is cast to int, which drops any fraction, e.g. a stored 3.7
                    // shows as 3 stars; with no stored rating the control shows 0.
                    pageRating.CurrentRating = (int) currentRating.RatingValue;
                }
                else
                {
                    pageRating.CurrentRating = 0;
                }

            }
        }

        protected void pageRating_Changed(object sender, RatingEventArgs e)
        {
            if (CurrentUser != null)
            {

                // e.Value is converted to double for the stored rating; reading CurrentEntity here
                // creates the entity if it does not exist yet.
                Common.Rating.Rating rating = new Common.Rating.Rating(CurrentEntity, new UserAuthor(CurrentUser), (Convert.ToDouble(e.Value)));
                RatingHandler.Instance.Rate(rating);
                // Rebinding reads the rating back from the handler, so the control shows the value
                // that was stored, truncated as in DataBind.
                DataBind();

                if (OnPageRated != null)
                {
                    // The sender passed is the string "Article", and the event arguments carry the
                    // page guid as text together with the entity.
                    OnPageRated("Article", new LormeVexServerCommonEventArgs(CurrentEntity.PageGuid.ToString(), "pageRating_Changed", CurrentEntity));
                }
            }
        }
        #endregion

        #region Public Events
        public event LormeVexServerCommonEventHandler OnPageRated;

        #endregion
    }


}
