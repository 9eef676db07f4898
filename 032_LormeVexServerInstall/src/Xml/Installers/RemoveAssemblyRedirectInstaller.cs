using System;
using System.Management.Automation;
using System.Reflection;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using LormeVexServer.Install.Common;
using LormeVexServer.Install.Common.Cmdlets;
using System.Globalization;

namespace LormeVexServer.Install.Xml.Installers
{
    /// <summary>
    /// Removes an assembly redirect from the targeted configuration files bindingRedirects configuration.
    /// </summary>
    /// <example>
    /// Remove-LormeVexAssemblyRedirect -TargetFilePath /Web/Web.config -SourceAssemblyPath /Web/bin/LormeVexServer.Framework.dll
    /// </example>
    public class RemoveAssemblyRedirectInstaller : XmlInstallerBase
    {
        #region Member variables

        private InstallationManager _installationManager;
        private string _sourceFile;
        private AssemblyName _sourceAssembly;

        #endregion


        /// <summary>
        /// The base selector "/configuration" makes GetNodes return the document root; the assembly
        /// name is read from the file at install time.
        /// </summary>
        public RemoveAssemblyRedirectInstaller(InstallationManager installationManager, string targetFilePath, string assemblyFilePath, Dictionary<string, string> namespaces)
            : base(installationManager, targetFilePath, "/configuration", namespaces)
        {
            _sourceFile = assemblyFilePath;
            _installationManager = installationManager;
        }

        public RemoveAssemblyRedirectInstaller(InstallationManager installationManager, string targetFilePath, AssemblyName assemblyName, Dictionary<string, string> namespaces)
            : base(installationManager, targetFilePath, "/configuration", namespaces)
        {
            _sourceAssembly = assemblyName;
            _installationManager = installationManager;
        }

        public override void Install(IDictionary savedState)
        {
            base.Install(savedState);

            // The asm_v1 prefix must be registered before any XPath below runs, because binding
            // elements live in the asm.v1 namespace.
            NamespaceManager.AddNamespace(AssemblyBinding.Namespaces.Prefix, AssemblyBinding.Namespaces.Default);

            // The file is backed up before any edit so Rollback can restore it.
            Backup();

            // Reading the name from the file loads its metadata, so the file must exist when
            // Install runs.
            if (_sourceAssembly == null)
                _sourceAssembly = AssemblyName.GetAssemblyName(_sourceFile);

            _installationManager.WriteProgress(ProgressType.Verbose, string.Format(CultureInfo.InvariantCulture, "Removing assembly redirect for {0}", _sourceAssembly.Name));

            // Save runs even when nothing changed; only a real removal is recorded through
            // ChangesMade.
            if (RemoveBindingRedirects())
                ChangesMade();

            Save();
        }

        public override void Rollback(IDictionary savedState)
        {
            base.Rollback(savedState);
            
            try
            {
                RestoreBackup();
            }
            catch (Exception e)
            {
                // A failed restore is reported instead of thrown, so the remaining rollback still
                // runs.
                ReportRollbackFailure(e);
            }
        }

        #region Utility methods

        /// <summary>
        /// Lower-case hex, two digits per byte; bytes {0x0A, 0xFF} give "0aff", matching the
        /// publicKeyToken attribute form.
        /// </summary>
        private static string ByteArrayToString(byte[] bytes)
        {
            string result = string.Empty;
            foreach (byte b in bytes)
                result += string.Format(CultureInfo.InvariantCulture, "{0:x2}", b);
            return result;
        }

