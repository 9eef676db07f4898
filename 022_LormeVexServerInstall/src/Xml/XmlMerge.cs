/*
 * Merges elements from one XML tree into another. Each merge element is looked up among the
 * children of the matching original node by name plus optional key attributes. It is copied in
 * when absent, or its attributes and text are merged when present, and then its children are
 * processed against the found or new node. Two control attributes steer the merge and are never
 * copied: __keyAttributes lists the attribute names used for matching, and __firstChild set to
 * true inserts a new element before the existing children instead of appending it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using System.Collections.Specialized;

namespace LormeVexServer.Install.Xml {
	internal class XmlMerge {

		#region Fields
		private const string keyAttributesAttributeName = "__keyAttributes";
		private const string firstChildAttributeName = "__firstChild";
		XmlNamespaceManager _xmlNsManager = null;
		bool _skipExisting = true;

		#endregion

		#region Constructors
		internal XmlMerge(XmlNamespaceManager xmlNsManager) {
			_xmlNsManager = xmlNsManager;
		}

		internal XmlMerge(XmlNamespaceManager xmlNsManager, bool skipExisting) {
			_xmlNsManager = xmlNsManager;
			_skipExisting = skipExisting;
		} 
		#endregion
		#region Methods
		internal void MergeNodesRecursive(XmlNodeList nodes, XmlNode baseOrgNode) {
			string orgPath;
			XmlNode orgNode;
			bool firstChild;
			foreach(XmlNode node in nodes) {
				if(node.NodeType == XmlNodeType.Element) {

					orgPath = "";
					
					//If namespace is specified, build namespacepath
					if(_xmlNsManager != null) {
						// The prefix comes from the original parent's namespace, so merge elements
						// are looked up in that namespace whatever namespace they had in the merge
						// document.
						string prefix = _xmlNsManager.LookupPrefix(baseOrgNode.NamespaceURI);
						orgPath = String.IsNullOrEmpty(prefix) ? "" : prefix + ":";
					}

					// With no key attributes the criteria are empty, so the first child with the
					// same name is taken as the match.
					orgNode = baseOrgNode.SelectSingleNode(orgPath + node.Name + AttributeMatchCriteria(node), _xmlNsManager);

					if(orgNode == null) {
						orgNode = CopyNode(baseOrgNode, node);
						firstChild = false; //No need to set attribute when it does not exists
						if (baseOrgNode.FirstChild != null && node.Attributes.GetNamedItem(firstChildAttributeName) != null && Boolean.TryParse(node.Attributes[firstChildAttributeName].Value, out firstChild) && firstChild != false)
							baseOrgNode.InsertBefore(orgNode, baseOrgNode.FirstChild);
						else
							baseOrgNode.AppendChild(orgNode);
					} else {
						// When _skipExisting is false, an existing match whose merge element has
						// no children keeps its attributes and text unchanged.
						if(node.HasChildNodes || _skipExisting)
							MergeNodes(orgNode, node);
					}

					// Recursion uses the found or newly inserted node as the parent, so nested
					// merge elements end up under it.
					if(node.HasChildNodes)
						MergeNodesRecursive(node.ChildNodes, orgNode);
				}
			}
		}

		internal XmlNode CopyNode(XmlNode orgNode, XmlNode node) {
			// The new element takes the original parent's namespace URI. Only its first text child
			// is copied here, because child elements are added by the recursive merge.
			XmlNode newNode = orgNode.OwnerDocument.CreateElement(node.Name, orgNode.NamespaceURI);
			XmlNode newNodeChildNode;
			if(node.HasChildNodes && node.FirstChild.NodeType == XmlNodeType.Text) {
				newNodeChildNode = orgNode.OwnerDocument.CreateTextNode(node.FirstChild.Value);
				newNode.AppendChild(newNodeChildNode);
			}
			XmlAttribute newAttribute;
			foreach(XmlAttribute nodeAttribute in node.Attributes) {
				if(nodeAttribute.Name == keyAttributesAttributeName || nodeAttribute.Name == firstChildAttributeName)//We don't want to copy this command to the origin node
					continue;
				newAttribute = orgNode.OwnerDocument.CreateAttribute(nodeAttribute.Name);
				newAttribute.Value = nodeAttribute.Value;
				newNode.Attributes.Append(newAttribute);
			}
			return newNode;
		}

		internal void MergeNodes(XmlNode orginalNode, XmlNode mergeNode) {
			XmlNode copy;
			//If merging element where origin element has no child yet, then use the mergeNode val
			//Note: this will override the existing node value
			if(mergeNode.HasChildNodes && mergeNode.FirstChild.NodeType == XmlNodeType.Text && !orginalNode.HasChildNodes) {
				// An original with no children receives the merge text, and when both start with
				// text the original text is overwritten. In other cases, such as an original whose
				// first child is an element, the text is left alone.
				copy = orginalNode.OwnerDocument.CreateTextNode(mergeNode.FirstChild.Value);
				orginalNode.AppendChild(copy);
			} else if(mergeNode.HasChildNodes && mergeNode.FirstChild.NodeType == XmlNodeType.Text && orginalNode.HasChildNodes && orginalNode.FirstChild.NodeType == XmlNodeType.Text) {
				orginalNode.FirstChild.Value = mergeNode.FirstChild.Value;
			}
			XmlAttribute copy2;
			foreach(XmlAttribute attribute in mergeNode.Attributes) {
				if(attribute.Name == keyAttributesAttributeName || attribute.Name == firstChildAttributeName) //We don't want to copy this command to the origin node
					continue;
				// Matching attributes are overwritten and missing ones added; original attributes
				// that the merge node lacks are kept.
				if(orginalNode.Attributes[attribute.Name] != null)
					orginalNode.Attributes[attribute.Name].Value = attribute.Value;
				else {
					copy2 = orginalNode.OwnerDocument.CreateAttribute(attribute.Name);
					copy2.Value = attribute.Value;
					orginalNode.Attributes.Append(copy2);
				}
			}
		}

		string AttributeMatchCriteria(XmlNode node) {
			StringBuilder criteria = new StringBuilder();
			StringCollection attributesToMatch = new StringCollection();

			XmlAttribute keyAttributeCommand = node.Attributes[keyAttributesAttributeName];

			if(keyAttributeCommand != null && !String.IsNullOrEmpty(keyAttributeCommand.Value)) {
				string attributes = node.Attributes[keyAttributesAttributeName].Value;
				// For __keyAttributes="name, path" the trimmed names name and path are matched. A
				// listed name that the element lacks adds no condition.
				string[] attributeSplit = attributes.Split(new char[] { ',' });

				for(int i = 0; i < attributeSplit.Length; i++) {
					attributesToMatch.Add(attributeSplit[i].Trim());
				}
			}

			foreach(XmlAttribute attribute in node.Attributes) {
				if(attributesToMatch.Contains(attribute.Name)) {
					if(criteria.Length > 0)
						criteria.Append(" and @");
					else
						criteria.Append("@");
					criteria.Append(attribute.Name);
					criteria.Append("=\"");
					criteria.Append(attribute.Value);
					criteria.Append("\"");
				}
			}

			// The predicate is wrapped only when it is not empty, giving for example [@name="a"
			// and @path="b"] in the element's own attribute order.
			if(criteria.Length > 0) {
				criteria.Insert(0, "[");
				criteria.Append("]");
			}

			return criteria.ToString();
		}

		protected string GetPathForNode(XmlNode xmlNode) {

			List<string> prefixParts = new List<string>();
			List<string> nodeNames = new List<string>();

			// Stops at the node without a parent, so the document node itself is not part of the
			// path. Names are collected leaf-first and emitted in reverse, for example
			// "/x:configuration/x:appSettings".
			while(xmlNode.ParentNode != null) {
				string prefix = _xmlNsManager.LookupPrefix(xmlNode.NamespaceURI);
				string nodeName = xmlNode.Name;
				prefixParts.Add(prefix);
				nodeNames.Add(nodeName);
				xmlNode = xmlNode.ParentNode;
			}
			StringBuilder sbMessage = new StringBuilder();
			int counter = 0;
			int prefixSize = prefixParts.Count;
			for(counter = prefixSize - 1; counter >= 0; counter--) {
				string prefixPart = string.IsNullOrEmpty(prefixParts[counter]) ? "" : prefixParts[counter] + ":";
				sbMessage.Append("/" + prefixPart + nodeNames[counter]);
			}

			return sbMessage.ToString();
		}
		#endregion
	}
}
