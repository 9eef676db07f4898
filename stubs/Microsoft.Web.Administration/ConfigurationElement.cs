// Stand-in for the IIS 7 configuration API (Microsoft.Web.Administration): the shapes that sites,
// applications, virtual directories, bindings and application pools share. An entry is a view on
// its element of the applicationHost.config-style document; a collection is a view on the entries
// of one name under an owner element (or under a container child of the owner, as <bindings>).

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public abstract class ConfigurationElement
    {
        private XElement _element;

        internal ConfigurationElement(XElement element)
        {
            _element = element;
        }

        internal XElement Element
        {
            get { return _element; }
        }
    }

    public abstract class ConfigurationElementCollectionBase<T> : IEnumerable<T> where T : ConfigurationElement
    {
        private XElement _owner;
        private string _containerName;
        private string _itemName;

        internal ConfigurationElementCollectionBase(XElement owner, string containerName, string itemName)
        {
            _owner = owner;
            _containerName = containerName;
            _itemName = itemName;
        }

        internal XElement Owner
        {
            get { return _owner; }
        }

        private IEnumerable<XElement> ItemElements
        {
            get
            {
                XElement container = _containerName == null ? _owner : _owner.Element(_containerName);
                return container == null ? Enumerable.Empty<XElement>() : container.Elements(_itemName);
            }
        }

        internal abstract T Wrap(XElement element);

        public int Count
        {
            get { return ItemElements.Count(); }
        }

        /// <summary>
        /// The entry at that position, in the order of the file.
        /// </summary>
        public T this[int index]
        {
            get
            {
                int i = 0;
                foreach (XElement element in ItemElements)
                {
                    if (i == index)
                    {
                        return Wrap(element);
                    }
                    i++;
                }
                throw new ArgumentOutOfRangeException("index");
            }
        }

        /// <summary>
        /// The entry whose attribute has that value (compared without regard to case), or null.
        /// </summary>
        internal T Find(string attributeName, string value)
        {
            XElement element = ServerManager.FindByAttribute(ItemElements, attributeName, value);
            return element == null ? null : Wrap(element);
        }

        /// <summary>
        /// Adds the entry after the last one of its kind, unless an entry with the same key is
        /// there already.
        /// </summary>
        internal void AddUnique(XElement element, string keyAttribute, string duplicate)
        {
            if (Find(keyAttribute, (string)element.Attribute(keyAttribute)) != null)
            {
                throw new InvalidOperationException("Cannot add duplicate collection entry: " + duplicate);
            }
            ServerManager.AddAfterLast(_owner, element);
        }

        public void Remove(T element)
        {
            element.Element.Remove();
        }

        public IEnumerator<T> GetEnumerator()
        {
            List<T> entries = new List<T>();
            foreach (XElement element in ItemElements)
            {
                entries.Add(Wrap(element));
            }
            return entries.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
