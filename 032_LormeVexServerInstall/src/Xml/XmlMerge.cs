using System;
using System.Collections.Specialized;
using System.Text;
using System.Collections.Generic;
using System.Xml;

namespace LormeVexServer.Install.Xml
{
	/// <summary>
	/// Merges a fragment into an existing document: each element is matched to a child of the
	/// target by name plus its key attributes, then updated or added.
	/// </summary>
	internal class XmlMerge
	{
		/// <summary>
		/// Marker attributes are read from merge nodes only and never copied into the target
		/// document.
		/// </summary>
		private const string keyAttributesAttributeName = "__keyAttributes";
		private const string firstChildAttributeName = "__firstChild";

		XmlNamespaceManager _xmlNsManager;
		/// <summary>
		/// Defaults to true, so a matched element with no children still has its attributes and
		/// text merged.
		/// </summary>
		bool _skipExisting = true;

		internal XmlMerge(XmlNamespaceManager xmlNsManager)
		{
			_xmlNsManager = xmlNsManager;
		}

		internal XmlMerge(XmlNamespaceManager xmlNsManager, bool skipExisting)
		{
			_xmlNsManager = xmlNsManager;
			_skipExisting = skipExisting;
		}

		/// <summary>
		/// Merge xml nodes with the original node - RECURSIVELY
		/// </summary>
		/// <param name="nodes">Nodes for merging</param>
		/// <param name="baseOrgNode">Node that is from start edited</param>
		internal void MergeNodesRecursive(XmlNodeList nodes, XmlNode baseOrgNode)
		{
			//loop merge nodes list
            foreach (XmlNode node in nodes)
            {
                // Other node kinds, such as whitespace or processing instructions, are dropped.
                if (node.NodeType == XmlNodeType.Comment)                
                    MergeComment(baseOrgNode, node);
                else if (node.NodeType == XmlNodeType.Element)
                    MergeElement(baseOrgNode, node);               
            }
		}

		private static void MergeComment(XmlNode baseOrgNode, XmlNode node)
		{
		    // The shallow import copies only the comment node itself into the target document.
		    XmlNode importedNode = baseOrgNode.OwnerDocument.ImportNode(node, false);
		    baseOrgNode.AppendChild(importedNode);
		}

        private void MergeElement(XmlNode baseOrgNode, XmlNode node)
        {
            // use the NSmgr to compose a proper query here:
            string xNsPrefix = "";
            // Without a namespace manager, element names are queried unprefixed, so elements in a
            // default namespace will not match.
            if (_xmlNsManager != null)
            {
                string prefix = _xmlNsManager.LookupPrefix(baseOrgNode.NamespaceURI);
                xNsPrefix = string.IsNullOrEmpty(prefix) ? "" : prefix + ":";
            }

            //find corresponding node in the base
            XmlNode orgNode = baseOrgNode.SelectSingleNode(xNsPrefix + node.Name + AttributeMatchCriteria(node), _xmlNsManager);

            // An element with no key attributes matches the first element of that name, so a
            // second same-named element in the fragment updates the first instead of being added.
            if (orgNode == null)
            {
                //create new node
                orgNode = CopyNode(baseOrgNode, node);

                // defines if node should be insert before first child node
                bool isFristChild = false;
                // Inserting first only happens when the target already has children and the marker
                // parses as true; "yes" or an empty value falls back to appending.
                if (baseOrgNode.FirstChild != null
                    && node.Attributes[firstChildAttributeName] != null
                    && bool.TryParse(node.Attributes[firstChildAttributeName].Value, out isFristChild)
                    && isFristChild != false)
                {
                    baseOrgNode.InsertBefore(orgNode, baseOrgNode.FirstChild);
                }
                else
                {
                    baseOrgNode.AppendChild(orgNode);
                }
            }
            else
            {
                //merge nodes
                if (node.HasChildNodes || _skipExisting)
                    MergeNodes(orgNode, node);
            }

            // Recursion runs into the matched or new element, so children are merged level by
            // level and the key attributes are checked at each level.
            if (node.HasChildNodes)
                MergeNodesRecursive(node.ChildNodes, orgNode);
        }

		/// <summary>
		/// Copy xml node
		/// </summary>      
		/// <param name="orgNode">Node, that is start edited</param>        
		/// <param name="node">Node for copying</param>
		/// <returns>New created node</returns>
		internal XmlNode CopyNode(XmlNode orgNode, XmlNode node)
		{
			//create new node with given name
			XmlNode newNode = orgNode.OwnerDocument.CreateElement(node.Name, orgNode.NamespaceURI);

			//copy text            
			if (node.HasChildNodes && node.FirstChild.NodeType == XmlNodeType.Text)
			{
				// Only a leading text child is copied; child elements are added later by the
				// recursive merge.
				XmlNode newInnerText = orgNode.OwnerDocument.CreateTextNode(node.FirstChild.Value);
				newNode.AppendChild(newInnerText);
			}

            //copy attributes, that are not merge criteria
            foreach (XmlAttribute att in node.Attributes)
			{
                // Key and first-child markers are skipped so they do not leak into the output.
                if (att.Name != keyAttributesAttributeName && att.Name != firstChildAttributeName)
                {
                    // The attribute is created without a namespace, so prefixed attributes lose
                    // their namespace binding.
                    XmlAttribute newAttribute = orgNode.OwnerDocument.CreateAttribute(att.Name);
                    newAttribute.Value = att.Value;
                    newNode.Attributes.Append(newAttribute);
                }
			}

			return newNode;
		}

