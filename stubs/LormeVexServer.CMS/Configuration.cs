// Stand-in for the CMS engine: its configuration section <lormeVexServer> in the site's web.config:
// the site settings, the image editor's size presets and the virtual path providers of the unified
// file system.

using System;
using System.Collections.Specialized;
using System.Configuration;

namespace LormeVexServer.Configuration
{
    public class LormeVexServerSection : ConfigurationSection
    {
        public static LormeVexServerSection Instance
        {
            get { return (LormeVexServerSection)ConfigurationManager.GetSection("lormeVexServer"); }
        }

        [ConfigurationProperty("siteSettings", IsRequired = true)]
        public SiteSettingsElement SiteSettings
        {
            get { return (SiteSettingsElement)this["siteSettings"]; }
        }

        [ConfigurationProperty("imageEditor")]
        public ImageEditor.ImageEditorElement ImageEditorSettings
        {
            get { return (ImageEditor.ImageEditorElement)this["imageEditor"]; }
        }

        [ConfigurationProperty("virtualPathProviders")]
        public ProviderSettingsCollection VirtualPathProviders
        {
            get { return (ProviderSettingsCollection)this["virtualPathProviders"]; }
        }
    }

    public class SiteSettingsElement : ConfigurationElement
    {
        [ConfigurationProperty("siteUrl", IsRequired = true)]
        public string SiteUrl
        {
            get { return (string)this["siteUrl"]; }
        }

        [ConfigurationProperty("siteDisplayName")]
        public string SiteDisplayName
        {
            get { return (string)this["siteDisplayName"]; }
        }

        [ConfigurationProperty("uiUrl", DefaultValue = "~/LormeVexUI/")]
        public string UIUrl
        {
            get { return (string)this["uiUrl"]; }
        }

        [ConfigurationProperty("pageFolderVirtualPathProvider")]
        public string PageFolderVirtualPathProvider
        {
            get { return (string)this["pageFolderVirtualPathProvider"]; }
        }
    }

    /// <summary>
    /// The site settings of the configuration section.
    /// </summary>
    public class Settings
    {
        private static readonly Settings _instance = new Settings();

        public static Settings Instance
        {
            get { return _instance; }
        }

        private SiteSettingsElement Element
        {
            get { return LormeVexServerSection.Instance.SiteSettings; }
        }

        public Uri SiteUrl
        {
            get { return new Uri(Element.SiteUrl); }
        }

        public string SiteDisplayName
        {
            get { return Element.SiteDisplayName; }
        }

        public string UIUrl
        {
            get { return Element.UIUrl; }
        }

        public string PageFolderVirtualPathProviderName
        {
            get { return Element.PageFolderVirtualPathProvider; }
        }
    }
}

namespace LormeVexServer.Configuration.ImageEditor
{
    public class ImageEditorElement : ConfigurationElement
    {
        [ConfigurationProperty("sizePresets")]
        [ConfigurationCollection(typeof(PresetElement), AddItemName = "preset")]
        public PresetCollection SizePresets
        {
            get { return (PresetCollection)this["sizePresets"]; }
        }
    }

    public class PresetCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new PresetElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((PresetElement)element).Name;
        }
    }

    public class PresetElement : ConfigurationElement
    {
        [ConfigurationProperty("name", IsRequired = true, IsKey = true)]
        public string Name
        {
            get { return (string)this["name"]; }
        }

        [ConfigurationProperty("width")]
        public int Width
        {
            get { return (int)this["width"]; }
        }

        [ConfigurationProperty("height")]
        public int Height
        {
            get { return (int)this["height"]; }
        }

        [ConfigurationProperty("languageKey")]
        public string LanguageKey
        {
            get { return (string)this["languageKey"]; }
        }
    }
}
