/*
 * Reads product-to-module compatibility rules from an XML document, given directly or loaded from
 * a path, pairing a named product version range with a named module version range for each
 * compatibility element.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using LormeVexServer.Install.Common;

namespace LormeVexServer.Install.MetaData
{
	public class XmlCompatibilityMatrixData : ICompatibilityMatrixData
	{
		public XmlCompatibilityMatrixData(XDocument document)
		{
			Data = document;
		}

		public XmlCompatibilityMatrixData(string pathToXml)
		{
			// A missing file yields an empty document, so Compatibilities produces no entries.
			if (File.Exists(pathToXml))
				Data = XDocument.Load(pathToXml);
			else
				Data = new XDocument();
		}

		private XDocument Data { get; set; }

		public IEnumerable<ProductModuleCompatibility> Compatibilities
		{
			get
			{
				if (Data != null)
					return from d in Data.Descendants()
						   where (d.Name == "compatibility")
						   select d into descendent
						   let productVersions = descendent.Element("product")
							   .Attribute("versions").Value.Split('-')
						   let moduleVersions = descendent.Element("module")
							   .Attribute("shippedWithProductVersions").Value.Split('-')
						   let productRange = productVersions.Length == 2
							   ? new VersionRange(productVersions[0], productVersions[1])
							   : new VersionRange(productVersions[0])
						   let moduleRange = moduleVersions.Length == 2
							   ? new VersionRange(moduleVersions[0], moduleVersions[1])
							   : new VersionRange(moduleVersions[0])
						   select new ProductModuleCompatibility
						   {
							   Product = new ComponentVersion
							   {
								   Name = descendent.Element("product").Attribute("name").Value,
								   Versions = productRange
							   },
							   Module = new ComponentVersion
							   {
								   Name = descendent.Element("module").Attribute("name").Value,
								   Versions = moduleRange
							   }
						   };

				return new List<ProductModuleCompatibility>();
			}
		}
	}
}
