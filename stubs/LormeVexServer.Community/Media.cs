// Stand-in for the Community image gallery (LormeVexServer.Community.ImageGallery), document archive
// (LormeVexServer.Community.DocumentArchive) and MyPage (LormeVexServer.Community.MyPage) modules:
// galleries of images and archives of documents, their content kept in the database
// (tblLormeVexServerCommunityImage/Document), and each user's MyPage with its own gallery and
// archive, made the first time the page is asked for. A MyPage query selects pages by their users'
// attribute values. Galleries and archives share a base (FileContainer), as do images and documents
// (ContainedFile), and their handlers the stored procedure calls (StoredFiles).

using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using LormeVexServer.Common;
using LormeVexServer.Common.Data;
using LormeVexServer.Common.Queries;
using LormeVexServer.Common.Security;

namespace LormeVexServer.Community
{
    /// <summary>
    /// Base of a container of files (an image gallery, a document archive): its ID (-1 until it is
    /// stored) and name.
    /// </summary>
    public abstract class FileContainer
    {
        private int m_id;
        private readonly string m_name;

        protected internal FileContainer(int id, string name)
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

    /// <summary>
    /// Base of a file in a container (an image, a document): its ID (-1 until it is stored), name,
    /// description, the ID of its container (-1: none) and its content.
    /// </summary>
    public abstract class ContainedFile
    {
        private readonly int m_id;
        private string m_name;
        private string m_description;
        private int m_containerId;
        private readonly byte[] m_data;

        protected internal ContainedFile(int id, string name, string description, int containerId, byte[] data)
        {
            m_id = id;
            m_name = name;
            m_description = description;
            m_containerId = containerId;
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

        public byte[] Data
        {
            get { return m_data; }
        }

        internal int ContainerId
        {
            get { return m_containerId; }
            set { m_containerId = value; }
        }

        internal static byte[] ReadAll(Stream stream)
        {
            MemoryStream memory = new MemoryStream();
            stream.CopyTo(memory);
            return memory.ToArray();
        }
    }

    /// <summary>
    /// The stored procedure calls of the image gallery and document archive handlers: a container
    /// read by its ID and name, files read by ID, name, description, container ID and content.
    /// </summary>
    internal static class StoredFiles
    {
        internal static T AddContainer<T>(string procedure, T container) where T : FileContainer
        {
            container.SetID(Convert.ToInt32(DatabaseHandler.GetScalar(procedure, container.Name)));
            return container;
        }

        internal static T GetContainer<T>(string procedure, int id, Func<int, string, T> create) where T : FileContainer
        {
            if (id < 1)
                return null;
            using (DbDataReader reader = DatabaseHandler.GetReader(procedure, id))
            {
                return reader.Read() ? create(reader.GetInt32(0), reader.GetString(1)) : null;
            }
        }

        internal static int AddFile(string procedure, ContainedFile file)
        {
            return Convert.ToInt32(DatabaseHandler.GetScalar(DatabaseHandler.InTransaction, procedure, file.ContainerId, file.Name, file.Description, file.Data));
        }

        /// <summary>
        /// The files the procedure gives for the argument (a file's ID or a container's).
        /// </summary>
        internal static T[] GetFiles<T>(string procedure, int id, Func<int, string, string, int, byte[], T> create) where T : ContainedFile
        {
            List<T> files = new List<T>();
            using (DbDataReader reader = DatabaseHandler.GetReader(procedure, id))
            {
                while (reader.Read())
                    files.Add(create(reader.GetInt32(0), reader.GetString(1), reader.IsDBNull(2) ? null : reader.GetString(2), reader.GetInt32(3), (byte[])reader.GetValue(4)));
            }
            return files.ToArray();
        }

        internal static void RemoveFile(string procedure, ContainedFile file)
        {
            DatabaseHandler.ExecuteNonQuery(DatabaseHandler.InTransaction, procedure, file.ID);
        }
    }
}

namespace LormeVexServer.Community.ImageGallery
{
    public partial class ImageGallery : FileContainer
    {
        public ImageGallery(string name) : this(-1, name)
        {
        }

        protected internal ImageGallery(int id, string name) : base(id, name)
        {
        }
    }

    public partial class Image : ContainedFile
    {
        /// <summary>A new image read from the stream.</summary>
        public Image(string name, string description, Stream stream) : this(-1, name, description, -1, ReadAll(stream))
        {
        }

