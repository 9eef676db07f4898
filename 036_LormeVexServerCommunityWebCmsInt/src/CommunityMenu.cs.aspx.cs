/*
 * Builds the Settings tree shown in the admin menu by a plug-in registered for the AdminMenu area.
 * Page_Load checks that the current user may read system settings, and only then does
 * LoadSettingsMenuTree add six collapsed top-level sections in a fixed order: groups and users,
 * administrative access rights, module access rights, sites, globalization and licensing. Most
 * sections hold fixed links, but three are filled from data: the admin sections of one chosen
 * security handler, the administration node trees of modules flagged by ModuleDisplayAttribute,
 * and the site list. RenderModuleNode walks each module's tree recursively.
 */
using System;
using System.ComponentModel;
using LormeVexServer.Common;
using LormeVexServer.Common.Globalization;
using LormeVexServer.Common.Modules;
using LormeVexServer.Common.Cache;
using LormeVexServer.Common.ComponentArt.Web.UI;
using LormeVexServer.Common.Security;
using LormeVexServer.PlugIn;

namespace LormeVexServer.Community.Web.CmsIntegration
{
	/// <summary>
	/// CommunityMenu
	/// </summary>    
	[GuiPlugIn(DisplayName = "Community", Description = "Community", Area = PlugInArea.AdminMenu, Url = "~/LormeVexServerCommunity/CommunityMenu.ascx")]
	public class CommunityMenu : UserControlBase
	{
		/// <summary>
		/// Tree control declared by the control's markup; it is filled here and not created in
		/// code.
		/// </summary>
		protected TreeView treeViewSettings;

		/// <summary>
		/// The Load event handler.
		/// </summary>
		/// <param name="sender">The source of the event</param>
		/// <param name="e">A EventArgs object that contains the event data</param>
		protected void Page_Load(object sender, EventArgs e)
		{
			IUser user = LormeVexServer.Common.Settings.DefaultSecurity.CurrentUser;

			// A missing user, or one without read rights on system settings, gets no nodes at all,
			// so the tree renders empty.
			if (user != null && user.TotalAdministrativeAccessRights.SystemSettings.Read)
			{
				LoadSettingsMenuTree(this.treeViewSettings);
			}
		}