		/// <summary>
		/// Merge nodes
		/// </summary>
		/// <param name="orginalNode">Node that is start edited</param>
		/// <param name="mergeNode">Node for merging</param>
		internal void MergeNodes(XmlNode orginalNode, XmlNode mergeNode)
		{
			//merge text of nodes            
			if (mergeNode.HasChildNodes && mergeNode.FirstChild.NodeType == XmlNodeType.Text && !orginalNode.HasChildNodes)
			{
				//insert text to nodes, where first and original are empty                
				XmlNode newInnerText = orginalNode.OwnerDocument.CreateTextNode(mergeNode.FirstChild.Value);
				// Text is added only when the target is empty and the merge node starts with text,
				// and an existing text value is replaced only when both start with text.
				orginalNode.AppendChild(newInnerText);
			}
			else
			{
				if (mergeNode.HasChildNodes && mergeNode.FirstChild.NodeType == XmlNodeType.Text && orginalNode.HasChildNodes && orginalNode.FirstChild.NodeType == XmlNodeType.Text)
				{
					//insert text to nodes, where first and original are NOT empty
					orginalNode.FirstChild.Value = mergeNode.FirstChild.Value;
				}
			}

			//merge attributes
            foreach (XmlAttribute att in mergeNode.Attributes)
			{
                if (att.Name != keyAttributesAttributeName && att.Name != firstChildAttributeName)
                {
                    // Existing values are overwritten, so the fragment always wins on conflicting
                    // attributes.
                    if (orginalNode.Attributes[att.Name] != null)
                    {
                        //rewrite attribute if exist
                        orginalNode.Attributes[att.Name].Value = att.Value;
                    }
                    else
                    {
                        //copy attribute if not
                        XmlAttribute newAttribute = orginalNode.OwnerDocument.CreateAttribute(att.Name);
                        newAttribute.Value = att.Value;
                        orginalNode.Attributes.Append(newAttribute);
                    }
                }
			}
		}

		/// <summary>
		/// Returns attribute criteria fo given node, that mark for select  existing node
		/// </summary>
		/// <param name="node">Name node</param>
		/// <returns>string with criteria</returns>
		private string AttributeMatchCriteria(XmlNode node)
		{
			//select unique nodes               
			StringBuilder sb = new StringBuilder();

			//******************************************
			//load rules for comparing
			StringCollection keyAtts = new StringCollection();

			//if node doesn't key attributes match criteria, use criteria from root node
			XmlAttribute keyAttributes = node.Attributes[keyAttributesAttributeName];

			// Key attribute names come only from this node's own marker and are never inherited
			// from ancestors.
			if (keyAttributes != null && !string.IsNullOrEmpty(keyAttributes.Value))
			{                
                string keyAttributesValue = node.Attributes[keyAttributesAttributeName].Value;
				// Names are comma separated and trimmed, so "name, path" yields "name" and "path".
				string[] keyAttributesArray = keyAttributesValue.Split(new[] { ',' });

				for (int i = 0; i < keyAttributesArray.Length; i++)
				{
					keyAtts.Add(keyAttributesArray[i].Trim());
				}
			}

			//******************************************
			//compare given node criteria and create select query			
            foreach (XmlAttribute att in node.Attributes)
            {
                // A listed key that the node lacks is ignored, which widens the match.
                if (keyAtts.Contains(att.Name))
                {
                    if (sb.Length > 0)
                    {
                        sb.Append(" and @");
                    }
                    else
                    {
                        sb.Append("@");
                    }

                    sb.Append(att.Name);
                    sb.Append("=\"");
                    // Values go into the XPath unescaped, so a value containing a double quote
                    // breaks the query.
                    sb.Append(att.Value);
                    sb.Append("\"");
                }
            }

			//if atts for comparing exist, write he square brackets
			if (sb.Length > 0)
			{
				// For example, name="a" and path="b" give [@name="a" and @path="b"].
				sb.Insert(0, "[");
				sb.Append("]");
			}
			return sb.ToString();
		}

	    protected string GetPathForNode(XmlNode xmlNode)
		{
			List<string> nodePrefixes = new List<string>();
			List<string> nodeNames = new List<string>();

			// Stops at the node with no parent (the document), so the path is absolute.
			while (xmlNode.ParentNode != null)
			{
				// Requires a namespace manager, unlike MergeElement, which tolerates null.
				var nodePrefix = _xmlNsManager.LookupPrefix(xmlNode.NamespaceURI);
				var nodeName = xmlNode.Name;

				nodePrefixes.Add(nodePrefix);
				nodeNames.Add(nodeName);

				xmlNode = xmlNode.ParentNode;
			}

			StringBuilder path = new StringBuilder();
			// Names were gathered leaf first, so the reverse walk builds the path from the root
			// down.
			for (int i = nodePrefixes.Count - 1; i >= 0; i--)
			{
				var current = string.IsNullOrEmpty(nodePrefixes[i]) ? "" : nodePrefixes[i] + ":";
				path.Append("/" + current + nodeNames[i]);
			}

			return path.ToString();
		}
	}
}
