// Stand-in for the Common framework (LormeVexServer.Common): translations. GetTranslation looks the
// key up in the language files of the application: every lang/*.xml under the application folder
// (<languages><language id="en"><translation key="...">text</translation></language></languages>),
// for the UI culture of the thread, else English; a key found nowhere is returned as it is.

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Xml;

namespace LormeVexServer.Common.Globalization
{
    public static class GlobalizationHandler
    {
        private static Dictionary<string, Dictionary<string, string>> m_languages;

        public static string GetTranslation(string key)
        {
            Dictionary<string, Dictionary<string, string>> languages = Languages;
            string text;
            foreach (string language in new string[] { Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName, "en" })
            {
                Dictionary<string, string> translations;
                if (languages.TryGetValue(language, out translations) && translations.TryGetValue(key, out text))
                    return text;
            }
            return key;
        }

        private static Dictionary<string, Dictionary<string, string>> Languages
        {
            get
            {
                lock (typeof(GlobalizationHandler))
                {
                    if (m_languages != null)
                        return m_languages;
                    m_languages = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
                    string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
                    foreach (string folder in new string[] { Path.Combine(baseDirectory, "lang"), Path.Combine(Path.Combine(baseDirectory, "bin"), "lang") })
                    {
                        if (!Directory.Exists(folder))
                            continue;
                        foreach (string file in Directory.GetFiles(folder, "*.xml"))
                        {
                            XmlDocument document = new XmlDocument();
                            document.Load(file);
                            foreach (XmlElement language in document.SelectNodes("/languages/language"))
                            {
                                Dictionary<string, string> translations;
                                if (!m_languages.TryGetValue(language.GetAttribute("id"), out translations))
                                    m_languages[language.GetAttribute("id")] = translations = new Dictionary<string, string>();
                                foreach (XmlElement translation in language.SelectNodes("translation"))
                                    translations[translation.GetAttribute("key")] = translation.InnerText;
                            }
                        }
                    }
                    return m_languages;
                }
            }
        }
    }
}
