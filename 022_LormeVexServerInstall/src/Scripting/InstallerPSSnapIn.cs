namespace LormeVexServer.Install.Scripting
{
    using System;
    using System.ComponentModel;
    using System.Reflection;
    using System.Management.Automation;

    /// <summary>
    /// This is the MS PowerShell Snap-in attribute for registering the Snap-in.
    /// </summary>
    [RunInstaller(true)]
    public class InstallerPSSnapIn : PSSnapIn
    {
        /// <summary>
        /// Gets Name of this snap-in
        /// </summary>
        public override string Name
        {
            // The assembly version is part of the name, so different builds register as separate
            // snap-ins and can be installed side by side.
            get { return "LormeVexServer.Install.SnapIn." + Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
        }

        /// <summary>
        /// Gets Vendor for this snap-in
        /// </summary>
        public override string Vendor
        {
            get { return "LormeVexServer"; }
        }

        /// <summary>
        /// Gets Resource information of the vendor
        /// </summary>
        public override string VendorResource
        {
            // Resource strings take the "name,value" form that PowerShell expects for snap-in
            // resource entries.
            get { return this.Name + "," + this.Vendor; }
        }

        /// <summary>
        /// Gets the description of the snap-in.
        /// </summary>
        public override string Description
        {
            get { return "PowerShell snap-in for installing/unistalling LormeVexServer components"; }
        }

        /// <summary>
        /// Gets the resource information of the description of the snap-in.
        /// </summary>
        public override string DescriptionResource
        {
            get { return this.Name + "," + this.Description; }
        }
    }
}
