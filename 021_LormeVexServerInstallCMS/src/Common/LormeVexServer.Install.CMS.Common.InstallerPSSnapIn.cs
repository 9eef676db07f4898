/*
 * Registers this assembly with PowerShell as a snap-in; RunInstaller(true) exposes it to installer
 * tools. The name includes the assembly version, so each build registers under its own name.
 */
using System;
using System.Management.Automation;
using System.ComponentModel;
using System.Configuration.Install;
using System.Reflection;
using LormeVexServer.Install.Common;
using LormeVexServer.Install.Common.Cmdlets;

namespace LormeVexServer.Install.CMS.Common
{
	[RunInstaller(true)]
	public class InstallerPSSnapIn : PSSnapIn
	{
		public override string Name
		{
			get
			{
				return "LormeVexServer.Install.CMS." + Assembly.GetExecutingAssembly().GetName().Version;
			}
		}

		public override string Vendor
		{
			get
			{
				return "LormeVexServer";
			}
		}

		public override string VendorResource 
		{
			get
			{
				// Both resource strings are built as "name,text", joining the versioned Name to
				// the vendor or the description.
				return Name + "," + Vendor;
			}
		}
		
		public override string Description
		{
			get
			{
				return "PowerShell snap-in for installing/unistalling LormeVexServer CMS components";
			}
		}
		
		public override string DescriptionResource 
		{
			get
			{
				return Name + "," + Description;
			}
		}
	}
}
