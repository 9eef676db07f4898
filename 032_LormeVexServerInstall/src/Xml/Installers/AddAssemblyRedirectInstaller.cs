using System;
using System.Collections.Generic;
using System.Collections;
using System.Xml;
using System.Xml.XPath;
using System.Reflection;
using System.Windows.Forms;

namespace LormeVexServer.Install.Xml.Installers
{
    /// <summary>
    /// This installer adds a binding redirect to the specified configuration file for a dll file passed in.
    /// </summary>
    public class AddAssemblyRedirectInstaller : XmlInstallerBase
    {
        #region Static

        // Channges byte arrays to hex strings
        private static string ByteArrayToString(byte[] bytes)
        {
            // Each byte becomes two lowercase hex digits. For example, bytes 0x0A and 0xFF give
            // "0aff", which is the form the XPath lookup compares against publicKeyToken.
            string str = String.Empty;
            foreach (byte bt in bytes)
            {
                str += String.Format("{0:x2}", bt);
            }
            return str;
        }

        #endregion

        #region Fields

        InstallationManager _installationManager;
        string _sourceFile;
        AssemblyName _sourceAss;
        string _oldVersion;

        #endregion

        #region CTOR

        /// <summary>
        /// This installer configures an assembly to be redirected to the installed version through the adding of a binding redirect.
        /// </summary>
        /// <param name="targetFilePath">This is the path to the configuration file this installer should modify.  This can be the management configuration file or the client configuration file (or an update.config for that matter).</param>
        /// <param name="assemblyFilePath">The path to the assembly file this installer should reference to determine what needs to be redirected.</param>
        public AddAssemblyRedirectInstaller(InstallationManager installationManager, string targetFilePath, string assemblyFilePath, string oldVersion, Dictionary<string, string> namespaces)
            : base(installationManager, targetFilePath, "/configuration", namespaces)
        {
            _sourceFile = assemblyFilePath;
            _oldVersion = oldVersion;
            _installationManager = installationManager;
        }


        /// <summary>
        /// This installer configures an assembly to be redirected to the installed version through the adding of a binding redirect.
        /// </summary>
        /// <param name="targetFilePath">This is the path to the configuration file this installer should modify.  This can be the management configuration file or the client configuration file (or an update.config for that matter).</param>
        /// <param name="assemblyName">The AssemblyName of the assembly this installer should reference to determine what needs to be redirected.</param>
        public AddAssemblyRedirectInstaller(InstallationManager installationManager, string targetFilePath, AssemblyName assemblyName, string oldVersion, Dictionary<string, string> namespaces)
            : base(installationManager, targetFilePath, "/configuration", namespaces)
        {
            _sourceAss = assemblyName;
            _oldVersion = oldVersion;
            _installationManager = installationManager;
        }

        
        /// <summary>
        /// This installer configures an assembly to be redirected to the installed version through the adding of a binding redirect.
        /// </summary>
        /// <param name="targetFilePath">This is the path to the configuration file this installer should modify.  This can be the management configuration file or the client configuration file (or an update.config for that matter).</param>
        /// <param name="assemblyFilePath">The path to the assembly file this installer should reference to determine what needs to be redirected.</param>
        public AddAssemblyRedirectInstaller(InstallationManager installationManager, string targetFilePath, string assemblyFilePath, Dictionary<string, string> namespaces)
            : this(installationManager, targetFilePath, assemblyFilePath, null, namespaces)
        {
        }

        /// <summary>
        /// This installer configures an assembly to be redirected to the installed version through the adding of a binding redirect.
        /// </summary>
        /// <param name="targetFilePath">This is the path to the configuration file this installer should modify.  This can be the management configuration file or the client configuration file (or an update.config for that matter).</param>
        /// <param name="assemblyFilePath">The path to the assembly file this installer should reference to determine what needs to be redirected.</param>
        public AddAssemblyRedirectInstaller(InstallationManager installationManager, string targetFilePath, string assemblyFilePath)
            : this(installationManager, targetFilePath, assemblyFilePath, (Dictionary<string, string>)null)
        {
        }
        #endregion

