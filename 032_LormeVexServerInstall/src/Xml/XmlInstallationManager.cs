using System.Configuration.Install;
using System.Xml;
using LormeVexServer.Install.Xml.Installers;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;

namespace LormeVexServer.Install.Xml
{
    /// <summary>
    /// Modification class for performing changes to XML files
    /// </summary>
    public class XmlInstallationManager
    {
        private InstallationManager _installationManager;
        private string _condition;

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="installationManager"></param>
        public XmlInstallationManager(InstallationManager installationManager)
        {
            _installationManager = installationManager;
        }

        /// <summary>
        /// Creates a manager that changes a file only if the file meets a condition
        /// </summary>
        /// <param name="installationManager"></param>
        /// <param name="condition">An XPath expression; a file in which it selects no node is left unchanged. Null or empty for no condition.</param>
        public XmlInstallationManager(InstallationManager installationManager, string condition)
            : this(installationManager)
        {
            _condition = condition;
        }

        /// <summary>
        /// Loads an XML document with all config sources expanded
        /// </summary>
        /// <param name="configurationFilePath">Path to the config file to load</param>
        /// <returns>Xml document with all config sources expanded</returns>
        public XmlDocument LoadExpandedConfiguration(string configurationFilePath)
        {
            XmlDocument xmlDocument = new XmlDocument();
            FileInfo configurationFile = new FileInfo(configurationFilePath);
            xmlDocument.Load(configurationFile.FullName);
            ConfigSourceReplacer cs = new ConfigSourceReplacer(configurationFile, xmlDocument);
            // Included config source files are merged into the returned document, so saving must
            // go through SaveExpandedConfiguration to write them back to their own files.
            cs.LoadConfigSourceFiles();
            return xmlDocument;
        }

        /// <summary>
        /// Saves the specified XML document to the config file and its referenced config sources
        /// </summary>
        /// <param name="configurationFilePath">Path to the config file to save</param>
        /// <param name="xmlDocument">Xml document containing all config source xml</param>
        public void SaveExpandedConfiguration(string configurationFilePath, XmlDocument xmlDocument)
        {
            SetExpandedConfigurationInstaller configurationInstaller = new SetExpandedConfigurationInstaller(_installationManager, configurationFilePath, xmlDocument);
            // The save runs as an installer so every written file is backed up and can be rolled
            // back.
            Install(configurationFilePath, null, configurationInstaller);
        }

        /// <summary>
        /// Updates the given XML file with instructions from a modification XML document
        /// </summary>
        /// <param name="targetFilePath"></param>
        /// <param name="modificationFilePath"></param>
        public void UpdateXml(string targetFilePath, string modificationFilePath, Dictionary<string, string> namespaces, Dictionary<string, string> replaces, bool autoAddNamespaces)
        {
            UpdateXmlInstaller updateXmlInstaller = new UpdateXmlInstaller(_installationManager, targetFilePath, modificationFilePath, namespaces, replaces, autoAddNamespaces);

            Install(targetFilePath, namespaces, updateXmlInstaller);
        }

        /// <summary>
        /// Updates the given XML file with instructions from a modification XML document
        /// </summary>
        /// <param name="targetFilePath"></param>
        /// <param name="modificationFilePath"></param>
        public void UpdateXml(string targetFilePath, string modificationFilePath, Dictionary<string, string> namespaces, Dictionary<string, string> replaces)
        {
            UpdateXmlInstaller updateXmlInstaller = new UpdateXmlInstaller(_installationManager, targetFilePath, modificationFilePath, namespaces, replaces, false);

            Install(targetFilePath, namespaces, updateXmlInstaller);
        }
        /// <summary>
        /// Updates the given XML file with instructions from a modification XML document
        /// </summary>
        /// <param name="targetFilePath"></param>
        /// <param name="modificationFilePath"></param>
        public void UpdateXml(string targetFilePath, string modificationFilePath)
        {
            // With no namespaces, replacements or auto-add, the modification file is loaded
            // straight from disk.
            UpdateXml(targetFilePath, modificationFilePath, null, null, false);
        }

        /// <summary>
        /// Sets an attribute on a specified element in the given XML file
        /// </summary>
        /// <param name="targetFilePath"></param>
        /// <param name="elementXPath"></param>
        /// <param name="attributeName"></param>
        /// <param name="attributeValue"></param>
        /// <param name="namespaces"></param>
        public void SetXmlAttribute(string targetFilePath, string elementXPath, string attributeName, string attributeValue, Dictionary<string, string> namespaces)
        {
            SetXmlAttributeInstaller installer = new SetXmlAttributeInstaller(_installationManager, targetFilePath, elementXPath, attributeName, attributeValue, namespaces);

            Install(targetFilePath, namespaces, installer);
        }

