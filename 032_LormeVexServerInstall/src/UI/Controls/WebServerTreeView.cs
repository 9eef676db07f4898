using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Permissions;
using System.Windows.Forms;
using LormeVexServer.Install.Extensions;
using LormeVexServer.Install.UI;
using LormeVexServer.Install.WebServer;

namespace LormeVexServer.Install.UI.Controls
{
	/// <summary>
	/// Tree of the local web server: one root node named after the machine, then site nodes, then
	/// application nodes. Site and application nodes carry a WebApplicationTag.
	/// </summary>
	public class WebServerTreeView : TreeView
	{
		public static readonly Version MinVersion = new Version(0, 0);
		public static readonly Version MaxVersion = new Version(int.MaxValue, int.MaxValue);
		private ToolTip _toolTip = new ToolTip();
		private Form _parentForm;
		private TreeNode _lastNode;

		/// <summary>
		/// Default constructor.
		/// </summary>
		public WebServerTreeView()
		{
			// Image index 0 is the folder icon and index 1 the site icon. Site and application
			// nodes ask for index 1; the root node uses the default index 0.
			ImageList = CreateIcons();
			this.MouseMove += new MouseEventHandler(WebServerTreeView_MouseMove);
		}

		/// <summary>
		/// Gets the selected <see cref="WebApplication"/>.
		/// </summary>
		public WebApplication SelectedWebApplication
		{
			// Returns null when nothing is selected, when the root node is selected, or when the
			// selected site did not match the filter.
			get
			{
				// Make sure selected node is a web application
				//
				if (this.SelectedNode != null && this.SelectedNode.Tag is WebApplicationTag)
				{
					WebApplicationTag selectedApplication = this.SelectedNode.Tag as WebApplicationTag;

					// Make sure the web application is selectable
					//
					if (selectedApplication.IsSelectable)
					{
						return selectedApplication.Application;
					}
				}

				return null;
			}
		}

		/// <summary>
		/// Gets the selected node test value.
		/// </summary>
		public string SelectedNodeText
		{
			get
			{
				// Make sure selected node is a web application
				//
				WebApplication app = this.SelectedWebApplication;
				if (app == null)
				{
					// With no selectable application, this falls back to the first top-level
					// node's text, which is the machine name after population, or "" when the tree
					// is empty.
					return Nodes.OfType<TreeNode>().Select(tn => tn.Text).FirstOrDefault() ?? "";
				}

				if (!string.IsNullOrEmpty(app.ApplicationName))
				{
					return app.ApplicationName;
				}

				// Site-level entries have an empty ApplicationName, so the site name is used
				// instead.
				return app.SiteName;
			}
		}

		/// <summary>
		/// Populates the tree view with the episerver sites found on the 
		/// local IIS server that are version 0 through int.MaxValue.
		/// </summary>
		public void PopulateTreeWithCMSSites()
		{
			PopulateTreeWithCMSSites(MinVersion, MaxVersion);
		}

		/// <summary>
		/// Populates the tree view with the episerver sites found on the 
		/// local IIS server that match the specified version.
		/// </summary>
		/// <param name="version"></param>
		public void PopulateTreeWithCMSSites(Version version)
		{
			// The range is inclusive at both ends, so passing the same version twice matches only
			// that exact version.
			PopulateTreeWithCMSSites(version, version);
		}

		/// <summary>
		/// Populates the tree view with the episerver sites found on the 
		/// local IIS server that are between version minVersion and maxVersion.
		/// </summary>
		/// <param name="minVersion">The minimum version to display</param>
		/// <param name="maxVersion">The maximum version to display</param>
		public void PopulateTreeWithCMSSites(Version minVersion, Version maxVersion)
		{
			// Only bin\LormeVexServer.dll under the application's physical path decides whether it
			// matches.
			PopulateTree(app => MatchAssembly(Path.Combine(app.PhysicalPath, "bin\\LormeVexServer.dll"), minVersion, maxVersion));
		}

		/// <summary>
		/// Determines if the specified assembly's version is between version 0 and int.MaxValue
		/// </summary>
		/// <param name="path">Full physical path to the assembly</param>
		/// <returns>True if the version matches, otherwise false</returns>
		public static bool MatchAssembly(string path)
		{
			return MatchAssembly(path, MinVersion, MaxVersion);
		}

		/// <summary>
		/// Determines if the specified assembly's version is between minVersion and maxVersion
		/// </summary>
		/// <param name="path">Full physical path to the assembly</param>
		/// <param name="minVersion">The minimum version to match</param>
		/// <param name="maxVersion">The maximum version to match</param>
		/// <returns>True if the version matches, otherwise false</returns>
		public static bool MatchAssembly(string path, Version minVersion, Version maxVersion)
		{
			bool exists = File.Exists(path);
            if (!exists)
            {
                // A missing assembly counts as no match rather than an error.
                return false;
            }

            try
            {
                var assemblyName = AssemblyName.GetAssemblyName(path);
                return assemblyName.Version >= minVersion && assemblyName.Version <= maxVersion;
            }
            catch
            {
                // A file that cannot be read as a managed assembly also counts as no match.
                return false;
            }
		}

