/*
 * Inlines the external files named by configSource attributes into an in-memory config document
 * and later writes that content back out to them. Loading walks the tree depth-first and swaps
 * each empty configSource element for the root element of its file, raising ConfigSourceIncluded
 * for each file read. Saving runs the load first, then copies each configSource element's content
 * and attributes into its file, raising BeforeWritingConfigSource before each write. It then puts
 * a bare placeholder back in the main document. The XmlDocument passed to the constructor is
 * changed in place, so the caller sees every replacement.
 */
using System.Xml;
using System;
using System.IO;
 

namespace LormeVexServer.Install.Xml
{
    public class ConfigSourceReplacer
    {
        private string _configSource = "configSource";
        private FileInfo _webConfigFileInfo;
        private XmlDocument _xmlWebConfig;

        public ConfigSourceReplacer(FileInfo WebConfigFileInfo, XmlDocument WebConfig)
        {
            _webConfigFileInfo = WebConfigFileInfo;
            _xmlWebConfig = WebConfig;
        }

        public event EventHandler<ConfigSourceIncludedEventArgs> ConfigSourceIncluded;
        public event EventHandler<ConfigSourceIncludedEventArgs> BeforeWritingConfigSource;

        public void LoadConfigSourceFiles()
        {
            LoadConfigSourceFiles(_xmlWebConfig.DocumentElement);
        }

        private void LoadConfigSourceFiles(XmlNode xmlNode)
        {
            // Indexing instead of enumerating keeps the walk valid while ReplaceChildNode swaps
            // childNode out. The swap keeps the count, so index i still points at the replacement.
            for (int i = 0; i < xmlNode.ChildNodes.Count; i++)
            {
                XmlNode childNode = xmlNode.ChildNodes[i];

                // Only elements with no child elements count as unloaded placeholders. So
                // <appSettings configSource="a.config"/> is loaded, while an element whose content
                // is already inline is skipped, and a second load does not reread files.
                if (childNode.Attributes != null && childNode.Attributes[_configSource] != null && !HasChildElements(childNode))
                {
                    // The attribute value is joined to the config file's directory, so C:\site
                    // plus a.config gives C:\site\a.config. A file that does not exist is skipped
                    // and raises no event.
                    FileInfo f = new FileInfo(_webConfigFileInfo.Directory.FullName + "\\" + childNode.Attributes[_configSource].Value);
                    if (f.Exists)
                    {
                        ReplaceConfigSourceElementsFromFile(f.FullName, _xmlWebConfig, childNode);
                        // Raised after the replacement. XmlInstallerBase uses it to register the
                        // included file for backup.
                        ConfigSourceIncluding(f);
                    }
                }
                LoadConfigSourceFiles(childNode);
            }
        }


        public void SaveConfigSourceFiles()
        {
            //Need to load config files first
            LoadConfigSourceFiles();
            // Loading first means every configSource element holds its full content here.
            // Otherwise an empty placeholder would overwrite its file's root content with nothing.
            SaveConfigSourceFiles(_xmlWebConfig.DocumentElement);

        }

        private void SaveConfigSourceFiles(XmlNode xmlNode)
        {
            for (int i = 0; i < xmlNode.ChildNodes.Count; i++)
            {
                XmlNode childNode = xmlNode.ChildNodes[i];

                // Unlike loading, any element carrying configSource is written back, whether or
                // not it has child elements.
                if (childNode.Attributes != null && childNode.Attributes[_configSource] != null)
                {
                    FileInfo f = new FileInfo(_webConfigFileInfo.Directory.FullName + "\\" + childNode.Attributes[_configSource].Value);
                    if (!f.Exists)
                    {
                        //No configSource file, create it from the node and save that
                        XmlDocument doc = new XmlDocument();
                        // The new file is seeded from the node itself, so the load that follows
                        // has a document to read. Its copied configSource attribute is stripped at
                        // the end of the write.
                        doc.LoadXml(childNode.OuterXml);
                        doc.Save(f.FullName);
                    }
                    OnBeforeWritingConfigSource(f);

                    ReplaceAndSaveConfigSourceDocuments(f.FullName, childNode);
                    // Swapping in the bare placeholder lets the main file be saved with the same
                    // configSource structure it had on disk.
                    RestoreConfigSourceElementsInWebConfig(_xmlWebConfig, childNode);
                }

                SaveConfigSourceFiles(childNode);
            }
        }

        /// <summary>
        /// Only element children count, so whitespace, text or comments inside a placeholder do not
        /// stop it from being loaded.
        /// </summary>
        private bool HasChildElements(XmlNode node)
        {
            foreach (XmlNode childNode in node)
            {
                if (childNode.NodeType == XmlNodeType.Element)
                {
                    return true;
                }   
            }
            return false;
        }