        /// <summary>
        /// Sets an attribute on a specified element in the given XML file
        /// </summary>
        /// <param name="targetFilePath"></param>
        /// <param name="elementXPath"></param>
        /// <param name="attributeName"></param>
        /// <param name="attributeValue"></param>
        public void SetXmlAttribute(string targetFilePath, string elementXPath, string attributeName, string attributeValue)
        {
          SetXmlAttribute(targetFilePath, elementXPath, attributeName, attributeValue, null);
        }
        /// <summary>
        /// Add an attribute on a specified element in the given XML file
        /// </summary>
        /// <param name="targetFilePath"></param>
        /// <param name="elementXPath"></param>
        /// <param name="attributeName"></param>
        /// <param name="attributeValue"></param>
        /// <param name="namespaces"></param>
        public void AddXmlAttribute(string targetFilePath, string elementXPath, string attributeName, string attributeValue, Dictionary<string, string> namespaces)
        {
            AddXmlAttributeInstaller installer = new AddXmlAttributeInstaller(_installationManager, targetFilePath, elementXPath, attributeName, attributeValue, namespaces);

            Install(targetFilePath, namespaces, installer);
        }

        /// <summary>
        /// Add an attribute on a specified element in the given XML file
        /// </summary>
        /// <param name="targetFilePath"></param>
        /// <param name="elementXPath"></param>
        /// <param name="attributeName"></param>
        /// <param name="attributeValue"></param>
        public void AddXmlAttribute(string targetFilePath, string elementXPath, string attributeName, string attributeValue)
        {
          AddXmlAttribute(targetFilePath, elementXPath, attributeName, attributeValue, null);
        }

        /// <summary>
        /// Remove the nodes specified by the given XPath from the given XML file
        /// </summary>
        /// <param name="targetFilePath"></param>
        /// <param name="nodeXPath"></param>
        /// <param name="namespaces"></param>
        public void RemoveXmlNode(string targetFilePath, string nodeXPath, Dictionary<string, string> namespaces)
        {
            DeleteXmlNodeInstaller deleteXmlNodeInstaller = new DeleteXmlNodeInstaller(_installationManager, targetFilePath, nodeXPath, namespaces);

            Install(targetFilePath, namespaces, deleteXmlNodeInstaller);
        }

        /// <summary>
        /// Remove the nodes specified by the given XPath from the given XML file
        /// </summary>
        /// <param name="targetFilePath"></param>
        /// <param name="nodeXPath"></param>
        public void RemoveXmlNode(string targetFilePath, string nodeXPath)
        {
            RemoveXmlNode(targetFilePath, nodeXPath, null);
        }

        /// <summary>
        /// Checks if a node exists
        /// </summary>
        /// <param name="targetFilePath"></param>
        /// <param name="nodeXPath"></param>
        /// <param name="namespaces"></param>
        /// <returns></returns>
        public bool CheckExistsXmlNode(string targetFilePath, string nodeXPath, Dictionary<string, string> namespaces)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(targetFilePath);

            XmlNamespaceManager nsm = new XmlNamespaceManager(doc.NameTable);
            // Without a namespace table the prefix "lormevex" is predefined; a supplied table replaces
            // it completely.
            if (namespaces == null)
            {
                nsm.AddNamespace("lormevex", "http://LormeVexServer.Configuration.LormeVexServerSection");
            }
            else
            {
                foreach (KeyValuePair<string, string> pair in namespaces)
                {
                    nsm.AddNamespace(pair.Key, pair.Value);
                }
            }

            // Only the first match is checked; the file is read and never changed.
            XmlNode node = doc.SelectSingleNode(nodeXPath, nsm);

            return node != null;
        }

        /// <summary>
        /// Checks if a node exists
        /// </summary>
        /// <param name="targetFilePath"></param>
        /// <param name="nodeXPath"></param>
        /// <returns></returns>
        public bool CheckExistsXmlNode(string targetFilePath, string nodeXPath)
        {
            return CheckExistsXmlNode(targetFilePath, nodeXPath, null);
        }

