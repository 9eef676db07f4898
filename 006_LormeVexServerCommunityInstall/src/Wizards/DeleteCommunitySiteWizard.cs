/*
 * Runs the delete-site wizard for the community product. It sets the community resources, banner
 * and window title, limits the application list to sites whose community assembly falls in a
 * version range, and prepares the delete form from the chosen site's web.config. The base wizard
 * calls AddAppSelectorControl and LoadDeleteControlForm. CommunityVersions is read each time the
 * filter runs, so it must be assigned before applications are listed.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using LormeVexServer.Install.UI.Wizards;
using LormeVexServer.Install.MetaData;
using LormeVexServer.Install.Common;
using LormeVexServer.Install.UI;
using LormeVexServer.Install.WebServer;
using LormeVexServer.Community.Install.Properties;
using LormeVexServer.Install.SqlServer;
using System.Xml.Linq;
using LormeVexServer.Install.UI.Controls;
using System.IO;
using LormeVexServer.Install.Database;

namespace LormeVexServer.Community.Install.Wizards
{
    [WizardSummary(ResourcesClass = typeof(Resources), TitleResourceId = "SummaryTitleReadyToDelete")]
    public class DeleteCommunitySiteWizard : DeleteSiteWizard
    {
                  public VersionRange CommunityVersions { get; set; }

        public DeleteCommunitySiteWizard()
            : base()
        {
            Resources = new System.Resources.ResourceManager(typeof(Resources));
            SetBannerImage(LormeVexServer.Community.Install.Properties.Resources.wizardTitleBar);
                    // The window title is formatted with this assembly's version.
                    SetWindowTitle(String.Format(LormeVexServer.Community.Install.Properties.Resources.WizardFrameFormTitleFormat, GetType().Assembly.GetName().Version));
            Title = LormeVexServer.Community.Install.Properties.Resources.DeleteSiteWizardTitle;
        }

                  protected override void AddAppSelectorControl()
        {
                          base.AddAppSelectorControl();

                          AppSelectorControl.ProductName = LormeVexServer.Community.Install.Properties.Resources.ProductName;

                          AppSelectorControl.ShouldListApplication = app =>
                                              {
                                                        // An application is listed only if
                                                        // bin\LormeVexServer.Community.dll under its
                                                        // physical path matches the StartVersion to
                                                        // EndVersion range.
                                                        return WebServerTreeView.MatchAssembly(Path.Combine(app.PhysicalPath, @"bin\LormeVexServer.Community.dll"), CommunityVersions.StartVersion, CommunityVersions.EndVersion);
                                              };
        }

                  protected override void LoadDeleteControlForm(LormeVexServer.Install.WebServer.WebApplication app)
        {
                 XDocument doc = XDocument.Load(Path.Combine(app.PhysicalPath, "web.config"));
                 // Takes the first documentArchive element anywhere in web.config; if there is
                 // none, or it has no physicalPath attribute, documentPath is null.
                 XElement documentArchive = doc.Descendants("documentArchive").FirstOrDefault();
                 string documentPath = documentArchive != null ? (string)documentArchive.Attribute("physicalPath") : null;

                          // Both the connection string and its provider name come from the entry
                          // named LormeVexServerCommon.
                          DeleteControl.LoadForm(app.PhysicalPath, app.GetConnectionString("LormeVexServerCommon"), app.GetConnectionStringProviderName("LormeVexServerCommon"),
                          documentPath);
        }
    }
}