        private void ReplaceConfigSourceElementsFromFile(string configSourceFile, XmlDocument WebConfig, XmlNode hostNode)
        {
            // The attribute is copied into WebConfig before hostNode is detached, so it can be
            // appended to the imported replacement.
            XmlAttribute importedAttribute = ImportAttributeToXmlDocument(WebConfig, hostNode.Attributes[_configSource]);

            XmlDocument configSourceDocument = new XmlDocument();
            configSourceDocument.Load(configSourceFile);

            XmlNode configSourceNode = ReplaceChildNode(WebConfig, configSourceDocument.DocumentElement, hostNode);
            // Keeping configSource on the inlined element is what lets the save pass find it and
            // its file again.
            configSourceNode.Attributes.Append(importedAttribute);

        }


        /// <summary>
        /// Add config node into configSource file
        /// </summary>
        /// <param name="configSourceFile">Path of the configSource file</param>
        /// <param name="hostNode">Node that should be merged with the target config file</param>
        private void ReplaceAndSaveConfigSourceDocuments(string configSourceFile, XmlNode hostNode)
        {
            //Read config source file

            XmlDocument configSourceDocument = new XmlDocument();
            configSourceDocument.Load(configSourceFile);

            //Replace root nodes (any whitespace formatting should be lost)
            configSourceDocument.DocumentElement.InnerXml = hostNode.InnerXml;

            //Copy Attributes to config file root node
            foreach (XmlAttribute attribute in hostNode.Attributes)
            {
                // Append replaces any root attribute with the same name, so the host node's
                // attribute values win.
                configSourceDocument.DocumentElement.Attributes.Append(ImportAttributeToXmlDocument(configSourceDocument, attribute));       
            }
            // configSource came over with the other attributes but belongs only in the main file,
            // so it is dropped from the written file.
            configSourceDocument.DocumentElement.Attributes.Remove(configSourceDocument.DocumentElement.Attributes[_configSource]);

            //Save xml document with config node
            configSourceDocument.Save(configSourceFile);
        }

        /// <summary>
        /// Restores the configSource attributes in the webconfig file, replacing the structur with what was there originally
        /// This is needed so the webconfig file will be written back to disk with the same structure as it was
        /// </summary>
        /// <param name="webConfig">The web config document</param>
        /// <param name="hostNode">Node holding the configSource attribute</param>
        private void RestoreConfigSourceElementsInWebConfig(XmlDocument webConfig, XmlNode hostNode)
        {
            XmlDocument restoreDoc = new XmlDocument();
            // The placeholder keeps only the element name and configSource. Other attributes and
            // children now live in the file and are left out of the main document.
            XmlElement elem = restoreDoc.CreateElement(hostNode.Name);
            XmlAttribute configSourceAttribute = ImportAttributeToXmlDocument(restoreDoc, hostNode.Attributes[_configSource]);
            elem.Attributes.Append(configSourceAttribute);

            ReplaceChildNode(webConfig, elem, hostNode);
        }

        private XmlAttribute ImportAttributeToXmlDocument(XmlDocument xmlDoc, XmlAttribute attribute)
        {
            // A node can't be appended to a document other than its owner, so a new attribute is
            // created in xmlDoc with the same name and value.
            XmlAttribute importedAttribute = xmlDoc.CreateAttribute(attribute.Name);
            importedAttribute.Value = attribute.Value;
            return importedAttribute;
        }

        private XmlNode ReplaceChildNode(XmlDocument xmlDoc, XmlNode nodeSource, XmlNode nodeTarget)
        {
            // The deep import places a copy owned by xmlDoc at nodeTarget's position. The returned
            // node is that copy, not nodeSource.
            XmlNode importedXmlNode = xmlDoc.ImportNode(nodeSource, true);
            nodeTarget.ParentNode.ReplaceChild(importedXmlNode, nodeTarget);
            return importedXmlNode;
        }

        private void ConfigSourceIncluding(FileInfo configSource)
        {
            // The event fires only when a handler is attached.
            if (ConfigSourceIncluded != null)
            {
                ConfigSourceIncluded(this, new ConfigSourceIncludedEventArgs(configSource));
            }
        }

        private void OnBeforeWritingConfigSource(FileInfo configSourceFile)
        {
            if (BeforeWritingConfigSource != null)
            {
                BeforeWritingConfigSource(this, new ConfigSourceIncludedEventArgs(configSourceFile));
            }
        }
    }

    public class ConfigSourceIncludedEventArgs : EventArgs
    {
        public ConfigSourceIncludedEventArgs(FileInfo configSource)
        {
            _configSource = configSource;
        }

        private FileInfo _configSource;

        public FileInfo ConfigSource
        {
            get { return _configSource; }
        }
    }

}
