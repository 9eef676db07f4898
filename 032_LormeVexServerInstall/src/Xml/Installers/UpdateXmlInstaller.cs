/*
 * Reads a modification XML file and turns each element child of its root into a sub-installer that
 * edits one target XML file, queued after backup installers for the target and for every config
 * source file the target pulls in. All of this work runs from the constructor through
 * SetUpSubInstallers, so the modification file, the target file and its config sources are read
 * when the object is built, not when Install runs. One namespace table is handed to every
 * sub-installer. When auto-add is on, prefixes found anywhere in the modification file are merged
 * into that table before any sub-installer is created.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using LormeVexServer.Install.Common;
using LormeVexServer.Install.Common.Installers;
using System.Configuration.Install;
using System.IO;

namespace LormeVexServer.Install.Xml.Installers
{
    /// <summary>
    /// Installer class interpreting commands from an XML file and performing them on a specified targetFile.
    /// The list of commands are subsequently packaged as a set of "sub-installers", so that a rollback feature
    /// can also be supported.
    /// </summary>
    public class UpdateXmlInstaller : CompositeInstaller
    {

        private string _modificationsFilePath;
        private string _targetFilePath;
        private InstallationManager _installationManager;
        private Dictionary<string, string> _namespaces;
        private Dictionary<string, string> _replaces;
        private bool _autoAddNameSpaces;

        /// <summary>
        /// manual constructor
        /// </summary>
        /// <param name="installationManager"></param>
        /// <param name="targetFilePath"></param>
        /// <param name="modificationsFilePath"></param>
        /// <param name="namespaces"></param>
        /// <param name="replaces"></param>
        /// <param name="autoAddNamespaces"></param>
        public UpdateXmlInstaller(InstallationManager installationManager, 
            string targetFilePath, 
            string modificationsFilePath,
            Dictionary<string, string> namespaces,
            Dictionary<string, string> replaces,
            bool autoAddNamespaces)
        {
            _installationManager = installationManager;
            _modificationsFilePath = modificationsFilePath;
            _targetFilePath = targetFilePath;
            _namespaces = namespaces;
            _replaces = replaces;
            _autoAddNameSpaces = autoAddNamespaces;
            // Must stay last, because SetUpSubInstallers reads every field assigned above.
            SetUpSubInstallers();
        }
        /// <summary>
        /// Constructor with namespaces
        /// </summary>
        /// <param name="installationManager"></param>
        /// <param name="targetFilePath"></param>
        /// <param name="modificationsFilePath"></param>
        /// <param name="namespaces"></param>
        /// <param name="replaces"></param>
        public UpdateXmlInstaller(InstallationManager installationManager,
            string targetFilePath,
            string modificationsFilePath,
            Dictionary<string, string> namespaces,
            Dictionary<string, string> replaces) : this(installationManager, targetFilePath, modificationsFilePath, namespaces, replaces, false)
        {
        }
        /// <summary>
        /// Constructor without namespaces
        /// </summary>
        /// <param name="installationManager"></param>
        /// <param name="targetFilePath"></param>
        /// <param name="modificationsFilePath"></param>
        public UpdateXmlInstaller(InstallationManager installationManager,
            string targetFilePath,
            string modificationsFilePath) : this(installationManager, targetFilePath, modificationsFilePath, null, null, false)
        {
        }

        /// <summary>
        /// Recurses through the whole tree and writes into _namespaces, so the table must already
        /// exist. Example: &lt;a xmlns:x="urn:q"/&gt; has an attribute with prefix "xmlns", local
        /// name "x" and value "urn:q", which gives _namespaces["x"] = "urn:q". A default xmlns
        /// declaration has no prefix, so it is not recorded.
        /// </summary>
        private void AddNamespaces(XmlNodeList nodeList)
        {
            foreach (XmlNode node in nodeList)
            {
                // Prefixed, namespaced nodes and prefix declarations are recorded; a later node with the same prefix
                // overwrites the earlier URI.
                if (node.NamespaceURI.Length > 0 && node.Prefix.Length > 0)
                {
                    _namespaces[node.Prefix] = node.NamespaceURI;
                }
                // Attributes is null for non-element nodes such as text or comments.
                if (node.Attributes != null)
                {
                    foreach (XmlAttribute attribute in node.Attributes)
                    {
                        if (attribute.Prefix == "xmlns" && attribute.Value.Length > 0)
                        {
                            // An empty declaration such as xmlns:x="" is skipped by the check
                            // above.
                            _namespaces[attribute.LocalName] = attribute.Value;
                        }
                    }
                }
                AddNamespaces(node.ChildNodes);
            }
        }

        private void SetUpSubInstallers()
        {
            XmlDocument doc = new XmlDocument();
            //this way the modification file does not need to be ASCII encode.
            if (_replaces != null)
            {
                string text = string.Empty;
                using (StreamReader reader = new StreamReader(_modificationsFilePath, Encoding.Default))
                {
                    text = reader.ReadToEnd();
                }

                // Substitution is plain text on the raw file, before parsing. Only the values get
                // & and < escaped, so a value like "a&b" becomes "a&amp;b" and the document still
                // parses. Keys are matched literally. A replaced value that contains another key
                // may itself be replaced, depending on dictionary order.
                foreach (KeyValuePair<string, string> pair in _replaces)
                {
                    //Some characters are invalid in xml so the must be replaced during xml parsing
                    text = text.Replace(pair.Key, pair.Value.Replace("&", "&amp;").Replace("<", "&lt;"));
                }

                doc.LoadXml(text);
            }
            else
            {
                // Without replacements the file is loaded directly, and its encoding comes from
                // the file itself.
                doc.Load(_modificationsFilePath);
            }


            if (_autoAddNameSpaces)
            {
                // A caller-supplied dictionary is extended in place, so the caller sees the added
                // prefixes.
                if (_namespaces == null)
                {
                    _namespaces = new Dictionary<string, string>();
                }
                AddNamespaces(doc.ChildNodes);
            }

            // First back up target xml file...
            FileBackupInstaller fileBackup = new FileBackupInstaller(_installationManager, _targetFilePath);
            // Added before any operation installer so that the target's backup comes ahead of
            // every edit in Installers.
            Installers.Add(fileBackup);

            // ...including config source files (if any).
            XmlDocument targetXml = new XmlDocument();
            // The target is loaded here only to find its config sources. Nothing in this copy is
            // saved.
            targetXml.Load(_targetFilePath);
            ConfigSourceReplacer configSourceReplacer = new ConfigSourceReplacer(new FileInfo(_targetFilePath), targetXml);
            // Each config source file found adds its own backup installer, so rollback can restore
            // files outside the target too.
            configSourceReplacer.ConfigSourceIncluded += delegate(object source, ConfigSourceIncludedEventArgs e)
            {
                fileBackup = new FileBackupInstaller(_installationManager, e.ConfigSource.FullName);
                Installers.Add(fileBackup);
            };
            // The ConfigSourceIncluded handler runs during this call, which places all
            // config-source backups ahead of the operation installers added below.
            configSourceReplacer.LoadConfigSourceFiles();
            
            // Then add the actual "sub-installer" for each 
            // modification in the modification file
            foreach (XmlNode moduleInstructionXmlNode in doc.DocumentElement.ChildNodes)
            {
                // Comments, whitespace and other non-element children of the root are ignored.
                if (moduleInstructionXmlNode.NodeType == XmlNodeType.Element)
                {
                    Installers.Add(CreateInstallerFromElement(moduleInstructionXmlNode as XmlElement));
                }
            }

        }

        /// <summary>
        /// Chooses an installer by the element's exact name, with "add"/"addBlock",
        /// "set"/"setAttribute" and "remove"/"delete" as pairs of aliases. Each installer reads its
        /// own parameters from the element's attributes or children.
        /// </summary>
        private XmlInstallerBase CreateInstallerFromElement(XmlElement xmlElement)
        {
            switch (xmlElement.Name)
            {
                case "add":
                case "addBlock":
                    {
                          AddXmlBlockInstaller blockInstaller = new AddXmlBlockInstaller(_installationManager, _targetFilePath, xmlElement, _namespaces);
                          return blockInstaller;
                    }
                case "set":
                case "setAttribute":
                    {
                        SetXmlAttributeInstaller setAttributeInstaller = new SetXmlAttributeInstaller(_installationManager, _targetFilePath, xmlElement, _namespaces);
                        return setAttributeInstaller;
                    }
                case "addAttribute":
                    {
                        AddXmlAttributeInstaller addXmlAttributeInstaller = new AddXmlAttributeInstaller(_installationManager, _targetFilePath, xmlElement, _namespaces);
                        return addXmlAttributeInstaller;
                    }
                case "remove":
                case "delete":
                    {
                        DeleteXmlNodeInstaller deleteInstaller = new DeleteXmlNodeInstaller(_installationManager, _targetFilePath, xmlElement, _namespaces);
                        return deleteInstaller;
                    }
                case "move":
                    {
                        MoveXmlNodeInstaller moveInstaller = new MoveXmlNodeInstaller(_installationManager, _targetFilePath, xmlElement, _namespaces);
                        return moveInstaller;
                    }
                default:
                    {
                        // An unknown name aborts the constructor, so an invalid modification file
                        // yields no installer at all rather than a partial one.
                        throw new ArgumentException(String.Format("{0} is not a valid update xml operation.", xmlElement.Name));
                    }
            }
        }

    }
}
