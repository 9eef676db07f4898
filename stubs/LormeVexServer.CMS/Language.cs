// Stand-in for the CMS engine: the texts of the user interface, read from the language files of the
// site (~/lang/*.xml: <languages><language id="en">…</language></languages>). A key is an XPath below
// the language element, e.g. "/shell/cms/menu/cms".

using System.IO;
using System.Web.Hosting;
using System.Xml;

namespace LormeVexServer.Core
{
    public class LanguageManager
    {
        private static LanguageManager _instance;
        private readonly XmlDocument _texts = new XmlDocument();

        public static LanguageManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new LanguageManager(HostingEnvironment.MapPath("~/lang"));
                }
                return _instance;
            }
        }

        public LanguageManager(string folder)
        {
            _texts.AppendChild(_texts.CreateElement("languages"));
            XmlElement language = _texts.CreateElement("language");
            _texts.DocumentElement.AppendChild(language);
            if (folder != null && Directory.Exists(folder))
            {
                foreach (string file in Directory.GetFiles(folder, "*.xml"))
                {
                    XmlDocument document = new XmlDocument();
                    document.XmlResolver = null;
                    document.Load(file);
                    foreach (XmlNode node in document.SelectNodes("/languages/language[@id='en']/*"))
                    {
                        language.AppendChild(_texts.ImportNode(node, true));
                    }
                }
            }
        }

        /// <summary>
        /// The text of the key, or a note that it is missing.
        /// </summary>
        public virtual string Translate(string key)
        {
            return TranslateFallback(key, "[Missing text '" + key + "']");
        }

        /// <summary>
        /// The text of the key, or the fallback when the key has none.
        /// </summary>
        public virtual string TranslateFallback(string key, string fallback)
        {
            XmlNode node = _texts.DocumentElement.SelectSingleNode("language" + key);
            return node != null ? node.InnerText : fallback;
        }
    }
}
