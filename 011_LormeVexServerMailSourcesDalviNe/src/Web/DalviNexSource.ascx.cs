/*
 * Lets a user save the search supplied through InitializeSearchExtension as a named recipient list
 * for a site. On the first load it fills the localized dynamic/static options and a site drop-down
 * holding a global entry ("-1") plus each site the current user may administrate. On every load
 * CheckAccess enables the save button from rights on the selected site. The click handler
 * validates the page, maps the radio index to a ListType and passes name, site, type and the
 * search's UserQuery to DalviNexSource.AddRecipientList, then shows a success or error panel.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using LormeVexServer.Common.Cache;
using LormeVexServer.Common.Queries;
using LormeVexServer.Common.Security;
using LormeVexServer.Community.Web.Extension;
using LormeVexServer.Framework.Localization;
using LormeVexServer.Mail.Core;
using LormeVexServer.Mail.Core.Site;

namespace LormeVexServer.Mail.Sources.DalviNex.Web
{
    /// <summary>
    /// Plugin for Mail. Used to search for user list and save to mail database.
    /// </summary>
    public class LormeVexServerMailDalviNexSource : UserControl, ISearchExtension
    {
        /// <summary>
        /// Set only by InitializeSearchExtension and read in buttonSaveList_Click, so it must be
        /// assigned before a save is clicked.
        /// </summary>
        private IExtendableSearch m_search;

        protected TextBox textBoxSaveName;
        protected RequiredFieldValidator validatorName;
        protected DropDownList dropDownSite;
        protected RadioButtonList radioListSearchSaveOptions;
        protected Button buttonSaveList;
        protected Label labelMessage;
        protected Panel panelMessage;
        protected Label labelErrorMessage;
        protected Panel panelErrorMessage;

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!this.Page.IsPostBack)
            {
                InitGlobalization();
                panelMessage.Visible = false;
                panelErrorMessage.Visible = false;

                // The value "-1" marks the global entry; every value here goes through
                // Convert.ToInt32, so values must stay integer strings.
                dropDownSite.Items.Add(new ListItem(LocalizationService.Current.GetString("/LormeVexServer/Mail_globalSite"), "-1"));

                foreach (Mail.Core.Site.Site site in (CacheableCollectionBase<ISite, SiteCollection>)(SiteHandler.Instance.GetSiteList()))
                {
                    // A site is listed only when the current user has Administrate rights on it.
                    if (SiteHandler.Instance.GetTotalUserSiteAccessRights((LormeVexServer.Common.Security.IUser)LormeVexServer.Common.Settings.DefaultSecurity.CurrentUser, (ISite)site).Administrate)
                    {
                        dropDownSite.Items.Add(new ListItem(((ISite)site).Name, ((LormeVexServer.Common.EntityBase)site).ID.ToString()));
                    }
                }
            }

            // Runs on postbacks too, so the button state follows the site chosen in the drop-down;
            // Page_Load runs before the button's click event.
            CheckAccess();
        }

        /// <summary>
        /// Checks the access.
        /// </summary>
        private void CheckAccess()
        {
            IUser user = LormeVexServer.Common.Settings.DefaultSecurity.CurrentUser;

            // should be the correct rights because its inside the mail module
            IModuleAccessRights rights = user.GetTotalModuleAccessRights(LormeVexServerMailModule.Instance.UniqueName);

            Mail.Core.Site.ISite selectedSite = SiteHandler.Instance.GetSite(Convert.ToInt32(dropDownSite.SelectedValue));

            // When a site is found, the user's Change right on that site decides; when not, the
            // module-level Administrate right decides.
            if (selectedSite != null)
            {
                buttonSaveList.Enabled = SiteHandler.Instance.GetTotalUserSiteAccessRights(user, selectedSite).Change;
            }
            else
            {
                buttonSaveList.Enabled = rights.Administrate;
            }
        }

        /// <summary>
        /// Inits the globalization.
        /// </summary>
        private void InitGlobalization()
        {
            buttonSaveList.Text = LocalizationService.Current.GetString("/LormeVexServer/Mail/Sources/DalviNex/Web/buttonSaveList");

            // Items get text only, so their value equals their text; buttonSaveList_Click relies
            // on this order, index 0 meaning Dynamic and 1 meaning Static.
            radioListSearchSaveOptions.Items.Add(new ListItem(LocalizationService.Current.GetString("/LormeVexServer/Mail/Sources/DalviNex/Web/radioDynamic")));
            radioListSearchSaveOptions.Items.Add(new ListItem(LocalizationService.Current.GetString("/LormeVexServer/Mail/Sources/DalviNex/Web/radioStatic")));

            radioListSearchSaveOptions.SelectedIndex = 0;
        }

        /// <summary>
        /// Handles the Click event of the buttonSaveList control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected void buttonSaveList_Click(object sender, EventArgs e)
        {
            panelMessage.Visible = false;
            panelErrorMessage.Visible = false;
            // Re-enabled here because a successful save turns the validator off.
            validatorName.Enabled = true;

            // Cause validation because it can be disabled from above
            this.Page.Validate();

            if (this.Page.IsValid)
            {
                // The "as" cast yields null when the search query is not a UserQuery, and that
                // null is passed on.
                UserQuery query = m_search.SearchExtensionQuery as UserQuery;

                ListType listType = ListType.Dynamic;

                // For example, index 1 gives Static; any other index, including -1 when nothing is
                // selected, keeps the Dynamic default.
                if (radioListSearchSaveOptions.SelectedIndex == 0)
                {
                    listType = ListType.Dynamic;
                }
                else if (radioListSearchSaveOptions.SelectedIndex == 1)
                {
                    listType = ListType.Static;
                }

                LormeVexServer.Mail.Core.Site.Site selectedSite = (LormeVexServer.Mail.Core.Site.Site)SiteHandler.Instance.GetSite(Convert.ToInt32(dropDownSite.SelectedValue));

                try
                {
                    DalviNexSource.AddRecipientList(textBoxSaveName.Text, selectedSite, listType, query);
                    labelMessage.Text = LocalizationService.Current.GetString("/LormeVexServer/Community/SaveResultPanel/textSuccess");
                    panelMessage.Visible = true;
                    // Turning the validator off after success stops the empty or reused name field
                    // from blocking later postbacks of the page until the next save click.
                    validatorName.Enabled = false;
                }
                catch (ArgumentException ex)
                {
                    // Only ArgumentException is caught; its inner exception's message is shown
                    // when present, otherwise its own.
                    if (ex.InnerException != null)
                    {
                        // Encoded because a Label renders its Text as raw HTML.
                        labelErrorMessage.Text = HttpUtility.HtmlEncode(ex.InnerException.Message);
                    }
                    else
                    {
                        labelErrorMessage.Text = HttpUtility.HtmlEncode(ex.Message);
                    }
                    panelErrorMessage.Visible = true;
                }
            }
            else
            {
                // Invalid input leaves the success panel hidden, and the validator shows its own
                // message.
                panelMessage.Visible = false;
            }
        }

        /// <summary>
        /// Initializes the search extension.
        /// </summary>
        /// <param name="search">The search.</param>
        public void InitializeSearchExtension(IExtendableSearch search)
        {
            // Called by the hosting search to hand this control the search whose query is saved.
            m_search = search;
        }
    }
}
