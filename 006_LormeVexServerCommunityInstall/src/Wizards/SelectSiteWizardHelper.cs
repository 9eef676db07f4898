/*
 * Holds the site a wizard installs into as three strings (name, server version and path), each
 * kept in its own VersionedReferenceTypeValue that a property reads and writes through Value; the
 * attributes let the install summary list them with resource-based labels.
 */
using LormeVexServer.Community.Install.Properties;
using LormeVexServer.Install.Common;
using LormeVexServer.Install.UI;

namespace LormeVexServer.Community.Install.Wizards
{
	/// <summary>
	/// The summary's title comes from the SiteSettings string in Resources.
	/// </summary>
	[WizardSummary(ResourcesClass = typeof(Resources), TitleResourceId = "SiteSettings")]
	public class SelectSiteWizardHelper
	{
		/// <summary>
		/// The wizard is kept as given, with no null check.
		/// </summary>
		public SelectSiteWizardHelper(WizardBase wizard)
		{
			_wizard = wizard;
		}

		private readonly WizardBase _wizard;
		/// <summary>
		/// Each wrapper is created with the object, so the getters need no null check on it.
		/// </summary>
		private readonly VersionedReferenceTypeValue<string> _selectedSite = new VersionedReferenceTypeValue<string>();
		private readonly VersionedReferenceTypeValue<string> _selectedSiteLormeVexServerVersion
			= new VersionedReferenceTypeValue<string>();

		private readonly VersionedReferenceTypeValue<string> _selectedSitePath
			= new VersionedReferenceTypeValue<string>();
		
		/// <summary>
		/// SiteName, LormeVexServerVersion and SitePath appear under the same SiteSettings category in
		/// the install summary.
		/// </summary>
		[WizardSummaryItem(DescriptionResourceId = "SelectedSiteName", CategoryResourceId = "SiteSettings")]
		public string SiteName
		{
			get
			{
				return _selectedSite.Value;
			}
			set
			{
				_selectedSite.Value = value;
			}
		}

		/// <summary>
		/// DescriptionResourceId names the resource that labels this value in the summary.
		/// </summary>
		[WizardSummaryItem(DescriptionResourceId = "SelectedSiteNameVersion", CategoryResourceId = "SiteSettings")]
		public string LormeVexServerVersion
		{
			get
			{
				return _selectedSiteLormeVexServerVersion.Value;
			}
			set
			{
				_selectedSiteLormeVexServerVersion.Value = value;
			}
		}
		
		[WizardSummaryItem(DescriptionResourceId = "SelectedSitePath", CategoryResourceId = "SiteSettings")]
		public string SitePath
		{
			get
			{
				return _selectedSitePath.Value;
			}
			set
			{
				_selectedSitePath.Value = value;
			}
		}
	}
}
