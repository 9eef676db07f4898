/*
 * Searches the CMS page tree from the root page for pages matching an optional page name and page
 * type, in an optional language, and keeps the results as RawPage objects. The constructor only
 * stores the filters. Install builds one equality criterion for each non-empty filter, runs the
 * search and fills MatchingPages, so that property stays null until Install has been called.
 */
using System.Collections.Generic;
using LormeVexServer.Core;
using LormeVexServer.Filters;
using System.Linq;

namespace LormeVexServer.Install.CMS.Common
{
    /// <summary>
    /// Finds all pages mathing a specific criteria
    /// </summary>
    public class FindMatchingPages : LormeVexServerCMSWrapper
    {
        public FindMatchingPages(string pageName, string pageTypeName, string language)
        {
            PageName = pageName;
            PageTypeName = pageTypeName;
            Language = language;
        }

        /// <summary>
        /// Page name
        /// </summary>
        public string PageName { get; set; }

        /// <summary>
        /// Page type name
        /// </summary>
        public string PageTypeName { get; set; }

        /// <summary>
        /// Page language
        /// </summary>
        public string Language { get; set; }

        /// <summary>
        /// List of pages Raw object
        /// </summary>
        public IList<RawPage> MatchingPages { get; set; }

        /// <summary>
        /// Do the installer operation (find matching pages)
        /// </summary>
        public override void Install()
        {
            // Filters that are null or empty add no criterion, so with both PageName and
            // PageTypeName empty the collection passed to the search has no entries.
            PropertyCriteriaCollection criterias = new PropertyCriteriaCollection();

            if (!string.IsNullOrEmpty(PageName))
            {
                PropertyCriteria criteria = new PropertyCriteria();
                criteria.Condition = CompareCondition.Equal;
                criteria.IsNull = false;
                criteria.Name = @"PageName";
                criteria.Required = true;
                criteria.Type = PropertyDataType.String;
                criteria.Value = PageName;
                criterias.Add(criteria);
            }

            if (!string.IsNullOrEmpty(PageTypeName))
            {
                PropertyCriteria criteria = new PropertyCriteria();
                criteria.Condition = CompareCondition.Equal;
                criteria.IsNull = false;
                criteria.Name = @"PageTypeName";
                criteria.Required = true;
                // Unlike the name filter, the page type criterion is typed as
                // PropertyDataType.PageType, while its value is still the type name string.
                criteria.Type = PropertyDataType.PageType;
                criteria.Value = PageTypeName;
                criterias.Add(criteria);
            }

            // The search starts at ContentReference.RootPage. A null or empty Language selects the
            // master language; otherwise a LanguageSelector is built from the given code, e.g.
            // "en". Each hit is converted with ToRawPage and the sequence is materialized with
            // ToList.
            MatchingPages = DataFactory.Instance.FindAllPagesWithCriteria(
                    ContentReference.RootPage,
                    criterias,
                    null,
                    string.IsNullOrEmpty(Language) ? LormeVexServer.Core.LanguageSelector.MasterLanguage() : new LormeVexServer.Core.LanguageSelector(Language)
                ).Select(p => p.ToRawPage()).ToList();
        }
    }
}