        /// <summary>
        /// Add a new block of XML, from a string, to the specified node(s) in the given xml file
        /// </summary>
        /// <param name="targetFilePath"></param>
        /// <param name="xmlBlock">node(s) to add to the child</param>
        /// <param name="elementXPath">node(s) to add to</param>
        public void AddXmlBlock(string targetFilePath, string elementXPath, string xmlBlock, Dictionary<string, string> namespaces)
        {
            XmlDocument doc = new XmlDocument();
            // The block must be one well-formed document with a single root; all its top-level
            // nodes, including any XML declaration, are passed to the merge.
            doc.LoadXml(xmlBlock);

            AddXmlBlockInstaller addXmlBlockInstaller = new AddXmlBlockInstaller(_installationManager, targetFilePath, elementXPath, doc.ChildNodes, namespaces);

            Install(targetFilePath, namespaces, addXmlBlockInstaller);
        }

        /// <summary>
        /// Add a new block of XML, from a string, to the specified node(s) in the given xml file
        /// </summary>
        /// <param name="targetFilePath"></param>
        /// <param name="xmlBlock">node(s) to add to the child</param>
        /// <param name="elementXPath">node(s) to add to</param>
        public void AddXmlBlock(string targetFilePath, string elementXPath, string xmlBlock)
        {
            AddXmlBlock(targetFilePath, elementXPath, xmlBlock, null);
        }

        /// <summary>
        /// Moves the specified element to elsewhere in the  xml files element tree
        /// </summary>
        public void MoveXmlNode(string targetFilePath, string sourceNodeXPath, string destinationXPath, Dictionary<string, string> namespaces)
        {
            MoveXmlNodeInstaller moveXmlNodeInstaller = new MoveXmlNodeInstaller(_installationManager, targetFilePath, sourceNodeXPath, destinationXPath, namespaces);
            Install(targetFilePath, namespaces, moveXmlNodeInstaller);
        }

        /// <summary>
        /// Moves the specified element to elsewhere in the  xml files element tree
        /// </summary>
        public void MoveXmlNode(string targetFilePath, string sourceNodeXPath, string destinationXPath)
        {
          MoveXmlNode(targetFilePath, sourceNodeXPath, destinationXPath, null);
        }

        /// <summary>
        /// Adds an assemblyBinding redirect to a config file, using the version and a public key taken from a specified .dll file
        /// </summary>
        /// <param name="targetFilePath"></param>
        /// <param name="assemblyFilePath"></param>
        public void AddAssemblyRedirect(string targetFilePath, string assemblyFilePath)
        {
            AddAssemblyRedirectInstaller addAssemblyRedirectInstaller = new AddAssemblyRedirectInstaller(_installationManager, targetFilePath, assemblyFilePath, null);
            Install(targetFilePath, null, addAssemblyRedirectInstaller);
        }

        /// <summary>
        /// Adds an assemblyBinding redirect to a config file, using the version and a public key taken from a specified .dll file
        /// </summary>
        /// <param name="targetFilePath"></param>
        /// <param name="assemblyFilePath"></param>
        /// <param name="oldVersion"></param>
        public void AddAssemblyRedirect(string targetFilePath, string assemblyFilePath, string oldVersion)
        {
            AddAssemblyRedirectInstaller addAssemblyRedirectInstaller = new AddAssemblyRedirectInstaller(_installationManager, targetFilePath, assemblyFilePath, oldVersion, null);
            Install(targetFilePath, null, addAssemblyRedirectInstaller);
        }

        /// <summary>
        /// Adds an assemblyBinding redirect to a config file
        /// </summary>
        /// <param name="targetFilePath"></param>
        /// <param name="assemblyName"></param>
        /// <param name="oldVersion"></param>
        public void AddAssemblyRedirect(string targetFilePath, AssemblyName assemblyName, string oldVersion)
        {
            AddAssemblyRedirectInstaller addAssemblyRedirectInstaller = new AddAssemblyRedirectInstaller(_installationManager, targetFilePath, assemblyName, oldVersion, null);
            Install(targetFilePath, null, addAssemblyRedirectInstaller);
        }

        /// <summary>
        /// Renames the elements specified by the given XPath in the given XML file
        /// </summary>
        /// <param name="targetFilePath"></param>
        /// <param name="elementXPath"></param>
        /// <param name="newName"></param>
        /// <param name="namespaces"></param>
        public void RenameXmlNode(string targetFilePath, string elementXPath, string newName, Dictionary<string, string> namespaces)
        {
            RenameXmlNodeInstaller renameXmlNodeInstaller = new RenameXmlNodeInstaller(_installationManager, targetFilePath, elementXPath, newName, namespaces);
            Install(targetFilePath, namespaces, renameXmlNodeInstaller);
        }