		/// <summary>
		/// Adds the TreeViewNodes of the Settings section in the Admin Mode menu.
		/// </summary>
		/// <param name="settingsTree">The TreeView for the settings menu.</param>
		protected void LoadSettingsMenuTree(TreeView settingsTree)
		{
			// A null tree is skipped silently rather than throwing.
			if (settingsTree != null)
			{
				// Every node without its own target opens its NavigateUrl in the frame or panel
				// named EditPanel.
				settingsTree.DefaultTarget = "EditPanel";

				/* 
				 * Groups and users *******************************************************************
				 */
			
				TreeViewNode groupsAndUsersNode = new TreeViewNode();
				groupsAndUsersNode.Text = GlobalizationHandler.GetTranslation("LormeVexServer.Common.SystemSettingsMenu.labelGroupsUsersTitle");
				groupsAndUsersNode.Expanded = false;
				settingsTree.Nodes.Add(groupsAndUsersNode);
			
				TreeViewNode newUserNode = new TreeViewNode();
				newUserNode.Text = GlobalizationHandler.GetTranslation("LormeVexServer.Common.SystemSettingsMenu.linkAddUser");
				// ResolveUrl makes these paths relative to this control's location, so moving the
				// .ascx changes where the links point.
				newUserNode.NavigateUrl = this.ResolveUrl("Security/EditUser.aspx?task=new");
				newUserNode.ImageUrl = this.ResolveUrl("images/security/add_user_small.gif");
				groupsAndUsersNode.Nodes.Add(newUserNode);
			
				TreeViewNode newGroupNode = new TreeViewNode();
				newGroupNode.Text = GlobalizationHandler.GetTranslation("LormeVexServer.Common.SystemSettingsMenu.linkAddGroup");
				newGroupNode.NavigateUrl = this.ResolveUrl("Security/EditGroup.aspx?task=new");
				newGroupNode.ImageUrl = this.ResolveUrl("images/security/add_group_small.gif");
				groupsAndUsersNode.Nodes.Add(newGroupNode);
			
				TreeViewNode searchGroupsAndUsersNode = new TreeViewNode();
				searchGroupsAndUsersNode.Text = GlobalizationHandler.GetTranslation("LormeVexServer.Common.SystemSettingsMenu.linkSearchGroupsAndUsers");
				searchGroupsAndUsersNode.NavigateUrl = this.ResolveUrl("Security/SearchGroupsAndUsers.aspx");
				searchGroupsAndUsersNode.ImageUrl = this.ResolveUrl("images/security/search_groups_users_small.gif");
				groupsAndUsersNode.Nodes.Add(searchGroupsAndUsersNode);

				/* 
				 * Administrative access rights *******************************************************
				 */

				TreeViewNode accessRightsNode = new TreeViewNode();
				accessRightsNode.Text = GlobalizationHandler.GetTranslation("LormeVexServer.Common.SystemSettingsMenu.labelAdministrativeAccessRightsTitle");
				accessRightsNode.Expanded = false;
				settingsTree.Nodes.Add(accessRightsNode);
				
				ISecurityHandler securityHandler = LormeVexServer.Common.Settings.DefaultSecurity;
				// Each handler is compared with the default handler, not with the one chosen so
				// far, so the last handler in UniqueNames order whose section count beats the
				// default wins. For example, with the default at 3, A at 5 and B at 4, B is used.
				foreach (string name in LormeVexServer.Common.Settings.Security.UniqueNames)
				{
					if (LormeVexServer.Common.Settings.Security[name].AdminSections.Length > LormeVexServer.Common.Settings.DefaultSecurity.AdminSections.Length)
					{
						securityHandler = LormeVexServer.Common.Settings.Security[name];
					}
				}
								
				foreach (int section in securityHandler.AdminSections)
				{
					TreeViewNode accessRightNode = new TreeViewNode();
					// The translation key is built from the access right type's name, so each type
					// needs a matching key ending in that name.
					accessRightNode.Text = GlobalizationHandler.GetTranslation("LormeVexServer.Common.SystemSettingsMenu.link" + securityHandler.GetAdminstrativeAccessRightType(section).Name);
					// The page gets both the section id and the chosen handler's unique name,
					// because the handler may differ from the default one.
					accessRightNode.NavigateUrl = this.ResolveUrl("Security/AdministrativeAccessRights.aspx?accessRightSectionId=" + section + "&securityHandler=" + securityHandler.UniqueName);
					accessRightNode.ImageUrl = this.ResolveUrl("images/security/administrative_access_rights_small.gif");
					
					accessRightsNode.Nodes.Add(accessRightNode);
				}

				/* 
				 * Module access rights *******************************************************
				 */

				TreeViewNode moduleSecurityNode = new TreeViewNode();
				moduleSecurityNode.Text = GlobalizationHandler.GetTranslation("LormeVexServer.Common.SystemSettingsMenu.linkModuleAccessRights");
				moduleSecurityNode.Expanded = false;
				settingsTree.Nodes.Add(moduleSecurityNode);

				foreach (IModule module in LormeVexServer.Common.Settings.ModuleContext.Modules)
				{
					// Only modules whose class carries a ModuleDisplayAttribute with
					// DisplayInAccessRights set get a node here.
					if (DisplayInAccessRights(module))
					{
						RenderModuleNode(moduleSecurityNode, module.AdministrationNode);
					}
				}

				/* 
				 * Sites ******************************************************************************
				 */

				TreeViewNode sitesNode = new TreeViewNode();
				sitesNode.Text = GlobalizationHandler.GetTranslation("LormeVexServer.Common.SystemSettingsMenu.labelSitesTitle");
				sitesNode.Expanded = false;
				settingsTree.Nodes.Add(sitesNode);
			
				TreeViewNode addSiteNode = new TreeViewNode();
				addSiteNode.Text = GlobalizationHandler.GetTranslation("LormeVexServer.Common.SystemSettingsMenu.linkSiteNew");
				addSiteNode.NavigateUrl = this.ResolveUrl("Sites/EditSite.aspx?task=new");
				addSiteNode.ImageUrl = this.ResolveUrl("images/sites/newsite.gif");
				sitesNode.Nodes.Add(addSiteNode);

				// Sites are listed after the fixed "new site" link, in the order GetSiteList
				// returns them, each linking to its editor by ID.
				foreach (Site site in SiteHandler.GetSiteList())
				{
					TreeViewNode siteNode = new TreeViewNode();
					siteNode.Text = site.Name;
					siteNode.ImageUrl = this.ResolveUrl("images/sites/site.gif");
					siteNode.NavigateUrl = this.ResolveUrl("Sites/EditSite.aspx?task=load&siteId=" + site.ID);
					sitesNode.Nodes.Add(siteNode);
				}

				/* 
				 * Globalization **********************************************************************
				 */

				TreeViewNode globalizationNode = new TreeViewNode();
				globalizationNode.Text = GlobalizationHandler.GetTranslation("LormeVexServer.Common.Globalization.title");
				globalizationNode.Expanded = false;
				settingsTree.Nodes.Add(globalizationNode);
			
				TreeViewNode editGlobalization = new TreeViewNode();
				editGlobalization.Text = GlobalizationHandler.GetTranslation("LormeVexServer.Common.Globalization.subTitle");
				editGlobalization.NavigateUrl = this.ResolveUrl("Globalization/EditGlobalization.aspx");
				editGlobalization.ImageUrl = this.ResolveUrl("images/globalization/globe.gif");
				globalizationNode.Nodes.Add(editGlobalization);
										
				/* 
				 * Licensing **************************************************************************
				 */

				TreeViewNode licensingNode = new TreeViewNode();
				licensingNode.Text = GlobalizationHandler.GetTranslation("LormeVexServer.Common.Licensing.Licensing");
				licensingNode.Expanded = false;
				settingsTree.Nodes.Add(licensingNode);
			
				TreeViewNode viewLicenseNode = new TreeViewNode();
				viewLicenseNode.Text = GlobalizationHandler.GetTranslation("LormeVexServer.Common.Licensing.ActiveLicense");
				viewLicenseNode.NavigateUrl = this.ResolveUrl("Licensing/ActiveLicense.aspx");
				viewLicenseNode.ImageUrl = this.ResolveUrl("images/licensing/license.gif");
				licensingNode.Nodes.Add(viewLicenseNode);
			}
		}

