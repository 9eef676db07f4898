/*
 * Configuration collection whose entries are RootElement objects, keyed by their Path.
 */
namespace LormeVexServer.Install.Configuration
{
    using System.Configuration;

    public class RootCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new RootElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            // Path is the key, so two entries with equal Path values collide.
            return ((RootElement)element).Path;
        }
    }
}
