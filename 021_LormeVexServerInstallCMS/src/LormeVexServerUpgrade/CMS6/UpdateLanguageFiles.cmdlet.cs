/*
 * Rewrites legacy XML language files in place into a new layout, run as a PowerShell cmdlet
 * against one web application. ProcessRecord hands two folders under the site's physical path to
 * ConvertFolder, which checks -WhatIf/-Confirm and passes the folder to the per-document loop.
 * Each writable top-level .xml file is loaded, restructured by ConvertContentTypesSections and
 * saved over itself. Page and block type sections are broken up into a contenttypes element under
 * each language, and headings become elements under that language's groups element, each named by
 * CreateValidNodeName from its name attribute. The old section elements are removed once they are
 * empty.
 */
using System;
using System.IO;
using System.Xml;
using LormeVexServer.Install.Common.AppDomains;
using LormeVexServer.Install.Common.Cmdlets;
using LormeVexServer.Install.CMS.Common;
using LormeVexServer.Install.WebServer;
using System.Management.Automation;
using System.Text.RegularExpressions;


namespace LormeVexServerUpgrade.CMS6
{
    /// <summary>
    /// SupportsShouldProcess gives the cmdlet -WhatIf and -Confirm, which ConvertFolder checks once
    /// per folder.
    /// </summary>
    [Cmdlet("Upgrade", "UpdateLanguageFiles", SupportsShouldProcess = true)]
    public class UpdateLanguageFilesCmdlet : InstallationCmdlet
    {
        #region Parameters

