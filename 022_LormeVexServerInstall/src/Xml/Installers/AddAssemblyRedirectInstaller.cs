/*
 * Adds or updates a binding redirect in the runtime/assemblyBinding section of a .NET
 * configuration file for a strong-named assembly read from disk. Install loads the target through
 * the base class, registers the asm_v1 prefix and backs the file up. It then reads the assembly's
 * name, version and public key token, finds or creates the runtime, assemblyBinding and
 * dependentAssembly elements, and replaces any bindingRedirect there with one covering the whole
 * major version. Assemblies without a public key token are skipped and the file is not written.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Xml;

namespace LormeVexServer.Install.Xml.Installers
{
    /// <summary>
    /// Acts as an installer to add assembly redirects for shared assemblies to configuration files
    /// </summary>
    internal class AddAssemblyRedirectInstaller : XmlInstallerBase
    {
        #region data

        private InstallationManager _installationManager = null;
        private string _sourceFile = null;
        /// <summary>
        /// Read from _sourceFile on the first Install and reused by any later call on the same
        /// instance.
        /// </summary>
        private AssemblyName _sourceAss = null;

        #endregion

        #region constructors

        /// <summary>
        /// Creates an installer that adds an assembly redirect to the target file.
        /// </summary>
        public AddAssemblyRedirectInstaller(InstallationManager installationManager, string targetFilePath, string assemblyFilePath)
            : base(installationManager, targetFilePath, "/configuration")
        {
            // The base XPath is fixed to /configuration, so the redirect goes under the document's
            // configuration root element.
            _sourceFile = assemblyFilePath;
            _installationManager = installationManager;
        }

        #endregion

        #region Public API

        /// <summary>
        /// Do Binding export installation
        /// </summary>
        public override void Install(IDictionary savedState)
        {
            base.Install(savedState);
            // The prefix can only be added after base.Install, which creates the namespace manager
            // for the freshly loaded document; every asm_v1 XPath below depends on it.
            this.NamespaceManager.AddNamespace("asm_v1", "urn:schemas-microsoft-com:asm.v1");
            Backup();
            if (_sourceAss == null)
            {
                // GetAssemblyName reads the assembly's identity from the file without loading it
                // into the process.
                _sourceAss = AssemblyName.GetAssemblyName(_sourceFile); 
            }



            // Only strong-named assemblies get a redirect; returning here skips ChangesMade and
            // Save, so the file on disk is left as it was.
            if (_sourceAss.GetPublicKeyToken() == null || _sourceAss.GetPublicKeyToken().Length == 0)
            {
                _installationManager.WriteProgress(ProgressType.Verbose, string.Format("Skipping assembly redirect for {0} since it has no strong name", _sourceAss.Name)); 
                return;
            }

            _installationManager.WriteProgress(ProgressType.Verbose, string.Format("Adding/Updating assembly redirect for {0}", _sourceAss.Name));
            InstallConfigDependencyRedirect();
            ChangesMade();
            Save(); 
        }

        /// <summary>
        /// Rollback Binding export installation
        /// </summary>
        public override void Rollback(IDictionary savedState)
        {
            // RestoreBackup copies the file back only if Install recorded a change, so a skipped
            // unsigned assembly leaves nothing to restore; failures are reported rather than
            // thrown.
            base.Rollback(savedState);
            try
            {
                RestoreBackup();
            }
            catch (Exception e)
            {
                ReportRollbackFailure(e);
            }
        }


        #endregion

        #region Private methods

        /// <summary>
        /// Writes each byte as two lowercase hex digits, so bytes 0x0A and 0xFF give "0a" + "ff" =
        /// "0aff", the form written to publicKeyToken attributes.
        /// </summary>
        private static string ByteArrayToString(byte[] bytes)
        {
            string res = string.Empty;
            foreach (byte b in bytes)
                res += string.Format("{0:x2}", b);
            return res;
        }

        private void InstallConfigDependencyRedirect()
        {
            var binding = GetAssemblyBindingElement();
            // Matches an existing entry on name and on the lowercase hex token string; culture is
            // not part of the match.
            var depAssembly =
                (XmlNode)binding.SelectSingleNode(string.Format("asm_v1:dependentAssembly/asm_v1:assemblyIdentity[@publicKeyToken=\"{0}\" and @name=\"{1}\"]", ByteArrayToString(_sourceAss.GetPublicKeyToken()), _sourceAss.Name), this.NamespaceManager);
            // Both this lookup and BuildDependentAssembly yield the assemblyIdentity element, so
            // its ParentNode below is the dependentAssembly element.
            if (depAssembly == null)
                depAssembly = BuildDependentAssembly(binding, _sourceAss, this.NamespaceManager);

            RedirectVersion(_sourceAss.Version, depAssembly.ParentNode, this.NamespaceManager);
        }
        private XmlElement GetAssemblyBindingElement()
        {
            // GetNodes evaluates the /configuration XPath given to the base constructor, so the
            // first match is the configuration root.
            var rootNode = GetNodes()[0];
            var ownerDocument = rootNode.OwnerDocument;
            // runtime is selected and created without a namespace, while assemblyBinding inside it
            // lives in the asm.v1 namespace, as in the usual config layout.
            XmlElement runtime = (XmlElement)rootNode.SelectSingleNode("runtime");
            if (runtime == null) //missing, add it
                rootNode.AppendChild(runtime = ownerDocument.CreateElement("runtime"));
            XmlElement bindingElement = (XmlElement)runtime.SelectSingleNode("asm_v1:assemblyBinding", this.NamespaceManager);
            if (bindingElement == null) //missing, add it
                runtime.AppendChild(bindingElement = ownerDocument.CreateElement("assemblyBinding", this.NamespaceManager.LookupNamespace("asm_v1")));
            return bindingElement;

        }
        private static void RedirectVersion(Version newVer, XmlNode node, XmlNamespaceManager nsmgr)
        {
            var doc = node.OwnerDocument;
            var bindingElement = doc.CreateNode(XmlNodeType.Element, "bindingRedirect", "urn:schemas-microsoft-com:asm.v1");
            var oldVersion = doc.CreateAttribute("oldVersion");
            var newVersion = doc.CreateAttribute("newVersion");
            newVersion.Value = newVer.ToString();
            oldVersion.Value = string.Format("{0}.0.0.0-{0}.65535.65535.65535", newVer.Major);
            bindingElement.Attributes.Append(oldVersion);
            bindingElement.Attributes.Append(newVersion);
            // Old redirects are removed before appending, so the element ends with exactly one
            // bindingRedirect and repeated runs replace entries instead of piling them up.
            var allRedirects = node.SelectNodes("asm_v1:bindingRedirect", nsmgr);
            foreach (XmlNode red in allRedirects)
                red.ParentNode.RemoveChild(red); //remove all old bindingRedirects
            node.AppendChild(bindingElement);

        }

        private static XmlNode BuildDependentAssembly(XmlElement assemblyBindingElement, AssemblyName assemblyName, XmlNamespaceManager nsmgr)
        {
            var doc = assemblyBindingElement.OwnerDocument;
            XmlNode dependentAssemblyElement = doc.CreateNode(XmlNodeType.Element, "dependentAssembly",
                                                            "urn:schemas-microsoft-com:asm.v1");
            assemblyBindingElement.AppendChild(dependentAssemblyElement);

            XmlNode assemblyIndentityElement = doc.CreateNode(XmlNodeType.Element, "assemblyIdentity", nsmgr.LookupNamespace("asm_v1"));
            var nameAttrib = doc.CreateAttribute("name");
            var pubTokAttrib = doc.CreateAttribute("publicKeyToken");
            var cultureAttrib = doc.CreateAttribute("culture");
            nameAttrib.Value = assemblyName.Name;
            pubTokAttrib.Value = ByteArrayToString(assemblyName.GetPublicKeyToken());
            // Neutral or invariant cultures are written as neutral; otherwise the culture name,
            // such as en-US, is used.
            if (assemblyName.CultureInfo.IsNeutralCulture || assemblyName.CultureInfo.Name == string.Empty)
                cultureAttrib.Value = "neutral";
            else cultureAttrib.Value = assemblyName.CultureInfo.Name;
            assemblyIndentityElement.Attributes.Append(nameAttrib);
            assemblyIndentityElement.Attributes.Append(pubTokAttrib);
            assemblyIndentityElement.Attributes.Append(cultureAttrib);

            dependentAssemblyElement.AppendChild(assemblyIndentityElement);

            // Returns the identity rather than the dependentAssembly element so the caller treats
            // found and newly built entries alike.
            return assemblyIndentityElement;
        }
        #endregion
    }
}
