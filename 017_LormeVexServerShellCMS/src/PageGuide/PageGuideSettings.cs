using LormeVexServer.Core;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Linq;

namespace LormeVexServer.Shell.CMS.PageGuide
{
    /// <summary>
    /// Data object which holds the settings for a certain page guide instance.
    /// </summary>
    [DataContract]
    public class PageGuideSettings
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public PageGuideSettings()
        {
            // The list is created here because the setter is private; callers fill it through the
            // getter.
            Properties = new List<string>();
        }

        /// <summary>
        /// Gets or sets the name for this tour.
        /// </summary>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the title for this tour.
        /// </summary>
        [DataMember]
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets the destination pageId for this tour - the page that will be opened after clicking the final guide.
        /// </summary>
        [DataMember]
        public PageReference DestinationPageId { get; set; }

        /// <summary>
        /// Gets or set which page type this guide should or should not apply to.
        /// </summary>
        [DataMember]
        public string PageTypeName {get; set;}

        /// <summary>
        /// Gets<see cref="PropertyDataCollection"/> containing <see cref="PropertyData"/> containing required properties and all of the extra ones that has been specified by the user.
        /// </summary>
        /// <param name="page"></param>
        /// <returns></returns>
        public PropertyDataCollection FilterProperties(PageData page)
        {
            PropertyDataCollection properties = new PropertyDataCollection();
            // PageName is always added first unless it is listed explicitly, in which case it
            // takes its listed place. The check ignores case, but the lookup below uses the listed
            // spelling.
            if (String.IsNullOrEmpty(Properties.FirstOrDefault(p => p.Equals("PageName", StringComparison.OrdinalIgnoreCase))))
            {
                properties.Add(page.Property["PageName"]);
            }
            foreach (var p in Properties)
            {
                // Names that are not found on the page give null and are skipped, so unknown names
                // in Properties are ignored.
                PropertyData prop = page.Property[p];
                if (prop != null)
                {
                    properties.Add(prop);
                }
            }

            // Required properties not listed by the user are appended after the listed ones, so a
            // guide can never leave them out.
            foreach (var prop in page.Property.Where(p => p.IsRequired && p.IsPropertyData))
            {
                // Contains stops duplicates from this pass only; a name listed twice in Properties
                // is still added twice.
                if (!properties.Contains(prop))
                {
                    properties.Add(prop);
                }
            }

            return properties;
        }

        /// <summary>
        /// Gets or sets a semicolon separated list of TinyMCE buttons that should be disabled on this guide (including a pop up window if set).
        /// </summary>
        [DataMember]
        public string DisabledTinyMceTools { get; set; }

        /// <summary>
        /// Gets the list of guide properties, it is possible to sort by adding in the preferred order.Try not to use to many properties in one guide!
        /// </summary>
        [DataMember]
        public List<string> Properties { get; private set; }

    }
}
