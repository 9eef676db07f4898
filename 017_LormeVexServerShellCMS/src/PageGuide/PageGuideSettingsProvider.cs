using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Web.Hosting;
using System.Xml;

namespace LormeVexServer.Shell.CMS.PageGuide
{
    /// <summary>
    /// Provides the <see cref="PageGuideSettings"/> of the page guides listed in the site's pageGuide.config file.
    /// </summary>
    public class PageGuideSettingsProvider : IPageGuideSettingsProvider
    {
        /// <summary>
        /// XML namespace of the settings file; the data contract namespace of <see cref="PageGuideSettings"/>.
        /// </summary>
        public const string SettingsNamespace = "http://schemas.datacontract.org/2004/07/LormeVexServer.Shell.CMS.PageGuide";

        private static readonly PageGuideSettingsProvider _instance = new PageGuideSettingsProvider(HostingEnvironment.MapPath("~/pageGuide.config"));

        private readonly string _path;

        /// <summary>
        /// Gets the provider of the site's page guides.
        /// </summary>
        public static PageGuideSettingsProvider Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Creates a provider reading the given settings file.
        /// </summary>
        /// <param name="path">Path of the settings file, a &lt;pageGuides&gt; list of PageGuideSettings</param>
        public PageGuideSettingsProvider(string path)
        {
            _path = path;
        }

        /// <summary>
        /// Gets the guide settings and returns weather retrieval was possible or not.
        /// </summary>
        public bool TryLoad(string guideName, out PageGuideSettings settings)
        {
            settings = ListGuides().FirstOrDefault(guide => guide.Name == guideName);
            return settings != null;
        }

        /// <summary>
        /// Lists all existing tours; none when the settings file is missing.
        /// </summary>
        public IList<PageGuideSettings> ListGuides()
        {
            if (!File.Exists(_path))
            {
                return new List<PageGuideSettings>();
            }
            var serializer = new DataContractSerializer(typeof(List<PageGuideSettings>), "pageGuides", SettingsNamespace);
            using (XmlReader reader = XmlReader.Create(_path, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
            {
                return (List<PageGuideSettings>)serializer.ReadObject(reader);
            }
        }
    }
}
