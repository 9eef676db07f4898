/*
 * Lists the search provider choices; only one is defined.
 */
namespace LormeVexServer.Commerce.Wizard
{
    public enum SearchProvider
    {
        /// <summary>
        /// As the first member, its value is 0, the enum's default.
        /// </summary>
        LuceneSearchProvider
    }
}
