using System;
using System.Collections;

using LormeVexServer.Common;
using LormeVexServer.Common.Cache;
using LormeVexServer.Common.Queries;

namespace LormeVexServer.Community.Moblog
{
    /// <summary>
    /// Represents a collection of <see cref="MessageRecipient" /> instances.
    /// </summary>
    [Serializable]
    public class MessageRecipientCollection : CollectionBase, IEnumerable
    {
        /// <summary>
        /// Creates an instance of a MessageRecipient.
        /// </summary>
        public MessageRecipientCollection ()
        {
        }

        /// <summary>
        /// Adds the specified MessageRecipient to the collection.
        /// </summary>
        /// <param name="recipient">The MessageRecipient to add to the collection.</param>
        public void Add (MessageRecipient recipient)
        {
            List.Add(recipient);
        }

        /// <summary>
        /// Removes the specified MessageRecipient to the collection.
        /// </summary>
        /// <param name="recipient">The MessageRecipient to remove from the collection.</param>
        public void Remove (MessageRecipient recipient)
        {
            List.Remove(recipient);
        }

        /// <summary>
        /// Gets or sets the specified MessageRecipient in the collection.
        /// </summary>
        public MessageRecipient this[int index]
        {
            get { return (MessageRecipient)List[index]; }
            set { List[index] = value; }
        }

        /// <summary>
        /// Returns an instance of the strongly typed collection enumerator.
        /// </summary>
        /// <returns></returns>
        public MessageRecipientEnumerator GetEnumerator ()
        {
            // This returns the typed enumerator, so foreach over this class yields
            // MessageRecipient items without casts.
            return new MessageRecipientEnumerator(this);
        }

        /// <summary>
        /// Sorts the list in accordance with the specified <see cref="IComparer"/>.
        /// </summary>
        /// <param name="comparer">The comparer the IComparable collection should be sorted by.</param>
        public void Sort(IComparer comparer)
        {
            // Adapter wraps the inner list without copying it, so the sort reorders this
            // collection in place.
            ArrayList arrayList = ArrayList.Adapter(List);
            arrayList.Sort(0, arrayList.Count, comparer);
        }

        /// <summary>
        /// Returns an instance of the enumerator.
        /// </summary>
        /// <returns></returns>
        IEnumerator IEnumerable.GetEnumerator ()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// Provides a strongly-typed enumerator of MessageRecipients instances.
    /// </summary>
    [Serializable]
    public class MessageRecipientEnumerator : IEnumerator
    {
        private MessageRecipientCollection m_collection;
        /// <summary>
        /// The index starts at -1 so that the first MoveNext moves to element 0. Reading Current
        /// before that, or after the end, throws.
        /// </summary>
        private int m_index = -1;

        /// <summary>
        /// Creates an instance of the MessageRecipientEnumerator.
        /// </summary>
        /// <param name="collection">The instance of the MessageRecipientCollection that will be enumerated.</param>
        public MessageRecipientEnumerator (MessageRecipientCollection collection)
        {
            m_collection = collection;
        }

        /// <summary>
        /// Sets the enumerator to its initial position, which is before the first element in the collection.
        /// </summary>
        public void Reset ()
        {
            m_index = -1;
        }

        /// <summary>
        /// Advances the enumerator to the next element of the collection.
        /// </summary>
        /// <returns>True, if the element exists, otherwise false.</returns>
        public bool MoveNext ()
        {
            m_index++;
            // Count is read on each step, so items added during enumeration are visited and
            // removed items shorten the run; nothing detects the change.
            return (m_index < m_collection.Count);
        }

        /// <summary>
        /// Returns the current element of the collection.
        /// </summary>
        public MessageRecipient Current
        {
            get { return m_collection[m_index]; }
        }

        /// <summary>
        /// Returns the current element of the collection.
        /// </summary>
        object IEnumerator.Current
        {
            get { return Current; }
        }
    }
}
