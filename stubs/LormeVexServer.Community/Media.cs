// Stand-in for the Community image gallery (LormeVexServer.Community.ImageGallery), document archive
// (LormeVexServer.Community.DocumentArchive) and MyPage (LormeVexServer.Community.MyPage) modules:
// galleries of images and archives of documents, their content kept in the database
// (tblLormeVexServerCommunityImage/Document), and each user's MyPage with its own gallery and
// archive, made the first time the page is asked for. A MyPage query selects pages by their users'
// attribute values.

using System;
using System.Collections;
using System.Data.Common;
using System.IO;
using LormeVexServer.Common;
using LormeVexServer.Common.Data;
using LormeVexServer.Common.Queries;
using LormeVexServer.Common.Security;

namespace LormeVexServer.Community.ImageGallery
{
    public partial class ImageGallery
    {
        private int m_id;
        private readonly string m_name;

        public ImageGallery(string name) : this(-1, name)
        {
        }

        protected internal ImageGallery(int id, string name)
        {
            m_id = id;
            m_name = name;
        }

        public int ID
        {
            get { return m_id; }
        }

        public string Name
        {
            get { return m_name; }
        }

        internal void SetID(int id)
        {
            m_id = id;
        }
    }

    public partial class Image
    {
        private int m_id;
        private string m_name;
        private string m_description;
        private int m_imageGalleryId;
        private byte[] m_data;

        /// <summary>A new image read from the stream.</summary>
        public Image(string name, string description, Stream stream) : this(-1, name, description, -1, ReadAll(stream))
        {
        }

        protected internal Image(int id, string name, string description, int imageGalleryId, byte[] data)
        {
            m_id = id;
            m_name = name;
            m_description = description;
            m_imageGalleryId = imageGalleryId;
            m_data = data;
        }

        public int ID
        {
            get { return m_id; }
        }

        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public string Description
        {
            get { return m_description; }
            set { m_description = value; }
        }

        public ImageGallery ImageGallery
        {
            get { return ImageGalleryHandler.GetImageGallery(m_imageGalleryId); }
            set { m_imageGalleryId = value != null ? value.ID : -1; }
        }

        public byte[] Data
        {
            get { return m_data; }
        }

        internal int ImageGalleryId
        {
            get { return m_imageGalleryId; }
        }

        internal static byte[] ReadAll(Stream stream)
        {
            MemoryStream memory = new MemoryStream();
            stream.CopyTo(memory);
            return memory.ToArray();
        }
    }

    public class ImageGalleryModule : IModule
    {
        public string AdministrationControl
        {
            get { return null; }
        }

        public string Name
        {
            get { return "Image Gallery"; }
        }

        public string UniqueName
        {
            get { return "ImageGallery"; }
        }

        public void OnApplicationStart(CommunityContext context)
        {
        }
    }

    public partial class ImageGalleryHandler
    {
        public static ImageGallery AddImageGallery(ImageGallery gallery)
        {
            gallery.SetID(Convert.ToInt32(DatabaseHandler.GetScalar("spLormeVexServerCommunityAddImageGallery", gallery.Name)));
            return gallery;
        }

        public static ImageGallery GetImageGallery(int id)
        {
            if (id < 1)
                return null;
            using (DbDataReader reader = DatabaseHandler.GetReader("spLormeVexServerCommunityGetImageGallery", id))
            {
                return reader.Read() ? new ImageGallery(reader.GetInt32(0), reader.GetString(1)) : null;
            }
        }

        public static Image AddImage(Image image)
        {
            int id = Convert.ToInt32(DatabaseHandler.GetScalar(DatabaseHandler.InTransaction, "spLormeVexServerCommunityAddImage",
                image.ImageGalleryId, image.Name, image.Description, image.Data));
            return GetImage(id);
        }

        public static Image GetImage(int id)
        {
            using (DbDataReader reader = DatabaseHandler.GetReader("spLormeVexServerCommunityGetImage", id))
            {
                return reader.Read() ? ReadImage(reader) : null;
            }
        }

        public static Image[] GetImages(ImageGallery gallery)
        {
            ArrayList images = new ArrayList();
            using (DbDataReader reader = DatabaseHandler.GetReader("spLormeVexServerCommunityGetImages", gallery.ID))
            {
                while (reader.Read())
                    images.Add(ReadImage(reader));
            }
            return (Image[])images.ToArray(typeof(Image));
        }

