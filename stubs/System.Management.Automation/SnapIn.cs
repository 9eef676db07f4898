// Stand-in for the PowerShell engine (System.Management.Automation): the snap-in base classes
// (PSSnapIn, PSSnapInInstaller) and PSSnapInInfo.

using System.Collections;
using System.Configuration.Install;

namespace System.Management.Automation
{
    /// <summary>
    /// The base of a snap-in's installer: PowerShell's registration goes through
    /// System.Configuration.Install. Here it only describes the snap-in.
    /// </summary>
    public abstract class PSInstaller : Installer
    {
        public sealed override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);
        }

        public sealed override void Uninstall(IDictionary savedState)
        {
            base.Uninstall(savedState);
        }

        public sealed override void Rollback(IDictionary savedState)
        {
            base.Rollback(savedState);
        }
    }

    /// <summary>Describes a snap-in: its name, vendor and description.</summary>
    public abstract class PSSnapInInstaller : PSInstaller
    {
        /// <summary>The name "Add-PSSnapin NAME" finds the snap-in by (case-insensitive).</summary>
        public abstract string Name { get; }

        public abstract string Vendor { get; }

        /// <summary>"resourceBaseName,resourceName" of the vendor text, or null.</summary>
        public virtual string VendorResource
        {
            get { return null; }
        }

        public abstract string Description { get; }

        /// <summary>"resourceBaseName,resourceName" of the description text, or null.</summary>
        public virtual string DescriptionResource
        {
            get { return null; }
        }
    }

    /// <summary>
    /// A snap-in whose cmdlets are all the cmdlets of its assembly. "Add-PSSnapin NAME" looks for
    /// the subclass whose Name is NAME among the assemblies of the program's folder.
    /// </summary>
    public abstract class PSSnapIn : PSSnapInInstaller
    {
        /// <summary>Format files to load (not used by this engine).</summary>
        public virtual string[] Formats
        {
            get { return null; }
        }

        /// <summary>Type files to load (not used by this engine).</summary>
        public virtual string[] Types
        {
            get { return null; }
        }
    }

    /// <summary>What the engine knows of a snap-in it has added.</summary>
    public class PSSnapInInfo
    {
        internal PSSnapInInfo(string name, string assemblyName, string moduleName, Version version, string description, string vendor)
        {
            Name = name;
            AssemblyName = assemblyName;
            ModuleName = moduleName;
            Version = version;
            Description = description;
            Vendor = vendor;
        }

        public string Name { get; private set; }

        public string AssemblyName { get; private set; }

        public string ModuleName { get; private set; }

        public string ApplicationBase
        {
            get { return IO.Path.GetDirectoryName(ModuleName); }
        }

        public Version Version { get; private set; }

        public Version PSVersion
        {
            get { return new Version(1, 0); }
        }

        public string Description { get; private set; }

        public string Vendor { get; private set; }

        public bool IsDefault
        {
            get { return false; }
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
