using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Runtime.Serialization;
using System.Windows;
using LormeVexServer.Trace.Silverlight.Controls;

namespace LormeVexServer.Trace.Silverlight.Settings
{
    /// <summary>
    /// The saved layout of one page: where it was and whether it was expanded. The layout of the
    /// whole tree is kept in isolated storage under "NodeSettings".
    /// </summary>
    [DataContract]
    public class NodeSettings
    {
        private const string StorageKey = "NodeSettings";

        public NodeSettings()
        {
        }

        public NodeSettings(NodeShape shape)
        {
            Id = shape.Node.Id;
            IsExpanded = shape.Node.IsExpanded;
            Position = shape.Position;
        }

        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public bool IsExpanded { get; set; }

        [DataMember]
        public Point Position { get; set; }

        /// <summary>
        /// Null when no layout was saved for the page.
        /// </summary>
        public static NodeSettings GetSettings(string nodeId)
        {
            List<NodeSettings> saved;
            if (IsolatedStorageSettings.ApplicationSettings.TryGetValue(StorageKey, out saved))
            {
                return saved.Find(s => s.Id == nodeId);
            }
            return null;
        }

        public static void Save(List<NodeSettings> settings)
        {
            IsolatedStorageSettings.ApplicationSettings[StorageKey] = settings;
            IsolatedStorageSettings.ApplicationSettings.Save();
        }
    }
}