        private bool RemoveBindingRedirects()
        {
            bool somethingChanged = false;

            // This can be null when there is no runtime or assemblyBinding element; nothing is
            // removed then.
            XmlElement assemblyBindingNode = GetAssemblyBindingElement();

            if (assemblyBindingNode == null)
            {
                _installationManager.WriteProgress(ProgressType.Verbose, string.Format(CultureInfo.InvariantCulture, "Skipping {0} since assembly redirects are not found", _sourceAssembly.Name));
                return false;
            }

            // A null or empty token is treated as "match by name only".
            byte[] key = _sourceAssembly.GetPublicKeyToken();

            // Handles both cases where key is set ot empty
            string xpath = key != null && key.Length > 0
                ? string.Format(
                    CultureInfo.InvariantCulture,
                    "asm_v1:dependentAssembly/asm_v1:assemblyIdentity[@name=\"{0}\" and @publicKeyToken=\"{1}\"]",
                    _sourceAssembly.Name, ByteArrayToString(key))
                : string.Format(
                    CultureInfo.InvariantCulture,
                    "asm_v1:dependentAssembly/asm_v1:assemblyIdentity[@name=\"{0}\"]",
                    _sourceAssembly.Name);

            XmlNodeList identitiesNodeList = assemblyBindingNode.SelectNodes(xpath, NamespaceManager);

            if (identitiesNodeList.Count == 0)
            {
                _installationManager.WriteProgress(ProgressType.Verbose, string.Format(CultureInfo.InvariantCulture, "Skipping {0} since assembly redirects are not found", _sourceAssembly.Name));
                return false;
            }

            // If there are nodes then there must be a parent (they wouldn't show in xpath otherwise).
            // We are traversing nodes from parent perspective to make sure they are successfully removed, 
            // using just removes does not seem to do the trick (skipping every other one)
            foreach (XmlNode identityNode in identitiesNodeList)
            {
                XmlNode parent = identityNode.ParentNode;

                // There are two cases, the edge case is where all binding redirects are removed, 
                // we need to remove the identity, too. Another case is where there are other bindingRedirect 
                // nodes that we can leave intact
                string xpath2 = _sourceAssembly.Version == null ?
                    "asm_v1:bindingRedirect" :
                    string.Format(
                        CultureInfo.InvariantCulture,
                        "asm_v1:bindingRedirect[@newVersion=\"{0}\"]", _sourceAssembly.Version);

                // The search is relative to the dependentAssembly element that holds the matched
                // identity.
                XmlNodeList bindingNodes = parent.SelectNodes(xpath2, NamespaceManager);

                if (bindingNodes.Count > 0)
                {
                    foreach (XmlNode bindingRedirect in bindingNodes)
                    {
                        // We'll just remove every instance of bindingRedirect with same value or every redirect for particular assembly
                        parent.RemoveChild(bindingRedirect);
                    }

                    // Count 1 assumes the identity is the only remaining child; a leftover comment
                    // or whitespace node keeps the dependentAssembly in place.
                    if (parent.ChildNodes.Count == 1) // There was only the identity node left
                    {                                 // Hence we can remove whole thing (binding redirect cannot be unused) 
                        assemblyBindingNode.RemoveChild(parent);
                    }

                    // The file counts as changed only when at least one redirect was removed; an
                    // identity with no matching redirect is left unchanged.
                    somethingChanged = true;
                }
            }
            return somethingChanged;
        }

        private XmlElement GetAssemblyBindingElement()
        {
            // Index 0 is the /configuration element selected in the constructor.
            var node = GetNodes()[0];

            // runtime is unqualified, so no namespace manager is needed for it, unlike the asm_v1
            // children.
            var runtimeNode = (XmlElement) node.SelectSingleNode("runtime");

            if (runtimeNode == null)
                return null;

            return (XmlElement) runtimeNode.SelectSingleNode(AssemblyBinding.Names.AssemblyBinding, NamespaceManager);
        }

        /// <summary>
        /// Element names carry the asm_v1 prefix and only resolve after that prefix has been added
        /// to NamespaceManager.
        /// </summary>
        struct AssemblyBinding
        {
            public struct Names
            {
                public const string AssemblyBinding = "asm_v1:assemblyBinding";
                public const string DependentAssembly = "asm_v1:dependentAssembly";
                public const string AssemblyIdentity = "asm_v1:assemblyIdentity";
                public const string BindingRedirect = "asm_v1:bindingRedirect";

                public const string OldVersion = "oldVersion";
                public const string NewVersion = "newVersion";
                public const string PublicKeyToken = "publicKeyToken";
            }

            public struct Namespaces
            {
                public const string Default = "urn:schemas-microsoft-com:asm.v1";
                public const string Prefix = "asm_v1";
            }
        }
        #endregion Utility methods
    }
}