        #region Installer Members

        /// <summary>
        /// This invokes the loads the assembly specified, resolves the dependencies (adding any binding redirects necessary to the xml).  This may also add the "assembly" element to the configuration XML.
        /// </summary>
        public override void Install(IDictionary savedState)
        {
            base.Install(savedState);

            // This prefix is added after base.Install, because the namespace manager does not
            // exist until then.
            NamespaceManager.AddNamespace("asm_v1", "urn:schemas-microsoft-com:asm.v1");

            // The backup runs before the early return below, so an unsigned assembly is still
            // backed up but never changed.
            Backup();

            // An assembly supplied as a file is read for its name only at Install time, so the
            // file must exist then, not at construction.
            if (_sourceAss == null)
            {
                _sourceAss = AssemblyName.GetAssemblyName(_sourceFile);
            }

            // Assemblies without a strong name cannot be redirected, so they are skipped without
            // error.
            if (_sourceAss.GetPublicKeyToken() == null || _sourceAss.GetPublicKeyToken().Length == 0)
            {
                _installationManager.WriteProgress(ProgressType.Verbose, string.Format("Skipping assembly redirect for {0} since it has no strong name", _sourceAss.Name));
                return;
            }

            if (_oldVersion == null)
            {
                _oldVersion = string.Format("{0}.0.0.0-{0}.65535.65535.65535", _sourceAss.Version.Major);
            }

            _installationManager.WriteProgress(ProgressType.Verbose, string.Format("Adding/Updating assembly redirect for {0}", _sourceAss.Name));

            InstallConfigDependencyRedirect();
            // Changes are always flagged here, so the file is rewritten even if an identical
            // redirect already existed.
            ChangesMade();
            Save();
        }

