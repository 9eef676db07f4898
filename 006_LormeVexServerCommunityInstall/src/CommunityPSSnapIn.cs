/*
 * Snap-in registration for the Community install cmdlets; RunInstaller lets installutil register
 * it, and its name carries the assembly version from Runtime, so each version registers under its
 * own name.
 */
using System.ComponentModel;
using System.Management.Automation;

namespace LormeVexServer.Community.Install
{
	[RunInstaller(true)]
	public class CommunityPSSnapIn : PSSnapIn
	{
		public override string Name
		{
			get { return "LormeVexServer.Community.Install." + Runtime.Version.ToString(); }
		}
		public override string Vendor
		{
			get { return "LormeVexServer"; }
		}

	    public override string Description
	    {
	        get { return "PowerShell snap-in for the installation of LormeVexServer Community"; }
	    }

	    public override string DescriptionResource
	    {
	        // Both resource properties return their value in the form "Name,text".
	        get { return Name + "," + Description; }
	    }

	    public override string VendorResource
	    {
	        get { return Name + "," + Vendor; }
	    }
	}
}