		/// <summary>
		/// Populates the tree view with the sites found on the 
		/// local IIS server that match the specified delegate.
		/// </summary>
		/// <param name="shouldListApplication">Method to run on each site to evaluate if it should be listed</param>
		public void PopulateTree(Func<WebApplication, bool> shouldListApplication)
		{
			// Existing nodes are not cleared, so each call adds another root node.
			this.SuspendLayout();

			IIS iis = new IIS();

			// Set up the root node
			//
			TreeNode rootNode = new TreeNode(Environment.MachineName);

			foreach (WebApplication site in iis.Sites.OrderBy(s => s.SiteName))
			{
				// Create the current site node
				//
				TreeNode currentSiteNode = new TreeNode(site.SiteName, 1, 1);

				// Set the current site node's tag to the site and its selectability
				//
				currentSiteNode.Tag = new WebApplicationTag(site, shouldListApplication(site));

				foreach (WebApplication app in site.Applications.OrderBy(s => s.ApplicationName))
				{
					// Applications with an empty name are skipped here; the site node already
					// stands for them.
					if (shouldListApplication(app) && !string.IsNullOrEmpty(app.ApplicationName))
					{
						// Create the current application node
						//
						TreeNode currentAppNode = new TreeNode(app.ApplicationName, 1, 1);

						// Set the current application node's tag to the application
						//
						currentAppNode.Tag = new WebApplicationTag(app, true);

						// Add the current application node
						//
						currentSiteNode.Nodes.Add(currentAppNode);
					}
				}

				// Only add the site node if the site itself matches, 
				// or if it contains at least one matching application
				//
				if (shouldListApplication(site) || currentSiteNode.Nodes.Count > 0)
				{
					// Add the current site node
					//
					rootNode.Nodes.Add(currentSiteNode);
				}
			}

			// Add the root node
			//
			Nodes.Add(rootNode);

			this.ResumeLayout();
		}

		/// <summary>
		/// Creates the window's tree view icons.
		/// </summary>
		/// <returns></returns>
		private ImageList CreateIcons()
		{
			return new ImageList()
			{
				// Adjust image size based on bitmaps being used
				//
				ImageSize = new Size(16, 16),

				// Set the images
				//
				Images =
				{
					new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("LormeVexServer.Install.Resources.site_folder.png")),
					new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("LormeVexServer.Install.Resources.site.png"))
				}
			};
		}

		protected override void OnParentChanged(EventArgs e)
		{
			base.OnParentChanged(e);

			if (_parentForm != null && _parentForm.Container != null)
			{
				// Moves the tooltip from the previous form's container to the new one when the
				// control is re-parented.
				_parentForm.Container.Remove(_toolTip);
			}

			_parentForm = this.FindForm();

			if (_parentForm != null)
			{
				// Tooltip delay in milliseconds.
				_toolTip.AutomaticDelay = 1000;
				if (_parentForm.Container != null)
				{
					_parentForm.Container.Add(_toolTip);
				}
			}
		}

		private void WebServerTreeView_MouseMove(object sender, MouseEventArgs e)
		{
			var node = GetNodeAt(e.X, e.Y);
			// MouseMove fires for every pixel, so the tooltip is rebuilt only when the hovered
			// node changes. Otherwise it would keep resetting.
			if (object.ReferenceEquals(_lastNode, node))
			{
				return;
			}

			_lastNode = node;
			// Hovering the root node or empty space leaves no tooltip.
			_toolTip.RemoveAll();

			if (node != null && node.Tag is WebApplicationTag)
			{
				var tag = node.Tag as WebApplicationTag;
				WebApplication app = tag.Application;
				// The tooltip is attached to the whole control, so only one node's text is shown
				// at a time.
				_toolTip.SetToolTip(this, WebApplicationReport.GetToolTip(app, tag.IsSelectable));
			}
		}

		private class WebApplicationReport
		{
			public static string GetToolTip(WebApplication site, bool isSelectable)
			{
				string name = string.IsNullOrEmpty(site.ApplicationName) ? site.SiteName : site.ApplicationName;
				var bindings = GetBindingString(site);
				var lormevex = GetLormeVexServerString(site);

				return string.Format(
					"{0}\r\n\r\nBindings: {1}\r\nPath: {2}\r\nIs selectable: {3}\r\nAppPool: {4} {5}",
					name,
					bindings,
					site.PhysicalPath,
					isSelectable ? "Yes" : "No",
					site.AppPoolName,
					lormevex);
			}

			private static string GetBindingString(WebApplication site)
			{
				if (site.Bindings == null || site.Bindings.Count == 0)
				{
					return "(none)";
				}

				// Each binding already starts with a newline and an indent, so joining with ""
				// puts one binding per line.
				return string.Join("", site.Bindings.Select(b => FormatSiteBinding(b)).ToArray());
			}

			private static string GetLormeVexServerString(WebApplication site)
			{
				string lormevex = "";
				// If any of these values cannot be read, the site information section is left out
				// of the tooltip.
				if (site.IsSiteWithAssembly("LormeVexServer.dll"))
				{
					try
					{
						lormevex = string.Format(
							"\r\nLormeVexServer Site Information:\r\n" +
							"    Display name: {0}\r\n" +
							"    Site URL: {1}\r\n" +
							"    UI URL: {2}\r\n" +
							"    Version: {3}",
							site.SiteSettingsConfigNode.Attributes["siteDisplayName"].Value,
							site.SiteUrl,
							site.UIUrl,
							site.GetDeployedAssemblyVersion("LormeVexServer.dll"));
					}
					catch (Exception)
					{ }
				}
				return lormevex;
			}

			private static string FormatSiteBinding(SiteBinding b)
			{
				return string.Format("\r\n    {0}:{1} ({2})", b.Host, b.Port, b.Protocol);
			}
		}

		private class WebApplicationTag
		{
			public WebApplicationTag(WebApplication application, bool isSelectable)
			{
				Application = application;
				IsSelectable = isSelectable;
			}

			public WebApplication Application { get; set; }

			public bool IsSelectable { get; set; }
		}
	}
}