        /// <summary>
        /// This rolls back the changes made by restoring the backed up configuration files.
        /// </summary>
        public override void Rollback(System.Collections.IDictionary savedState)
        {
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

        #region private

        /// <summary>
        /// This installs the dependency redirect for the type of this installer instance.
        /// </summary>
        private void InstallConfigDependencyRedirect()
        {
            XmlElement assemblyBindingElement = GetAssemblyBindingElement();

            // The match uses the exact token and name strings. A token stored in uppercase in the
            // file will not match, so a second dependentAssembly is added.
            XmlNode dependentAssemblyNode = assemblyBindingElement.SelectSingleNode(
                String.Format("asm_v1:dependentAssembly/asm_v1:assemblyIdentity[@publicKeyToken=\"{0}\" and @name=\"{1}\"]",
                    ByteArrayToString(_sourceAss.GetPublicKeyToken()), _sourceAss.Name),
                NamespaceManager);
            if (dependentAssemblyNode == null)
            {
                dependentAssemblyNode = BuildDependentAssembly(assemblyBindingElement, _sourceAss, NamespaceManager);
            }

            // ParentNode is needed because both branches yield the assemblyIdentity node, not the
            // dependentAssembly node.
            RedirectVersion(_sourceAss.Version, _oldVersion, dependentAssemblyNode.ParentNode, NamespaceManager);
        }

        /// <summary>
        /// This gets the assemblyBinding element for the specified xml document.  If there is no runtime or assemblyBinding element, this instantiates the element.
        /// </summary>
        /// <returns>XmlNode for the assemblyBinding element.  If only the runtime element is missing, it creates that too.</returns>
        private XmlElement GetAssemblyBindingElement()
        {
            // The XPath is fixed to "/configuration". A file without that root fails with an
            // exception here.
            XmlNode rootNode = GetNodes()[0];

            XmlDocument doc = rootNode.OwnerDocument;
            // runtime is looked up with no namespace, so it is only found when it sits in the
            // default empty namespace.
            XmlElement assemblyNode = (XmlElement)rootNode.SelectSingleNode("runtime");

            if (assemblyNode == null)
            {
                rootNode.AppendChild(assemblyNode = doc.CreateElement("runtime"));
            }

            XmlElement bindingNode = (XmlElement)assemblyNode.SelectSingleNode("asm_v1:assemblyBinding", NamespaceManager);

            if (bindingNode == null)
            {
                assemblyNode.AppendChild(
                    bindingNode = doc.CreateElement(
                        "assemblyBinding", NamespaceManager.LookupNamespace("asm_v1")));
            }
            return bindingNode;
        }

        /// <summary>
        /// This redirects the specified version in the specified xml node.
        /// </summary>
        /// <param name="newVer">The version to redirect to.</param>
        /// <param name="node">The dependentAssembly node that is the parent of the bindingRedirect node.</param>
        private static void RedirectVersion(Version newVer, string oldVersion, XmlNode node, XmlNamespaceManager nsmgr)
        {
            XmlDocument doc = node.OwnerDocument;
            // The namespace URI is written out in full. It must stay equal to the "asm_v1"
            // mapping, or the lookups by prefix will miss the node.
            XmlNode bindingNode = doc.CreateNode(XmlNodeType.Element, "bindingRedirect", "urn:schemas-microsoft-com:asm.v1");
            XmlAttribute oldVersAtt = doc.CreateAttribute("oldVersion");
            XmlAttribute newVersAtt = doc.CreateAttribute("newVersion");

            newVersAtt.Value = newVer.ToString();
            oldVersAtt.Value = oldVersion;

            bindingNode.Attributes.Append(oldVersAtt);
            bindingNode.Attributes.Append(newVersAtt);

            XmlNodeList oldNodes = node.SelectNodes("asm_v1:bindingRedirect", nsmgr);

            // All existing redirects are removed, so the element always ends up with exactly one
            // redirect.
            foreach (XmlNode oldnode in oldNodes)
            {
                oldnode.ParentNode.RemoveChild(oldnode);
            }

            node.AppendChild(bindingNode);
        }

        /// <summary>
        /// This adds a new dependent assembly node with its assembly identity.
        /// </summary>
        /// <param name="assemblyBindingElement">The assemblyBinding node.</param>
        /// <param name="assemblyName">The AssemblyName to redirect to.</param>
        /// <returns>The assemblyIdentity node of the new dependent assembly.</returns>
        private static XmlNode BuildDependentAssembly(XmlElement assemblyBindingElement, AssemblyName assemblyName, XmlNamespaceManager nsmgr)
        {
            XmlNode identityNode;
            XmlNode node;

            XmlDocument doc = assemblyBindingElement.OwnerDocument;

            assemblyBindingElement.AppendChild(
                node = doc.CreateNode(XmlNodeType.Element, "dependentAssembly", "urn:schemas-microsoft-com:asm.v1"));

            identityNode = doc.CreateNode(XmlNodeType.Element, "assemblyIdentity", nsmgr.LookupNamespace("asm_v1"));

            XmlAttribute nameAtt = doc.CreateAttribute("name");
            XmlAttribute pubKeyAtt = doc.CreateAttribute("publicKeyToken");
            XmlAttribute cultureAtt = doc.CreateAttribute("culture");

            nameAtt.Value = assemblyName.Name;
            pubKeyAtt.Value = ByteArrayToString(assemblyName.GetPublicKeyToken());
            // An empty culture name means the invariant culture, which binding configuration
            // writes as "neutral".
            if (assemblyName.CultureInfo.IsNeutralCulture || assemblyName.CultureInfo.Name == String.Empty)
            {
                cultureAtt.Value = "neutral";
            }
            else
            {
                cultureAtt.Value = assemblyName.CultureInfo.Name;
            }

            identityNode.Attributes.Append(nameAtt);
            identityNode.Attributes.Append(pubKeyAtt);
            identityNode.Attributes.Append(cultureAtt);

            node.AppendChild(identityNode);

            return identityNode;
        }

        #endregion
    }
}
