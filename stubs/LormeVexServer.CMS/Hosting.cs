// Stand-in for the CMS engine: the unified file system. Each virtual path provider of the configuration
// section (<virtualPathProviders>: name, virtualPath, physicalPath below the site, virtualName) maps a
// virtual root such as "/Global/" to a folder of the site. Files are versioning files: their check-out
// (table cms_file_checkout) and check-in (a change in the change log) are kept in the database, as are
// the access rights of the directories (cms_directory_access: the rights of a directory are those of
// the nearest directory at or above it that has entries).

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Hosting;
using LormeVexServer.ChangeLog;
using LormeVexServer.Configuration;
using LormeVexServer.Security;
using Npgsql;

namespace LormeVexServer.BaseLibrary.IO
{
    public static class StreamConsumer
    {
        public static void CopyToEnd(Stream source, Stream target)
        {
            source.CopyTo(target);
        }
    }
}

namespace LormeVexServer.Web.Hosting
{
    public static class GenericHostingEnvironment
    {
        private static UnifiedVirtualPathProvider _provider;

        /// <summary>
        /// The unified file system of the site.
        /// </summary>
        public static VirtualPathProvider VirtualPathProvider
        {
            get
            {
                if (_provider == null)
                {
                    _provider = new UnifiedVirtualPathProvider(LormeVexServerSection.Instance.VirtualPathProviders);
                }
                return _provider;
            }
        }
    }

    public class VirtualPathHandler
    {
        private static readonly VirtualPathHandler _instance = new VirtualPathHandler();

        public static VirtualPathHandler Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// The root of the page folders: the root of the provider the site settings name.
        /// </summary>
        public static string PageDirectoryRootVirtualPath
        {
            get { return Instance.NameToVirtualPathMapping[Settings.Instance.PageFolderVirtualPathProviderName]; }
        }

        /// <summary>
        /// Provider name to the provider's virtual root.
        /// </summary>
        public IDictionary<string, string> NameToVirtualPathMapping
        {
            get { return ((UnifiedVirtualPathProvider)GenericHostingEnvironment.VirtualPathProvider).Providers.ToDictionary(p => p.ProviderName, p => p.VirtualPathRoot); }
        }

        public VirtualDirectory GetDirectory(string virtualPath, bool bypassAccessCheck)
        {
            return GenericHostingEnvironment.VirtualPathProvider.GetDirectory(virtualPath);
        }
    }

    /// <summary>
    /// One provider of the unified file system.
    /// </summary>
    public class UnifiedProvider
    {
        public string ProviderName { get; set; }
        public string VirtualPathRoot { get; set; }
        public string PhysicalPath { get; set; }
        public NameValueCollection ConfigurationParameters { get; set; }

        internal string MapPath(string virtualPath)
        {
            string relative = virtualPath.Substring(VirtualPathRoot.Length).TrimEnd('/');
            return Path.Combine(PhysicalPath, relative.Replace('/', Path.DirectorySeparatorChar));
        }
    }

    public class UnifiedVirtualPathProvider : VirtualPathProvider
    {
        public UnifiedVirtualPathProvider(ProviderSettingsCollection settings)
        {
            Providers = new List<UnifiedProvider>();
            foreach (ProviderSettings setting in settings)
            {
                UnifiedProvider provider = new UnifiedProvider();
                provider.ProviderName = setting.Name;
                provider.ConfigurationParameters = setting.Parameters;
                provider.VirtualPathRoot = VirtualPathUtility.AppendTrailingSlash(Normalize(setting.Parameters["virtualPath"]));
                provider.PhysicalPath = HostingEnvironment.MapPath("~/" + setting.Parameters["physicalPath"]);
                Providers.Add(provider);
            }
        }

        public IList<UnifiedProvider> Providers { get; private set; }

        public override bool DirectoryExists(string virtualDir)
        {
            string path;
            UnifiedProvider provider = Find(virtualDir, out path);
            return provider != null && Directory.Exists(provider.MapPath(path));
        }

        public override bool FileExists(string virtualPath)
        {
            string path;
            UnifiedProvider provider = Find(virtualPath, out path);
            return provider != null && File.Exists(provider.MapPath(path));
        }

        public override VirtualDirectory GetDirectory(string virtualDir)
        {
            string path;
            UnifiedProvider provider = Find(VirtualPathUtility.AppendTrailingSlash(virtualDir), out path);
            return provider != null && Directory.Exists(provider.MapPath(path)) ? new UnifiedDirectory(provider, path) : null;
        }

        public override VirtualFile GetFile(string virtualPath)
        {
            string path;
            UnifiedProvider provider = Find(virtualPath, out path);
            return provider != null && File.Exists(provider.MapPath(path)) ? new VersioningFile(provider, path) : null;
        }

