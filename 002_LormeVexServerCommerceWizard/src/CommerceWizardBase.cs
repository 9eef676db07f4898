using LormeVexServer.Install.UI.Controls;
using LormeVexServer.Install.UI.Wizards;
using LormeVexServer.Install.WebServer;

namespace LormeVexServer.Commerce.Wizard
{
    /// <summary>
    /// Base of the Commerce wizards: the feature page of the script's install action, then the page
    /// that picks the web application Commerce is installed on.
    /// </summary>
    public abstract class CommerceWizardBase : InstallModuleWizard
    {
        private SelectSiteControl _selectSiteControl;

        protected CommerceWizardBase(string scriptPath)
            : base(scriptPath)
        {
            Title = Resources.InstallCommerceWizardTitle;
            SetBannerImage(Resources.WizardTitleBarCommerce);
        }

        /// <summary>
        /// The web application picked on the site page; null until the wizard has finished, and when
        /// the site page was left out.
        /// </summary>
        public WebApplication SelectedApplication { get; private set; }

        protected override void PreShow()
        {
            base.PreShow();

            _selectSiteControl = new SelectSiteControl(this);
            _selectSiteControl.ProductName = Resources.ProductName;
            Pages.Add(_selectSiteControl);
        }

        protected override void PostShow()
        {
            base.PostShow();
            SelectedApplication = _selectSiteControl.SelectedApplication;
        }
    }
}
