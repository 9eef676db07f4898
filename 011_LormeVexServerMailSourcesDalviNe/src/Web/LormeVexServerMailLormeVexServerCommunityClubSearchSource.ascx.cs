/*
 * Web control attached to the community club search that saves the current club search as a mail
 * recipient list. On first load it fills a dynamic/static choice and a site drop-down holding a
 * global entry plus the sites the current user can administrate. On every load the save button is
 * enabled by the user's rights on the selected site, or on the mail module when there is no site.
 * Saving validates the page, takes the ClubQuery from the search given to
 * InitializeSearchExtension, and calls DalviNexSource.AddClubRecipientList, showing either a
 * success message or the ArgumentException text.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using LormeVexServer.Community.Club.Queries;
using LormeVexServer.Community.Web.Extension;
using LormeVexServer.Data.Entity;
using LormeVexServer.Framework.Localization;
using LormeVexServer.Mail.Core;
using LormeVexServer.Mail.Core.Site;
using LormeVexServer.Mail.Sources.DalviNex;
using System.Web;

namespace LormeVexServer.Mail.Sources.DalviNex.Web
{
    [ExtendsClubSearchWith(DisplayName="Mail", Description="A Dynamic recipient list for LormeVexServer Mail")]
    public class LormeVexServerMailLormeVexServerCommunityClubSearchSource : UserControl, ISearchExtension
    {
        /// <summary>
        /// Set by InitializeSearchExtension and read by buttonSaveList_Click, so that call must
        /// come before a save.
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

            if (!Page.IsPostBack)
            {

                // Init globalization
                InitGlobalization();

                // Hide messges panels
                panelMessage.Visible = false;
                panelErrorMessage.Visible = false;

                // Add default (all mail recipients) site to dropdown
                dropDownSite.Items.Add(new ListItem(LocalizationService.Current.GetString("/LormeVexServer/Mail_globalSite"), "-1"));

                // Add sites to dropdown
                foreach (Site site in SiteHandler.Instance.GetSiteList())
                {
                    // Only sites the current user can administrate are offered.
                    if (SiteHandler.Instance.GetTotalUserSiteAccessRights(LormeVexServer.Common.Settings.DefaultSecurity.CurrentUser, site).Administrate)
                        dropDownSite.Items.Add(new ListItem(site.Name, site.ID.ToString()));
                }
            }

            // Check access rights
            CheckAccess();
        }


        /// <summary>
        /// Runs on every load, including postbacks, so the button follows the site selected at that
        /// moment. When GetSite returns null, the module's Administrate right decides; otherwise
        /// the Change right on that site does.
        /// </summary>
        private void CheckAccess()
        {
            // Get access rights to module and site
            LormeVexServer.Common.Security.IUser user = LormeVexServer.Common.Settings.DefaultSecurity.CurrentUser;
            LormeVexServer.Common.Security.IModuleAccessRights moduleAccess = user.GetTotalModuleAccessRights(Mail.Core.LormeVexServerMailModule.Instance.UniqueName);
            ISite site = SiteHandler.Instance.GetSite(Convert.ToInt32(dropDownSite.SelectedValue));

            // Check if site was selected
            if (site != null)
                buttonSaveList.Enabled = SiteHandler.Instance.GetTotalUserSiteAccessRights(user, site).Change;
            else
                buttonSaveList.Enabled = moduleAccess.Administrate;
        }

        private void InitGlobalization()
        {
            buttonSaveList.Text = LocalizationService.Current.GetString("/LormeVexServer/Mail/Sources/DalviNex/Web/buttonSaveList");

            radioListSearchSaveOptions.Items.Add(new ListItem(LocalizationService.Current.GetString("/LormeVexServer/Mail/Sources/DalviNex/Web/radioDynamic")));
            radioListSearchSaveOptions.Items.Add(new ListItem(LocalizationService.Current.GetString("/LormeVexServer/Mail/Sources/DalviNex/Web/radioStatic")));
            // Index 0 is dynamic and 1 is static; buttonSaveList_Click maps the selected index
            // back in this order, so the two Add calls must keep it.
            radioListSearchSaveOptions.SelectedIndex = 0;
        }

        protected void buttonSaveList_Click(object sender, EventArgs e)
        {
            panelMessage.Visible = false;
            panelErrorMessage.Visible = false;

            // Re-enabled before validating because a successful save turns the name validator off.
            validatorName.Enabled = true;

            Page.Validate();

            if (Page.IsValid)
            {
                // Null when the search query is not a ClubQuery.
                ClubQuery query = m_search.SearchExtensionQuery as ClubQuery;

                // Create tytpe var and try to assing type of list to it.
                ListType type = ListType.Dynamic;
                // Stays dynamic when neither index is selected.
                if (radioListSearchSaveOptions.SelectedIndex == 0)
                    type = ListType.Dynamic;
                else if (radioListSearchSaveOptions.SelectedIndex == 1)
                    type = ListType.Static;

                // The global entry's -1 goes through the same GetSite lookup as any site id.
                Site site = (Site)SiteHandler.Instance.GetSite(Convert.ToInt32(dropDownSite.SelectedValue));
                // Add recipient list
                try
                {
                    DalviNexSource.AddClubRecipientList(textBoxSaveName.Text, site, type, query);
                    labelMessage.Text = LocalizationService.Current.GetString("/LormeVexServer/Community/SaveResultPanel/textSuccess");
                    panelMessage.Visible = true;

                    // Set state of namevalidator
                    validatorName.Enabled = false;
                }
                catch (ArgumentException ex)
                {
                    // The inner exception's message is preferred when one exists; either text is
                    // HTML-encoded before it is shown.
                    if (ex.InnerException != null)
                    {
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
                // The error panel was already hidden at the start of the click, so a failed
                // validation leaves both panels hidden.
                panelMessage.Visible = false;
            }
        }

        #region ISearchExtension Members

        public void InitializeSearchExtension(IExtendableSearch search)
        {
            m_search = search;
        }

        #endregion
    }
}