        protected internal Image(int id, string name, string description, int imageGalleryId, byte[] data) : base(id, name, description, imageGalleryId, data)
        {
        }

        public ImageGallery ImageGallery
        {
            get { return ImageGalleryHandler.GetImageGallery(ContainerId); }
            set { ContainerId = value != null ? value.ID : -1; }
        }

        internal int ImageGalleryId
        {
            get { return ContainerId; }
        }
    }

    public class ImageGalleryModule : NamedModule
    {
        public ImageGalleryModule() : base("Image Gallery", "ImageGallery")
        {
        }
    }

    public partial class ImageGalleryHandler
    {
        public static ImageGallery AddImageGallery(ImageGallery gallery)
        {
            return StoredFiles.AddContainer("spLormeVexServerCommunityAddImageGallery", gallery);
        }

        public static ImageGallery GetImageGallery(int id)
        {
            return StoredFiles.GetContainer("spLormeVexServerCommunityGetImageGallery", id, (i, name) => new ImageGallery(i, name));
        }

        public static Image AddImage(Image image)
        {
            return GetImage(StoredFiles.AddFile("spLormeVexServerCommunityAddImage", image));
        }

        public static Image GetImage(int id)
        {
            return StoredFiles.GetFiles("spLormeVexServerCommunityGetImage", id, NewImage).FirstOrDefault();
        }

        public static Image[] GetImages(ImageGallery gallery)
        {
            return StoredFiles.GetFiles("spLormeVexServerCommunityGetImages", gallery.ID, NewImage);
        }

        public static void RemoveImage(Image image)
        {
            StoredFiles.RemoveFile("spLormeVexServerCommunityRemoveImage", image);
        }

        private static Image NewImage(int id, string name, string description, int imageGalleryId, byte[] data)
        {
            return new Image(id, name, description, imageGalleryId, data);
        }
    }
}

namespace LormeVexServer.Community.DocumentArchive
{
    public class DocumentArchive : FileContainer
    {
        public DocumentArchive(string name) : this(-1, name)
        {
        }

        protected internal DocumentArchive(int id, string name) : base(id, name)
        {
        }
    }

    public class Document : ContainedFile
    {
        /// <summary>A new document read from the stream.</summary>
        public Document(string name, string description, Stream stream) : this(-1, name, description, -1, ReadAll(stream))
        {
        }

        protected internal Document(int id, string name, string description, int parentId, byte[] data) : base(id, name, description, parentId, data)
        {
        }

        /// <summary>The archive the document is in.</summary>
        public DocumentArchive Parent
        {
            get { return DocumentArchiveHandler.GetDocumentArchive(ContainerId); }
            set { ContainerId = value != null ? value.ID : -1; }
        }

        internal int ParentId
        {
            get { return ContainerId; }
        }
    }

    public class DocumentArchiveModule : NamedModule
    {
        public DocumentArchiveModule() : base("Document Archive", "DocumentArchive")
        {
        }
    }

    public static class DocumentArchiveHandler
    {
        public static DocumentArchive AddDocumentArchive(DocumentArchive archive)
        {
            return StoredFiles.AddContainer("spLormeVexServerCommunityAddDocumentArchive", archive);
        }

        public static DocumentArchive GetDocumentArchive(int id)
        {
            return StoredFiles.GetContainer("spLormeVexServerCommunityGetDocumentArchive", id, (i, name) => new DocumentArchive(i, name));
        }

        public static Document AddDocument(Document document)
        {
            return GetDocument(StoredFiles.AddFile("spLormeVexServerCommunityAddDocument", document));
        }

        public static Document GetDocument(int id)
        {
            return StoredFiles.GetFiles("spLormeVexServerCommunityGetDocument", id, NewDocument).FirstOrDefault();
        }

        public static Document[] GetDocuments(DocumentArchive archive)
        {
            return StoredFiles.GetFiles("spLormeVexServerCommunityGetDocuments", archive.ID, NewDocument);
        }

        public static void RemoveDocument(Document document)
        {
            StoredFiles.RemoveFile("spLormeVexServerCommunityRemoveDocument", document);
        }

        private static Document NewDocument(int id, string name, string description, int parentId, byte[] data)
        {
            return new Document(id, name, description, parentId, data);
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

    public class MyPageModule : NamedModule
    {
        public MyPageModule() : base("MyPage", "MyPage")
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
            foreach (int userId in UserQuery.FindUserIds(query.User.Attributes) ?? new List<int>())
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