        /// <summary>
        /// Removes the assemblyBinding redirect of the assembly in a specified .dll file from a config file
        /// </summary>
        /// <param name="targetFilePath"></param>
        /// <param name="assemblyFilePath"></param>
        public void RemoveAssemblyRedirect(string targetFilePath, string assemblyFilePath)
        {
            RemoveAssemblyRedirectInstaller removeAssemblyRedirectInstaller = new RemoveAssemblyRedirectInstaller(_installationManager, targetFilePath, assemblyFilePath, null);
            Install(targetFilePath, null, removeAssemblyRedirectInstaller);
        }

        /// <summary>
        /// Removes the assemblyBinding redirect of an assembly from a config file
        /// </summary>
        /// <param name="targetFilePath"></param>
        /// <param name="assemblyName"></param>
        public void RemoveAssemblyRedirect(string targetFilePath, AssemblyName assemblyName)
        {
            RemoveAssemblyRedirectInstaller removeAssemblyRedirectInstaller = new RemoveAssemblyRedirectInstaller(_installationManager, targetFilePath, assemblyName, null);
            Install(targetFilePath, null, removeAssemblyRedirectInstaller);
        }

        /// <summary>
        /// Runs an installer that changes the given XML file, unless the condition of this manager
        /// selects no node in the file
        /// </summary>
        private void Install(string targetFilePath, Dictionary<string, string> namespaces, Installer installer)
        {
            if (!string.IsNullOrEmpty(_condition) && !CheckExistsXmlNode(targetFilePath, _condition, namespaces))
            {
                _installationManager.WriteProgress(ProgressType.Verbose, string.Format("{0} does not meet the condition {1} and is left unchanged", targetFilePath, _condition));
                return;
            }

            _installationManager.Install(installer);
        }

        internal static Dictionary<string, string> GetNamespaceTableFromString(string namespaceTableString)
        {
            Dictionary<string, string> namespaces = new Dictionary<string, string>();

            // Entries are first split on ';', with CDATA-wrapped values joined back, before each
            // is parsed as key=value.
            string[] namespaceTable = GetReplacePairs(namespaceTableString);

            foreach (string namespaceElementString in namespaceTable)
            {
                if (namespaceElementString.Contains("="))
                {
                    // Only the first '=' separates key from value; the rest is rejoined, so
                    // "a=b=c" gives key "a" and value "b=c".
                    string[] keyValuePair = namespaceElementString.Split('=');
                    string value = string.Empty;
                    for (int j = 1; j < keyValuePair.Length; j++)
                    {
                        value = value + keyValuePair[j];
                        if (j < keyValuePair.Length - 1)
                        {
                            value = value + "=";
                        }
                    }
                    // Keys and values are trimmed; a repeated key throws ArgumentException from
                    // Add.
                    namespaces.Add(keyValuePair[0].Trim(), value.Trim());
                }
            }

            return namespaces;
        }


        private static string[] GetReplacePairs(string namespaceTableString)
        {
            // Empty entries are dropped, so ";;a=b;" produces one entry.
            string[] namespaceDefinitions = namespaceTableString.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            int? IndexOfFirstInCData = null;
            for (int i = 0; i < namespaceDefinitions.Length; i++)
            {
                string key = string.Empty;
                string value = string.Empty;
                if (namespaceDefinitions[i].Contains("="))
                {
                    key = namespaceDefinitions[i].Split('=')[0];
                    value = namespaceDefinitions[i].Split('=')[1];
                }
                else
                {
                    value = namespaceDefinitions[i];
                }

                // A value that opens a CDATA section marks the first of several entries to be
                // joined, since its ';' characters were split wrongly.
                if (value.StartsWith("<![CDATA["))
                {
                    IndexOfFirstInCData = i;
                }

                if (value.EndsWith("]]>"))
                {
                    // A CDATA section opened and closed in one entry needs no joining, and its
                    // markers stay in the value.
                    if (IndexOfFirstInCData != i)
                    {
                        if (IndexOfFirstInCData.HasValue)
                        {
                            string newValue = string.Empty;
                            for (int j = IndexOfFirstInCData.Value; j < i; j++)
                            {
                                // Joined entries are emptied so the caller, which ignores strings
                                // without '=', skips them.
                                newValue = newValue + namespaceDefinitions[j] + ";";
                                namespaceDefinitions[j] = string.Empty;
                            }
                            // Example: "k=<![CDATA[x" and "y]]>" become "k=x;y" in the later slot,
                            // with the CDATA markers removed.
                            namespaceDefinitions[i] = (newValue + namespaceDefinitions[i]).Replace("<![CDATA[", "").Replace("]]>", "");
                        }
                    }
                    IndexOfFirstInCData = null;
                }
            }
            return namespaceDefinitions;
        }
    }
}