        public static void RemoveImage(Image image)
        {
            DatabaseHandler.ExecuteNonQuery(DatabaseHandler.InTransaction, "spLormeVexServerCommunityRemoveImage", image.ID);
        }

        private static Image ReadImage(DbDataReader reader)
        {
            return new Image(reader.GetInt32(0), reader.GetString(1), reader.IsDBNull(2) ? null : reader.GetString(2), reader.GetInt32(3), (byte[])reader.GetValue(4));
        }
    }
}

namespace LormeVexServer.Community.DocumentArchive
{
    public class DocumentArchive
    {
        private int m_id;
        private readonly string m_name;

        public DocumentArchive(string name) : this(-1, name)
        {
        }

        protected internal DocumentArchive(int id, string name)
        {
            m_id = id;
            m_name = name;
        }

        public int ID
        {
            get { return m_id; }
        }

        public string Name
        {
            get { return m_name; }
        }

        internal void SetID(int id)
        {
            m_id = id;
        }
    }

    public class Document
    {
        private int m_id;
        private string m_name;
        private string m_description;
        private int m_parentId;
        private byte[] m_data;

        /// <summary>A new document read from the stream.</summary>
        public Document(string name, string description, Stream stream) : this(-1, name, description, -1, ImageGallery.Image.ReadAll(stream))
        {
        }

        protected internal Document(int id, string name, string description, int parentId, byte[] data)
        {
            m_id = id;
            m_name = name;
            m_description = description;
            m_parentId = parentId;
            m_data = data;
        }

        public int ID
        {
            get { return m_id; }
        }

        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public string Description
        {
            get { return m_description; }
            set { m_description = value; }
        }

        /// <summary>The archive the document is in.</summary>
        public DocumentArchive Parent
        {
            get { return DocumentArchiveHandler.GetDocumentArchive(m_parentId); }
            set { m_parentId = value != null ? value.ID : -1; }
        }

        public byte[] Data
        {
            get { return m_data; }
        }

        internal int ParentId
        {
            get { return m_parentId; }
        }
    }

    public class DocumentArchiveModule : IModule
    {
        public string AdministrationControl
        {
            get { return null; }
        }

        public string Name
        {
            get { return "Document Archive"; }
        }

        public string UniqueName
        {
            get { return "DocumentArchive"; }
        }

        public void OnApplicationStart(CommunityContext context)
        {
        }
    }

    public static class DocumentArchiveHandler
    {
        public static DocumentArchive AddDocumentArchive(DocumentArchive archive)
        {
            archive.SetID(Convert.ToInt32(DatabaseHandler.GetScalar("spLormeVexServerCommunityAddDocumentArchive", archive.Name)));
            return archive;
        }

        public static DocumentArchive GetDocumentArchive(int id)
        {
            if (id < 1)
                return null;
            using (DbDataReader reader = DatabaseHandler.GetReader("spLormeVexServerCommunityGetDocumentArchive", id))
            {
                return reader.Read() ? new DocumentArchive(reader.GetInt32(0), reader.GetString(1)) : null;
            }
        }

        public static Document AddDocument(Document document)
        {
            int id = Convert.ToInt32(DatabaseHandler.GetScalar(DatabaseHandler.InTransaction, "spLormeVexServerCommunityAddDocument",
                document.ParentId, document.Name, document.Description, document.Data));
            return GetDocument(id);
        }

        public static Document GetDocument(int id)
        {
            using (DbDataReader reader = DatabaseHandler.GetReader("spLormeVexServerCommunityGetDocument", id))
            {
                return reader.Read() ? ReadDocument(reader) : null;
            }
        }

        public static Document[] GetDocuments(DocumentArchive archive)
        {
            ArrayList documents = new ArrayList();
            using (DbDataReader reader = DatabaseHandler.GetReader("spLormeVexServerCommunityGetDocuments", archive.ID))
            {
                while (reader.Read())
                    documents.Add(ReadDocument(reader));
            }
            return (Document[])documents.ToArray(typeof(Document));
        }

        public static void RemoveDocument(Document document)
        {
            DatabaseHandler.ExecuteNonQuery(DatabaseHandler.InTransaction, "spLormeVexServerCommunityRemoveDocument", document.ID);
        }

