// Stand-in for the Common framework (LormeVexServer.Common): the cache. Keys are paths of parts
// ("LormeVexServer.Common.Security", "User", "5", ...) joined by '|'; removing a key removes it and
// every key below it. Each removal raises RemovedCache with the key as given and reason Removed, even
// when nothing was cached under it, so modules can use removals as events (ConnectionLink) and pass
// them on to the other servers of a farm (Replication). A miss calls the given delegate with the given
// arguments; a null result is not kept. An entry holding entities (or a list of them) depends on their
// own keys: removing an entity's key removes every entry that holds it.

using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Web.Caching;

namespace LormeVexServer.Common.Cache
{
    public interface ICacheable
    {
        string[] CacheKey { get; }
    }

    public interface ICloneable
    {
        bool ReadOnly { get; }

        object Clone();
    }

    public static class CacheHandler
    {
        public delegate void RemoveCacheEventHandler(string key, object val, CacheItemRemovedReason reason);

        public static event RemoveCacheEventHandler RemovedCache;

        private const char SEPARATOR = '|';

        private class Entry
        {
            internal object Value;
            internal DateTime Expires;
            internal List<string> Dependencies = new List<string>();
        }

        private static readonly Dictionary<string, Entry> m_entries = new Dictionary<string, Entry>();

        public static object GetCachedObject(Delegate getter, object[] args, params string[] keyParts)
        {
            return GetCachedObject(getter, args, TimeSpan.Zero, keyParts);
        }

        /// <summary>
        /// A timeout of zero keeps the entry until it is removed.
        /// </summary>
        public static object GetCachedObject(Delegate getter, object[] args, TimeSpan timeout, params string[] keyParts)
        {
            string key = CreateCacheKey(keyParts);
            lock (m_entries)
            {
                Entry entry;
                if (m_entries.TryGetValue(key, out entry))
                {
                    if (entry.Expires > DateTime.UtcNow)
                        return entry.Value;
                    m_entries.Remove(key);
                }
            }

            object value;
            try
            {
                value = getter.DynamicInvoke(args);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }

            if (value != null)
            {
                lock (m_entries)
                {
                    Entry entry = new Entry();
                    entry.Value = value;
                    entry.Expires = timeout > TimeSpan.Zero ? DateTime.UtcNow.Add(timeout) : DateTime.MaxValue;
                    AddDependency(entry, value);
                    if (value is IEnumerable && !(value is string))
                    {
                        foreach (object item in (IEnumerable)value)
                            AddDependency(entry, item);
                    }
                    m_entries[key] = entry;
                }
            }
            return value;
        }

        /// <summary>
        /// Removes the key and everything below it. One part may be a whole key already joined.
        /// </summary>
        public static void RemoveCachedObject(params string[] keyParts)
        {
            string key = CreateCacheKey(keyParts);
            object value = null;
            lock (m_entries)
            {
                List<string> remove = new List<string>();
                foreach (KeyValuePair<string, Entry> cached in m_entries)
                {
                    if (Below(cached.Key, key) || cached.Value.Dependencies.Exists(delegate(string dependency) { return Below(dependency, key); }))
                        remove.Add(cached.Key);
                }
                foreach (string cached in remove)
                {
                    if (cached == key)
                        value = m_entries[cached].Value;
                    m_entries.Remove(cached);
                }
            }

            RemoveCacheEventHandler handler = RemovedCache;
            if (handler != null)
                handler(key, value, CacheItemRemovedReason.Removed);
        }

        /// <summary>
        /// Removes what is cached under the entity's own key.
        /// </summary>
        public static void RemoveCachedObject(object entity)
        {
            ICacheable cacheable = entity as ICacheable;
            if (cacheable != null && cacheable.CacheKey != null)
                RemoveCachedObject(cacheable.CacheKey);
        }

        private static void AddDependency(Entry entry, object value)
        {
            ICacheable cacheable = value as ICacheable;
            if (cacheable != null && cacheable.CacheKey != null)
                entry.Dependencies.Add(CreateCacheKey(cacheable.CacheKey));
        }

        private static bool Below(string key, string branch)
        {
            return key == branch || key.StartsWith(branch + SEPARATOR, StringComparison.Ordinal);
        }

        public static string CreateCacheKey(params string[] keyParts)
        {
            return string.Join(SEPARATOR.ToString(), keyParts);
        }

        public static string[] ParseCacheKey(string key)
        {
            return key.Split(SEPARATOR);
        }
    }

    /// <summary>
    /// A typed list of entities that can be cached and cloned.
    /// </summary>
    [Serializable]
    public abstract partial class CacheableCollectionBase<TItem, TCollection> : CollectionBase, ICloneable
        where TCollection : CacheableCollectionBase<TItem, TCollection>, new()
    {
        private bool m_readOnly;

        protected CacheableCollectionBase()
        {
        }

        protected CacheableCollectionBase(ICollection copyCollection)
        {
            foreach (TItem item in copyCollection)
            {
                Add(item);
            }
        }

        public void Add(TItem item)
        {
            List.Add(item);
        }

        public void Remove(TItem item)
        {
            List.Remove(item);
        }

        public TItem this[int index]
        {
            get { return (TItem)List[index]; }
        }

        public bool ReadOnly
        {
            get { return m_readOnly; }
        }

        public object Clone()
        {
            TCollection clone = new TCollection();
            foreach (TItem item in List)
            {
                clone.Add(item);
            }
            return clone;
        }
    }
}
