/*
 * Provides a wizard whose own page lets the user pick a web application; subclasses add further
 * pages after it. PreShow copies the wizard's settings into the selector page. SelectedApplication
 * reads the choice straight from that page rather than from a stored value.
 */
using System;
using LormeVexServer.Install.Wizard.Controls;
using LormeVexServer.Install.Common;
using LormeVexServer.Install.UI;
using System.Resources;
using LormeVexServer.Install.Wizard.Properties;
using LormeVexServer.Install.WebServer;

namespace LormeVexServer.Install.Wizard.Wizards
{
    public class SelectWebApplicationWizard : WizardBase
    {
        SelectWebSiteControl _appSelectorControl;
        /// <summary>
        /// By default every application can be picked and the database connection is not validated.
        /// Both settings reach the page only through the copy in PreShow, so changes made
        /// afterwards do not affect it.
        /// </summary>
        bool _allApplicationsSelectable = true;
        bool _validateDatabaseConnection = false;
        ResourceManager _resources;

        public bool AllApplicationsSelectable
        {
            get { return _allApplicationsSelectable; }
            set { _allApplicationsSelectable = value; }
        }

        public bool ValidateDatabaseConnection
        {
            get { return _validateDatabaseConnection; }
            set { _validateDatabaseConnection = value; }
        }

        public VersionRange LormeVexServerVersionToDisplay { get; set; }

        /// <summary>
        /// Reads the page directly, so it needs PreShow to have created the page first.
        /// </summary>
        public WebApplication SelectedApplication { get { return _appSelectorControl.SelectedApplication; } }

        public String UserInstructions { get; set; }

        public ResourceManager Resources 
        {
            get 
            { 
                if (_resources == null)
                {
                    // Created on first use and reused afterwards.
                    _resources = new ResourceManager(typeof(Resources));
                }
                return _resources;
            }
        }

        protected override void PreShow()
        {
            _appSelectorControl = new SelectWebSiteControl(this);
            _appSelectorControl.AllApplicationsSelectable = this.AllApplicationsSelectable;
            _appSelectorControl.LormeVexServerVersionToDisplay = this.LormeVexServerVersionToDisplay;
            _appSelectorControl.ValidateDatabaseConnection = this.ValidateDatabaseConnection;
            _appSelectorControl.UserInstructions = this.UserInstructions;
            Pages.Add(_appSelectorControl);
        }

        protected override void PostShow()
        {
            //this costum control does not need to save any values, it modifies the property SelectedApplication
            //on the wizard
        }
    }
}