        private static Document ReadDocument(DbDataReader reader)
        {
            return new Document(reader.GetInt32(0), reader.GetString(1), reader.IsDBNull(2) ? null : reader.GetString(2), reader.GetInt32(3), (byte[])reader.GetValue(4));
        }
    }
}

namespace LormeVexServer.Community.MyPage
{
    public partial class MyPage
    {
        private readonly int m_id;
        private readonly int m_userId;
        private readonly int m_imageGalleryId;
        private readonly int m_documentArchiveId;

        protected internal MyPage(int id, int userId, int imageGalleryId, int documentArchiveId)
        {
            m_id = id;
            m_userId = userId;
            m_imageGalleryId = imageGalleryId;
            m_documentArchiveId = documentArchiveId;
        }

        public int ID
        {
            get { return m_id; }
        }

        public IUser User
        {
            get { return Settings.DefaultSecurity.GetUser(m_userId); }
        }

        public ImageGallery.ImageGallery ImageGallery
        {
            get { return LormeVexServer.Community.ImageGallery.ImageGalleryHandler.GetImageGallery(m_imageGalleryId); }
        }

        public DocumentArchive.DocumentArchive DocumentArchive
        {
            get { return LormeVexServer.Community.DocumentArchive.DocumentArchiveHandler.GetDocumentArchive(m_documentArchiveId); }
        }
    }

    public class MyPageCollection : CollectionBase
    {
        public void Add(MyPage page)
        {
            List.Add(page);
        }

        public MyPage this[int index]
        {
            get { return (MyPage)List[index]; }
        }
    }

    public class MyPageModule : IModule
    {
        public string AdministrationControl
        {
            get { return null; }
        }

        public string Name
        {
            get { return "MyPage"; }
        }

        public string UniqueName
        {
            get { return "MyPage"; }
        }

        public void OnApplicationStart(CommunityContext context)
        {
        }
    }

    public partial class MyPageHandler
    {
        /// <summary>
        /// The user's page, made with its own image gallery and document archive when it has none.
        /// </summary>
        public static MyPage GetMyPage(IUser user)
        {
            using (DbDataReader reader = DatabaseHandler.GetReader("spLormeVexServerCommunityGetMyPage", user.ID))
            {
                if (reader.Read())
                    return new MyPage(reader.GetInt32(0), reader.GetInt32(1), reader.GetInt32(2), reader.GetInt32(3));
            }
            int galleryId = ImageGallery.ImageGalleryHandler.AddImageGallery(new ImageGallery.ImageGallery(user.UserName)).ID;
            int archiveId = DocumentArchive.DocumentArchiveHandler.AddDocumentArchive(new DocumentArchive.DocumentArchive(user.UserName)).ID;
            int id = Convert.ToInt32(DatabaseHandler.GetScalar("spLormeVexServerCommunityAddMyPage", user.ID, galleryId, archiveId));
            return new MyPage(id, user.ID, galleryId, archiveId);
        }

        /// <summary>
        /// The pages of the users whose attributes have the values the query's user criterion gives.
        /// </summary>
        public static MyPageCollection GetQueryResult(Queries.MyPageQuery query)
        {
            MyPageCollection pages = new MyPageCollection();
            ArrayList userIds = null;
            foreach (System.Collections.Generic.KeyValuePair<string, CriterionBase> attribute in query.User.Attributes)
            {
                ArrayList matching = new ArrayList();
                using (DbDataReader reader = DatabaseHandler.GetReader("spLormeVexServerCommonFindUsersByAttribute", attribute.Key, ((StringCriterion)attribute.Value).Value))
                {
                    while (reader.Read())
                    {
                        if (userIds == null || userIds.Contains(reader.GetInt32(0)))
                            matching.Add(reader.GetInt32(0));
                    }
                }
                userIds = matching;
            }
            foreach (int userId in userIds ?? new ArrayList())
            {
                IUser user = Settings.DefaultSecurity.GetUser(userId);
                if (user != null)
                    pages.Add(GetMyPage(user));
            }
            return pages;
        }
    }
}

namespace LormeVexServer.Community.MyPage.Queries
{
    public class MyPageQuery
    {
        private UserCriterion m_user;

        public UserCriterion User
        {
            get { return m_user; }
            set { m_user = value; }
        }
    }
}
