// Stand-in for the importer of the CMS's data packages. A package here is an XML file of pages:
//   <package><page name="..." type="page type name" language="en"><page .../></page></package>
// Import adds its pages, with the pages nested in them, below the destination page in the site's
// database (cms_page of the CMS stand-in, connection string "LormeVexServer"), in one transaction:
// a page whose type the site lacks is an error, and then nothing is imported. A page without a
// language is imported in the language of the destination page, with a warning.

using System;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Xml;
using LormeVexServer.Core;
using Npgsql;

namespace LormeVexServer.Enterprise
{
    /// <summary>
    /// What an import or export did: its warnings and errors.
    /// </summary>
    public class ImportExportLog
    {
        private readonly StringCollection _warnings = new StringCollection();
        private readonly StringCollection _errors = new StringCollection();

        public StringCollection Warnings
        {
            get { return _warnings; }
        }

        public StringCollection Errors
        {
            get { return _errors; }
        }
    }

    public abstract class ExportImportBase
    {
        private readonly ImportExportLog _log = new ImportExportLog();

        protected ExportImportBase()
        {
            CopiedContentLink = new ContentReference(0);
        }

        /// <summary>
        /// The first page the import made, the root of what it copied; ID 0 before.
        /// </summary>
        public PageReference CopiedPageLink
        {
            get { return CopiedContentLink.ToPageReference(); }
        }

        public ContentReference CopiedContentLink { get; protected set; }

        public ImportExportLog Log
        {
            get { return _log; }
        }
    }

    public class DataImporter : ExportImportBase
    {
        /// <summary>
        /// True to check the package without importing it.
        /// </summary>
        public bool IsTest { get; set; }

        /// <summary>
        /// The page the package's pages go under.
        /// </summary>
        public PageReference DestinationRoot { get; set; }

        /// <summary>
        /// The package.
        /// </summary>
        public Stream Stream { get; set; }

        public void Import()
        {
            XmlDocument package = new XmlDocument();
            package.Load(Stream);

            using (NpgsqlConnection connection = new NpgsqlConnection(ConfigurationManager.ConnectionStrings["LormeVexServer"].ConnectionString))
            {
                connection.Open();
                using (NpgsqlTransaction transaction = connection.BeginTransaction())
                {
                    string language = (string)Scalar(connection, transaction, "SELECT language FROM cms_page WHERE id = @id", "id", DestinationRoot.ID);
                    if (language == null)
                    {
                        Log.Errors.Add("The destination page " + DestinationRoot.ID + " does not exist");
                        return;
                    }
                    foreach (XmlElement page in package.DocumentElement.SelectNodes("page"))
                    {
                        int id = ImportPage(connection, transaction, page, DestinationRoot.ID, language);
                        if (ContentReference.IsNullOrEmpty(CopiedContentLink))
                        {
                            CopiedContentLink = new ContentReference(id);
                        }
                    }
                    if (Log.Errors.Count == 0 && !IsTest)
                    {
                        transaction.Commit();
                    }
                }
            }
        }

        private int ImportPage(NpgsqlConnection connection, NpgsqlTransaction transaction, XmlElement page, int parentId, string parentLanguage)
        {
            string name = page.GetAttribute("name");
            string typeName = page.GetAttribute("type");
            string language = page.GetAttribute("language");
            if (language.Length == 0)
            {
                language = parentLanguage;
                Log.Warnings.Add("The page " + name + " has no language; it is imported in " + language);
            }
            object typeId = Scalar(connection, transaction, "SELECT id FROM cms_page_type WHERE name = @name", "name", typeName);
            if (typeId == null)
            {
                Log.Errors.Add("The page type " + typeName + " of the page " + name + " does not exist");
                return 0;
            }
            int id = Convert.ToInt32(Scalar(connection, transaction, "SELECT COALESCE(MAX(id), 0) + 1 FROM cms_page"));
            Scalar(connection, transaction,
                "INSERT INTO cms_page (id, name, page_type_id, link_url, saved, changed_by, status, parent_id, language) " +
                "VALUES (@id, @name, @type, @url, now(), @by, 3, @parent, @language)",
                "id", id, "name", name, "type", typeId, "url", "/Templates/Page.aspx?id=" + id, "by", Environment.UserName, "parent", parentId, "language", language);
            foreach (XmlElement child in page.SelectNodes("page"))
            {
                ImportPage(connection, transaction, child, id, language);
            }
            return id;
        }

        private static object Scalar(NpgsqlConnection connection, NpgsqlTransaction transaction, string sql, params object[] nameValues)
        {
            using (NpgsqlCommand command = new NpgsqlCommand(sql, connection, transaction))
            {
                for (int i = 0; i < nameValues.Length; i += 2)
                {
                    command.Parameters.AddWithValue((string)nameValues[i], nameValues[i + 1]);
                }
                object value = command.ExecuteScalar();
                return value is DBNull ? null : value;
            }
        }
    }
}