        /// <summary>
        /// The site can come from the pipeline as the object itself or through a property named
        /// SelectedSite.
        /// </summary>
        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName=true, ValueFromPipeline=true, Position = 0)]
        [ValidateNotNullOrEmpty]
        public WebApplication SelectedSite
        {
            get;
            set;
        }

        #endregion

        #region CmdLets
        protected override void ProcessRecord()
        {
            // Both folders are attempted; a missing one is reported as skipped rather than failing
            // the cmdlet.
            ConvertFolder("lang");
            ConvertFolder("resources/languagefiles");
        }
        #endregion

        private void ConvertFolder(string relativePath)
        {
            // The folder is resolved against the site's physical root, and ShouldProcess and the
            // messages use the resolved path.
            relativePath = Path.Combine(SelectedSite.PhysicalPath, relativePath);
            if (!ShouldProcess(relativePath))
                return;
            WriteCommandDetail("Starting to convert language files in the \"/" + relativePath + "\" folder");
                
            string result;          
            ConvertContentTypesSectionsForAllDocuments(relativePath, out result);
            WriteCommandDetail(result);
        }
        
        public void ConvertContentTypesSectionsForAllDocuments(string folderPath, out string results)
        {
            // A missing folder returns only the skip message, without the "Converted" summary.
            if (!Directory.Exists(folderPath))
            {
                results = "\nSkipping language conversion for non existing folder: " + folderPath;
                return;
            }
            
            results = "";
            // Only .xml files directly in the folder are taken; subfolders are not searched.
            string[] files = Directory.GetFiles(folderPath, "*.xml");
            string resultTemp;
            int convertedFiles = 0;
            foreach (string filePath in files)
            {
                FileInfo fileInfo = new FileInfo(filePath);
                // Read-only files are skipped silently and appear in neither the count nor the
                // messages.
                if (fileInfo.IsReadOnly)
                    continue;
                
                XmlDocument document = new XmlDocument();

                // A load or conversion exception leaves that file unsaved and moves on, so one bad
                // file does not stop the rest of the folder.
                try
                {
                    document.Load(filePath);

                    if (document.IsReadOnly)
                        continue;

                    ConvertContentTypesSections(document, out resultTemp);
                    
                    if (!string.IsNullOrEmpty(resultTemp))
                    {
                        results += "\n" + resultTemp;
                    }
                    // Every file that loads and converts without an exception is saved and
                    // counted, even when it had no legacy sections to change.
                    document.Save(filePath);
                    convertedFiles++;
                }
                catch (Exception)
                {
                    results += "\nFailed to convert language file: " + filePath;
                    continue;
                }
            }

            // The summary goes in front of the per-file messages, for example "Converted 3 files
            // in ...\lang." followed by one line for each failed file.
            results = string.Format("Converted {0} files in {1}.", convertedFiles.ToString(), folderPath) + results;
        }

        public void ConvertContentTypesSections(XmlDocument document, out string results)
        {
            // Sections are found by absolute XPath, so only language elements directly under the
            // languages root are converted, and every matching one is.
            ConvertLegacyContentTypeSection(document, "/languages/language/pagetypes");
            ConvertLegacyContentTypeSection(document, "/languages/language/blocktypes");
            ConvertHeadingsSection(document, "/languages/language/headings");
            // results comes back null, so the caller adds no per-file text for files that convert.
            results = null;
        }

        /// <summary>
        /// Turns each heading into an element named after its name attribute that holds the first
        /// child of its description: &lt;heading name="Main Info"&gt;&lt;description&gt;Main
        /// information&lt;/description&gt;&lt;/heading&gt; becomes &lt;maininfo&gt;Main
        /// information&lt;/maininfo&gt; under the language's groups element.
        /// </summary>
        private static void ConvertHeadingsSection(XmlDocument document, string rootNodeXPath)
        {
            XmlNodeList rootNodes = document.SelectNodes(rootNodeXPath);
            foreach (XmlNode folderRootNode in rootNodes)
            {
                // Each pass moves or removes the first child, so reading ChildNodes[0] again walks
                // the live list without skipping nodes; the loop ends once headings is empty.
                XmlNode documentNodeToConvert = folderRootNode.ChildNodes[0];
                while (documentNodeToConvert != null)
                {
                    // groups sits beside headings under the language element and is reused if an
                    // earlier pass or the content type conversion already created it.
                    XmlNode groupRoot = folderRootNode.ParentNode.SelectSingleNode("groups");
                    if (groupRoot == null)
                    {
                        groupRoot = document.CreateNode(XmlNodeType.Element, "groups", null);
                        folderRootNode.ParentNode.AppendChild(groupRoot);
                    }

                    if (documentNodeToConvert.NodeType != XmlNodeType.Element)
                    {
                        // Comments and other non-element nodes are carried over under groups, so
                        // they are not lost.
                        groupRoot.AppendChild(documentNodeToConvert);
                        documentNodeToConvert = folderRootNode.ChildNodes[0];
                        continue;
                    }
                    string htmlTag = CreateValidNodeName(documentNodeToConvert.Attributes["name"]);
                    XmlElement headingNode = document.CreateElement(htmlTag);
                    // A heading without a description element or a name attribute throws here; the
                    // folder loop then reports the file as failed and does not save it.
                    XmlNode descriptionNode = documentNodeToConvert.SelectSingleNode("description");
                    XmlNode descriptionValueNode = descriptionNode.ChildNodes[0];
                    if (descriptionValueNode != null)
                    {
                        // Only the first child moves, normally the text; anything after it in
                        // description is dropped along with the original heading.
                        headingNode.AppendChild(descriptionValueNode);
                    }

                    groupRoot.AppendChild(headingNode);
                    folderRootNode.RemoveChild(documentNodeToConvert);
                    documentNodeToConvert = folderRootNode.ChildNodes[0];
                }
                folderRootNode.ParentNode.RemoveChild(folderRootNode);
            }
        }

        /// <summary>
        /// Breaks up each pagetypes or blocktypes section: its children move into the language's
        /// contenttypes or groups element, then the section itself is removed.
        /// </summary>
        private static void ConvertLegacyContentTypeSection(XmlDocument testDocument, string rootNodeXPath)
        {
            XmlNodeList rootNodes = testDocument.SelectNodes(rootNodeXPath);

            foreach (XmlNode folderRootNode in rootNodes)
            {
                ConvertContentTypeNodes(testDocument, folderRootNode.ChildNodes);
                folderRootNode.ParentNode.RemoveChild(folderRootNode);
            }
        }

        /// <summary>
        /// Moves each node of a legacy section to its new place, one at a time. &lt;pagetype
        /// name="Standard Page"&gt;&lt;property name="MainBody"&gt;&lt;caption&gt;Main
        /// body&lt;/caption&gt;&lt;/property&gt;&lt;/pagetype&gt; becomes
        /// &lt;standardpage&gt;&lt;properties&gt;&lt;mainbody&gt;&lt;caption&gt;Main
        /// body&lt;/caption&gt;&lt;/mainbody&gt;&lt;/properties&gt;&lt;/standardpage&gt; inside
        /// contenttypes.
        /// </summary>
        private static void ConvertContentTypeNodes(XmlDocument document, XmlNodeList nodesToConvert)
        {
            XmlNode documentNodeToConvert = nodesToConvert[0];
                    
            while (documentNodeToConvert != null)
            {    
                // The node is detached first so that nodesToConvert[0], read from the live list,
                // then gives the next node.
                XmlNode parent = documentNodeToConvert.ParentNode;
                if (parent != null)
                {
                    parent.RemoveChild(documentNodeToConvert);
                }
                        
                string nodeName;
                XmlNode newNode;
                // parent still refers to the old section element after the detach, so
                // parent.ParentNode is the language element that owns contenttypes.
                XmlNode contentTypeRootNode = parent.ParentNode.SelectSingleNode("contenttypes");
                if (contentTypeRootNode == null)
                {
                    contentTypeRootNode = document.CreateNode(XmlNodeType.Element, "contenttypes", null);
                    parent.ParentNode.AppendChild(contentTypeRootNode);
                }
                    
                XmlNode childParent = contentTypeRootNode;
                // A common node, matched without regard to case, fills icontentdata under
                // contenttypes; an icontentdata built from an earlier common node is reused, so
                // their children merge.
                if (string.Equals(documentNodeToConvert.Name, "common", StringComparison.OrdinalIgnoreCase))
                {
                    nodeName = documentNodeToConvert.Name.ToLowerInvariant();
                    newNode = contentTypeRootNode.SelectSingleNode("icontentdata");
                    if (newNode == null)
                    {
                        newNode = document.CreateNode(XmlNodeType.Element, "icontentdata", null);
                    }
                }
                else if (string.Equals(documentNodeToConvert.Name, "groups", StringComparison.OrdinalIgnoreCase))
                {
                    nodeName = documentNodeToConvert.Name.ToLowerInvariant();
                    // groups merges into the language-level groups element, which is already in
                    // the tree, so childParent is cleared to stop a second append.
                    newNode = parent.ParentNode.SelectSingleNode(nodeName);
                    if (newNode == null)
                    {
                        newNode = document.CreateNode(XmlNodeType.Element, nodeName, null);
                        parent.ParentNode.AppendChild(newNode);
                    }

                    childParent = null;
                }
                else if (documentNodeToConvert.NodeType != XmlNodeType.Element)
                {
                    // Comments and other non-element nodes go straight under contenttypes.
                    childParent.AppendChild(documentNodeToConvert);
                    documentNodeToConvert = nodesToConvert[0];
                    continue;
                }
                else if (documentNodeToConvert.Attributes != null && documentNodeToConvert.Attributes["name"] != null)
                {
                    nodeName = CreateValidNodeName(documentNodeToConvert.Attributes["name"]);
                    newNode = document.CreateNode(XmlNodeType.Element, nodeName, null);
                }
                else
                {
                    // An element without a name attribute is already detached and is not added
                    // back, so it is dropped along with its children.
                    documentNodeToConvert = nodesToConvert[0];
                    continue;
                }

                // ConvertSubNode always moves or removes the child it is given, so reading
                // ChildNodes[0] again moves the loop forward.
                XmlNode subNode = documentNodeToConvert.ChildNodes[0];
                while (subNode != null)
                {
                    ConvertSubNode(newNode, subNode, document);
                    subNode = documentNodeToConvert.ChildNodes[0];
                }
                
                if (childParent != null)
                    childParent.AppendChild(newNode);
                documentNodeToConvert = nodesToConvert[0];
            }
        }
        
        /// <summary>
        /// property children become elements named after their name attribute inside a properties
        /// container, group children become such elements placed directly under newParent, and any
        /// other child moves unchanged. Each branch takes the node out of its old parent, through
        /// AppendChild or RemoveChild.
        /// </summary>
        private static void ConvertSubNode(XmlNode newParent, XmlNode nodeToConvert, XmlDocument document)
        {
            string parentName;
            if (string.Equals(nodeToConvert.Name, "property", StringComparison.OrdinalIgnoreCase))
            {
                parentName = "properties";
            }
            else if (string.Equals(nodeToConvert.Name, "group", StringComparison.OrdinalIgnoreCase))
            {
                parentName = null;
            }
            else
            {
                newParent.AppendChild(nodeToConvert);
                return;
            }
                    
            string nodeName = CreateValidNodeName(nodeToConvert.Attributes["name"]);
            XmlElement newElement = document.CreateElement(nodeName);
            XmlNode subSubNode = nodeToConvert.ChildNodes[0];
            while (subSubNode != null)
            {
                // AppendChild detaches subSubNode from nodeToConvert, so ChildNodes[0] then
                // returns the next child.
                newElement.AppendChild(subSubNode);
                subSubNode = nodeToConvert.ChildNodes[0];
            }

            InsertCustomElement(newParent, newElement, document, parentName);
            nodeToConvert.ParentNode.RemoveChild(nodeToConvert);
        }

        /// <summary>
        /// With a container name, the element goes into the first child of that name, which is
        /// created on first use, so all properties of one type share one properties element; with a
        /// null or empty name it goes directly under newParent.
        /// </summary>
        private static void InsertCustomElement(XmlNode newParent, XmlElement newElement, XmlDocument document, string parentName)
        {
            if (!string.IsNullOrEmpty(parentName))
            {
                XmlNode propertyRootNode = newParent.SelectSingleNode(parentName);
                if (propertyRootNode == null)
                {
                    propertyRootNode = document.CreateElement(parentName);
                    newParent.AppendChild(propertyRootNode);
                }
                propertyRootNode.AppendChild(newElement);
            }
            else
            {
                newParent.AppendChild(newElement);
            }
        }
        
        /// <summary>
        /// Lowercases the attribute value and strips every character that \W matches, which leaves
        /// only letters, digits and underscores, so "Main Body-2" becomes "mainbody2"; a null
        /// attribute throws.
        /// </summary>
        public static string CreateValidNodeName(System.Xml.XmlAttribute attribute)
        {
            string converted = attribute.Value.ToLowerInvariant();
            string pattern = @"[\W]";
            return Regex.Replace(converted, pattern, string.Empty);
        }
    }
}