        private UnifiedProvider Find(string virtualPath, out string path)
        {
            path = virtualPath == null ? null : Normalize(virtualPath);
            string p = path;
            return p == null ? null : Providers.Where(provider => VirtualPathUtility.AppendTrailingSlash(p).StartsWith(provider.VirtualPathRoot, StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(provider => provider.VirtualPathRoot.Length).FirstOrDefault();
        }

        private static string Normalize(string virtualPath)
        {
            return virtualPath.StartsWith("~") ? VirtualPathUtility.ToAbsolute(virtualPath) : virtualPath;
        }
    }

    public class UnifiedDirectory : VirtualDirectory
    {
        private readonly string _physicalPath;

        public UnifiedDirectory(UnifiedProvider provider, string virtualPath)
            : base(VirtualPathUtility.AppendTrailingSlash(virtualPath))
        {
            Provider = provider;
            _physicalPath = provider.MapPath(VirtualPath);
        }

        public UnifiedProvider Provider { get; private set; }

        public override IEnumerable Directories
        {
            get { return Directory.GetDirectories(_physicalPath).OrderBy(d => d).Select(d => new UnifiedDirectory(Provider, VirtualPath + Path.GetFileName(d) + "/")).ToList(); }
        }

        public override IEnumerable Files
        {
            get { return Directory.GetFiles(_physicalPath).OrderBy(f => f).Select(f => new VersioningFile(Provider, VirtualPath + Path.GetFileName(f))).ToList(); }
        }

        public override IEnumerable Children
        {
            get { return Directories.Cast<object>().Concat(Files.Cast<object>()).ToList(); }
        }

        public UnifiedFile CreateFile(string name)
        {
            File.Create(Path.Combine(_physicalPath, name)).Dispose();
            return new VersioningFile(Provider, VirtualPath + name);
        }

        public UnifiedDirectory CreateSubdirectory(string name)
        {
            Directory.CreateDirectory(Path.Combine(_physicalPath, name));
            UnifiedDirectory directory = new UnifiedDirectory(Provider, VirtualPath + name + "/");
            ChangeLogProvider.Add(3, 1, PrincipalInfo.CurrentPrincipal.Identity.Name, null, directory.VirtualPath, null);
            return directory;
        }

        /// <summary>
        /// Whether the current user has the access level on this directory.
        /// </summary>
        public bool QueryDistinctAccess(AccessLevel access)
        {
            AccessControlList acl = new AccessControlList();
            using (NpgsqlConnection connection = Database.Open())
            using (NpgsqlCommand command = Database.Command(connection,
                "SELECT principal, access FROM cms_directory_access WHERE virtual_path = (" +
                "SELECT virtual_path FROM cms_directory_access WHERE @path ILIKE virtual_path || '%' ORDER BY length(virtual_path) DESC LIMIT 1)",
                "path", VirtualPath))
            using (NpgsqlDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    acl.Add(reader.GetString(0), (AccessLevel)reader.GetInt32(1));
                }
            }
            return acl.QueryDistinctAccess(access);
        }
    }

    public interface IVersioningFile
    {
        bool IsCheckedOut { get; }
        string CheckedOutBy { get; }
        void CheckOut();
        void CheckIn(string comment);
        void UndoCheckOut();
    }

    public class UnifiedFile : VirtualFile
    {
        public UnifiedFile(UnifiedProvider provider, string virtualPath)
            : base(virtualPath)
        {
            Provider = provider;
        }

        public UnifiedProvider Provider { get; private set; }

        public override Stream Open()
        {
            return Open(FileMode.Open, FileAccess.Read);
        }

        public Stream Open(FileMode mode, FileAccess access)
        {
            return new FileStream(Provider.MapPath(VirtualPath), mode, access);
        }

        public bool TryAsVersioningFile(out IVersioningFile versioningFile)
        {
            versioningFile = this as IVersioningFile;
            return versioningFile != null;
        }
    }

    public class VersioningFile : UnifiedFile, IVersioningFile
    {
        public VersioningFile(UnifiedProvider provider, string virtualPath)
            : base(provider, virtualPath)
        {
        }

        public bool IsCheckedOut
        {
            get { return CheckedOutBy != null; }
        }

        public string CheckedOutBy
        {
            get
            {
                using (NpgsqlConnection connection = Database.Open())
                using (NpgsqlCommand command = Database.Command(connection, "SELECT checked_out_by FROM cms_file_checkout WHERE virtual_path = @path", "path", VirtualPath))
                {
                    return command.ExecuteScalar() as string;
                }
            }
        }

        public void CheckOut()
        {
            Execute("INSERT INTO cms_file_checkout (virtual_path, checked_out_by) VALUES (@path, @user) ON CONFLICT (virtual_path) DO NOTHING");
        }

        public void CheckIn(string comment)
        {
            Execute("DELETE FROM cms_file_checkout WHERE virtual_path = @path");
            ChangeLogProvider.Add(2, 1, PrincipalInfo.CurrentPrincipal.Identity.Name, null, VirtualPath, null);
        }

        public void UndoCheckOut()
        {
            Execute("DELETE FROM cms_file_checkout WHERE virtual_path = @path");
        }

        private void Execute(string sql)
        {
            using (NpgsqlConnection connection = Database.Open())
            using (NpgsqlCommand command = Database.Command(connection, sql, "path", VirtualPath, "user", PrincipalInfo.CurrentPrincipal.Identity.Name))
            {
                command.ExecuteNonQuery();
            }
        }
    }
}
