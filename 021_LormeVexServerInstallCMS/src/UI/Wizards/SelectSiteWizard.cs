using LormeVexServer.Install.UI;
using LormeVexServer.Install.UI.Controls;
using LormeVexServer.Install.WebServer;

namespace LormeVexServer.Install.CMS.UI.Wizards
{
    /// <summary>
    /// Wizard with one page that picks a site of the web server; a derived wizard says which sites
    /// the page lists.
    /// </summary>
    public class SelectSiteWizard : WizardBase
    {
        public SelectSiteWizard()
        {
            TypeOfWizard = WizardType.Upgrade;
        }

        private WebApplication _selectedApplication;

        protected SelectSiteControl SelectSiteControl { get; set; }

        /// <summary>
        /// The site picked on the page, or null before the wizard is finished.
        /// </summary>
        public WebApplication SelectedApplication
        {
            get { return _selectedApplication; }
        }

        protected override void PreShow()
        {
            SelectSiteControl = new SelectSiteControl(this);
            Pages.Add(SelectSiteControl);
        }

        /// <summary>
        /// Keeps the site picked while the window is open: the site tree does not keep its
        /// selection after it closes on every runtime.
        /// </summary>
        protected override void PostShow()
        {
            _selectedApplication = SelectSiteControl.SelectedApplication;
        }
    }
}