		/// <summary>
		/// Renders a module tree node.
		/// </summary>
		/// <param name="treeNode">Tree view node.</param>
		/// <param name="moduleNode">Module tree node.</param>
		private void RenderModuleNode(TreeViewNode treeNode, IModuleTreeNode moduleNode)
		{
			// A node with a null UniqueName is dropped together with its whole subtree, because
			// its children are only reached below this check.
			if (moduleNode.UniqueName != null)
			{
				TreeViewNode newTreeNode = new TreeViewNode();
				newTreeNode.Text = moduleNode.Title;
				newTreeNode.NavigateUrl = this.ResolveUrl("Security/ModuleAccessRights.aspx?module=" + moduleNode.UniqueName + "&title=" + moduleNode.Title);
				newTreeNode.Expanded = false;
				
				// A module-supplied icon URL is used exactly as given, while the fallback icon is
				// resolved relative to this control.
				if (moduleNode.SmallIconUrl != null)
				{
					newTreeNode.ImageUrl = moduleNode.SmallIconUrl;
				}
				else
				{
					newTreeNode.ImageUrl = this.ResolveUrl("images/security/administrative_access_rights_small.gif");
				}

				// Children are built into the new node before it is attached, so the parent
				// receives the finished subtree in a single Add.
				foreach (ModuleTreeNode node in moduleNode.Children)
				{
					RenderModuleNode(newTreeNode, node);
				}

				treeNode.Nodes.Add(newTreeNode);
			}
		}

		/// <summary>
		/// Determines whether a module should be displayed in the menu.
		/// </summary>
		/// <param name="module">Module.</param>
		/// <returns><c>true</c> if the module should be displayed in the menu; otherwise <c>false</c>.</returns>
		private bool DisplayInMenu(IModule module)
		{
			// Inherited attributes are included, and the result is true as soon as any
			// ModuleDisplayAttribute has DisplayInMenu set. A module with no such attribute yields
			// false.
			foreach (System.Attribute attribute in module.GetType().GetCustomAttributes(typeof(ModuleDisplayAttribute), true))
			{
				if (((ModuleDisplayAttribute)attribute).DisplayInMenu)
				{
					return true;
				}
			}
			
			return false;
		}

		/// <summary>
		/// Determines whether a module should be displayed in access rights.
		/// </summary>
		/// <param name="module">Module.</param>
		/// <returns><c>true</c> if the module should be displayed in access rights; otherwise <c>false</c>.</returns>
		private bool DisplayInAccessRights(IModule module)
		{
			// This works the same way as DisplayInMenu but tests DisplayInAccessRights, so a
			// module can appear in one list and not the other.
			foreach (System.Attribute attribute in module.GetType().GetCustomAttributes(typeof(ModuleDisplayAttribute), true))
			{
				if (((ModuleDisplayAttribute)attribute).DisplayInAccessRights)
				{
					return true;
				}
			}
			
			return false;
		}
	}
}
