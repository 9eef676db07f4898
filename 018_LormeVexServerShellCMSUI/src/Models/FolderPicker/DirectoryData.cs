using System.Collections.Generic;

namespace LormeVexServer.Shell.CMS.UI.Models.FolderPicker
{
    /// <summary>
    /// DirectoryData 
    /// </summary>
    public class DirectoryData
    {
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; set; }
        /// <summary>
        /// Gets or sets the virtual path.
        /// </summary>
        /// <value>The virtual path.</value>
        public string VirtualPath { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DirectoryData"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="path">The path.</param>
        public DirectoryData(string name, string path)
        {
            Name = name;
            VirtualPath = path;
        }
    }

    /// <summary>
    /// DirectorySelectorViewData
    /// </summary>
    public class DirectorySelectorViewData
    {
        /// <summary>
        /// Gets or sets the root directories.
        /// </summary>
        /// <value>The root directories.</value>
        public IEnumerable<DirectoryData> RootDirectories { get; set; }
        /// <summary>
        /// Gets or sets the recently changed folders.
        /// </summary>
        /// <value>The recently changed folders.</value>
        public IEnumerable<DirectoryData> RecentlyChangedDirectories { get; set; }
        /// <summary>
        /// Gets or sets the favorite folders.
        /// </summary>
        /// <value>The favorite folders.</value>
        public IEnumerable<DirectoryData> FavoriteDirectories { get; set; }
    }
}
