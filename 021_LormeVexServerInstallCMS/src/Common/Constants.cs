/*
 * Internal string constants naming the default and UI binding switches.
 */
namespace LormeVexServer.Install.CMS.Common
{
    internal class Constants
    {
        internal const string DefaultBindingSwitchName = "default";
        internal const string UiBindingSwitchName = "uiBinding";
    }
}
