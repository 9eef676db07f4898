// Stand-in for Silverlight's IsolatedStorageSettings: the application's key/value settings. Kept in
// memory only; Save stores nothing.

using System.Collections.Generic;

namespace System.IO.IsolatedStorage
{
    public sealed class IsolatedStorageSettings
    {
        private static IsolatedStorageSettings applicationSettings = new IsolatedStorageSettings();
        private Dictionary<string, object> values = new Dictionary<string, object>();

        public static IsolatedStorageSettings ApplicationSettings
        {
            get { return applicationSettings; }
        }

        public object this[string key]
        {
            get { return values[key]; }
            set { values[key] = value; }
        }

        public bool TryGetValue<T>(string key, out T value)
        {
            object stored;
            if (values.TryGetValue(key, out stored) && stored is T)
            {
                value = (T)stored;
                return true;
            }
            value = default(T);
            return false;
        }

        /// <summary>
        /// Never fails, unlike Silverlight's Save, which throws IsolatedStorageException when the
        /// storage quota is too small.
        /// </summary>
        public void Save()
        {
        }
    }
}
