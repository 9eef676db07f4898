// Stand-in for the Community framework (LormeVexServer.Community): what the RelatePlus templates (019)
// call of the image gallery and video gallery modules, in their later form: handlers reached through
// Instance, galleries and images as entities with a header, an author, a status, an owner (an entity
// and a context, such as a MyPage's "portrait") and tags, a gallery's child galleries, thumbnails
// (served by ThumbnailHandler; an image without data gets the thumbnail GetThumbnailForMissingImageCallback
// gives), and videos with their processing stage. The columns and tables these add are in Templates.sql.
// Where the earlier form has a static member of the same signature, the instance member takes an
// optional last parameter, so that both forms can be called.

using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web;
using LormeVexServer.Common;
using LormeVexServer.Common.Data;
using LormeVexServer.Common.Security;
using LormeVexServer.Common.Tags;
using LormeVexServer.Data.Entity;

namespace LormeVexServer.Community
{
    /// <summary>
    /// Who owns an entity: another entity (a MyPage, a club, a blog) and the context it is owned in.
    /// IsDirty: the owner was changed and not stored.
    /// </summary>
    [Serializable]
    public class EntityOwner
    {
        public EntityOwner(object entity, string context)
        {
            Entity = entity;
            Context = context;
        }

        public object Entity { get; private set; }
        public string Context { get; private set; }
        public bool IsDirty { get; set; }

        internal static EntityOwner Read(object typeName, object id, object context)
        {
            if (typeName == null && context == null)
                return new EntityOwner(null, null);
            object entity = typeName == null ? null : CommunityEntityProvider.GetEntity((string)typeName, id == null ? 0 : (int)id);
            return new EntityOwner(entity, (string)context);
        }
    }
}

namespace LormeVexServer.Community.ImageGallery
{
    public enum ThumbnailFormat
    {
        Proportional,
        ReduceAndCrop,
        Exact
    }

    public delegate Thumbnail GetThumbnailForMissingImageEventHandler(Image image, int width, int height, ThumbnailFormat format);

    /// <summary>
    /// A thumbnail of an image: its address is that of ThumbnailHandler with the image and size.
    /// </summary>
    public class Thumbnail
    {
        public Thumbnail(int id, int width, int height, int imageId, ThumbnailFormat format)
        {
            ID = id;
            Width = width;
            Height = height;
            ImageID = imageId;
            Format = format;
        }

        public int ID { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }
        public int ImageID { get; private set; }
        public ThumbnailFormat Format { get; private set; }

        public virtual string Url
        {
            get
            {
                return VirtualPathUtility.ToAbsolute("~/LormeVexServerCommunity/Thumbnail.ashx") + "?imageId=" + ImageID.ToString(CultureInfo.InvariantCulture) +
                    "&width=" + Width.ToString(CultureInfo.InvariantCulture) + "&height=" + Height.ToString(CultureInfo.InvariantCulture);
            }
        }
    }

    public partial class ImageGallery : IEntity
    {
        private bool m_detailsRead;
        private int m_authorUserId;
        private EntityStatus m_status;
        private DateTime m_created;
        private DateTime m_modified;
        private int m_parentId;
        private EntityOwner m_ownedBy;

        public string Header
        {
            get { return Name; }
        }

        public IAuthor Author
        {
            get { ReadDetails(); return AuthoredEntity.AuthorOf(m_authorUserId); }
        }

        public EntityStatus Status
        {
            get { ReadDetails(); return m_status; }
        }

        public DateTime Created
        {
            get { ReadDetails(); return m_created; }
        }

        public DateTime Modified
        {
            get { ReadDetails(); return m_modified; }
        }

        public EntityOwner OwnedBy
        {
            get { ReadDetails(); return m_ownedBy; }
        }

        /// <summary>
        /// The gallery this one is a child of, or null.
        /// </summary>
        public ImageGallery Parent
        {
            get { ReadDetails(); return ImageGalleryHandler.Instance.GetImageGallery(m_parentId, true); }
        }

        public ImageGalleryCollection Children
        {
            get { return ImageGalleryHandler.Instance.GetChildren(this); }
        }

        public Image[] Images
        {
            get { return ImageGalleryHandler.GetImages(this); }
        }

        private void ReadDetails()
        {
            if (m_detailsRead)
                return;
            foreach (object[] row in TemplatesData.Query("SELECT intAuthorUserID, intStatus, datCreated, datModified, intParentID, strOwnerType, intOwnerID, strOwnerContext FROM tblLormeVexServerCommunityImageGallery WHERE intID = @p0", ID))
            {
                m_authorUserId = (int)row[0];
                m_status = (EntityStatus)(int)row[1];
                m_created = (DateTime)row[2];
                m_modified = (DateTime)row[3];
                m_parentId = (int)row[4];
                m_ownedBy = EntityOwner.Read(row[5], row[6], row[7]);
            }
            m_detailsRead = true;
        }
    }

    [Serializable]
    public class ImageGalleryCollection : List<ImageGallery>
    {
    }

    public partial class Image : IEntity
    {
        private bool m_detailsRead;
        private int m_authorUserId;
        private EntityStatus m_status;
        private DateTime m_created;
        private EntityOwner m_ownedBy;

        public string Header
        {
            get { return Name; }
            set { Name = value; }
        }

        public string Body
        {
            get { return Description; }
            set { Description = value; }
        }

        public IAuthor Author
        {
            get { ReadDetails(); return AuthoredEntity.AuthorOf(m_authorUserId); }
        }

        public EntityStatus Status
        {
            get { ReadDetails(); return m_status; }
        }

        public DateTime Created
        {
            get { ReadDetails(); return m_created; }
        }

        public EntityOwner OwnedBy
        {
            get { ReadDetails(); return m_ownedBy; }
        }

        public TagCollection Tags
        {
            get { return TagHandler.Instance.GetTags(this); }
        }

        public EntityTagCollection EntityTags
        {
            get { return new EntityTagCollection(this); }
        }

        public object CreateWritableClone()
        {
            ReadDetails();
            return MemberwiseClone();
        }

        private void ReadDetails()
        {
            if (m_detailsRead)
                return;
            foreach (object[] row in TemplatesData.Query("SELECT intAuthorUserID, intStatus, datCreated, strOwnerType, intOwnerID, strOwnerContext FROM tblLormeVexServerCommunityImage WHERE intID = @p0", ID))
            {
                m_authorUserId = (int)row[0];
                m_status = (EntityStatus)(int)row[1];
                m_created = (DateTime)row[2];
                m_ownedBy = EntityOwner.Read(row[3], row[4], row[5]);
            }
            m_detailsRead = true;
        }
    }

    public partial class ImageGalleryHandler
    {
        private static readonly ImageGalleryHandler m_instance = new ImageGalleryHandler();

        private ImageGalleryHandler()
        {
        }

        public static ImageGalleryHandler Instance
        {
            get { return m_instance; }
        }

        /// <summary>
        /// Gives the thumbnail of an image whose file (data) is missing.
        /// </summary>
        public event GetThumbnailForMissingImageEventHandler GetThumbnailForMissingImageCallback;

        public Image GetImage(int id, bool instance = true)
        {
            return ImageGalleryHandler.GetImage(id);
        }

        public ImageGallery GetImageGallery(int id, bool instance = true)
        {
            return ImageGalleryHandler.GetImageGallery(id);
        }

        /// <summary>
        /// A new gallery by the author, as a child of the parent (none when null).
        /// </summary>
        public ImageGallery AddImageGallery(ImageGallery gallery, IUser author, ImageGallery parent)
        {
            gallery = AddImageGallery(gallery);
            TemplatesData.Execute("UPDATE tblLormeVexServerCommunityImageGallery SET intAuthorUserID = @p1, intParentID = @p2, intStatus = @p3 WHERE intID = @p0",
                gallery.ID, author == null ? 0 : author.ID, parent == null ? 0 : parent.ID, EntityStatus.Published);
            return GetImageGallery(gallery.ID);
        }

        public void RemoveImageGallery(ImageGallery gallery)
        {
            TemplatesData.Execute("UPDATE tblLormeVexServerCommunityImageGallery SET intStatus = @p1, datModified = now() WHERE intID = @p0", gallery.ID, EntityStatus.Deleted);
        }

        public ImageGalleryCollection GetChildren(ImageGallery gallery)
        {
            ImageGalleryCollection children = new ImageGalleryCollection();
            foreach (object[] row in TemplatesData.Query("SELECT intID FROM tblLormeVexServerCommunityImageGallery WHERE intParentID = @p0 AND intStatus <> @p1 ORDER BY lower(strName), intID", gallery.ID, EntityStatus.Deleted))
            {
                children.Add(GetImageGallery((int)row[0]));
            }
            return children;
        }

        /// <summary>
        /// Stores the image's header and description; the search index is told of the change.
        /// </summary>
        public void UpdateImage(Image image)
        {
            TemplatesData.Execute("UPDATE tblLormeVexServerCommunityImage SET strName = @p1, strDescription = @p2 WHERE intID = @p0", image.ID, image.Name, image.Description);
            TemplatesData.Execute("UPDATE tblLormeVexServerCommunityImageGallery SET datModified = now() WHERE intID = @p0", image.ImageGalleryId);
            Search.SearchHandler.UpdateIndex(GetImage(image.ID));
        }

        /// <summary>
        /// The thumbnail of the image in the size; for an image without data, the one the missing-image
        /// callback gives (when one is set).
        /// </summary>
        public Thumbnail GetThumbnail(Image image, int width, int height, ThumbnailFormat format)
        {
            if ((image.Data == null || image.Data.Length == 0) && GetThumbnailForMissingImageCallback != null)
                return GetThumbnailForMissingImageCallback(image, width, height, format);
            return new Thumbnail(0, width, height, image.ID, format);
        }
    }

    /// <summary>
    /// Serves an image (?imageId=) scaled to fit ?width= and ?height= (as a PNG).
    /// </summary>
    public class ThumbnailHandler : IHttpHandler
    {
        public bool IsReusable
        {
            get { return true; }
        }

        public void ProcessRequest(HttpContext context)
        {
            int id, width, height;
            int.TryParse(context.Request.QueryString["imageId"], out id);
            int.TryParse(context.Request.QueryString["width"], out width);
            int.TryParse(context.Request.QueryString["height"], out height);
            Image image = ImageGalleryHandler.GetImage(id);
            if (image == null || image.Data == null || image.Data.Length == 0)
            {
                context.Response.StatusCode = 404;
                return;
            }
            using (System.Drawing.Image original = System.Drawing.Image.FromStream(new MemoryStream(image.Data)))
            {
                double scale = Math.Min(width > 0 ? (double)width / original.Width : 1, height > 0 ? (double)height / original.Height : 1);
                scale = Math.Min(scale, 1);
                using (Bitmap thumbnail = new Bitmap(original, Math.Max(1, (int)(original.Width * scale)), Math.Max(1, (int)(original.Height * scale))))
                {
                    MemoryStream png = new MemoryStream();
                    thumbnail.Save(png, ImageFormat.Png);
                    context.Response.ContentType = "image/png";
                    context.Response.BinaryWrite(png.ToArray());
                }
            }
        }
    }
}

namespace LormeVexServer.Community.ImageGallery.Security
{
    public class ImageGalleryAccessRights : LormeVexServer.Common.Security.FrameworkEntityAccessRights
    {
    }
}

namespace LormeVexServer.Community.VideoGallery
{
    public enum ProcessingStage
    {
        Processing,
        Completed,
        Failed
    }

    /// <summary>
    /// A video (tblLormeVexServerCommunityVideo): header, description, the address of its file, author,
    /// status and processing stage.
    /// </summary>
    [Serializable]
    public class Video : WrittenEntity
    {
        internal Video(object[] row) : base(row)
        {
            Url = (string)row[1];
            ProcessingStage = (ProcessingStage)(int)row[7];
        }

        public string Url { get; private set; }
        public ProcessingStage ProcessingStage { get; private set; }
    }

    public class VideoGalleryHandler
    {
        private static readonly VideoGalleryHandler m_instance = new VideoGalleryHandler();

        public static VideoGalleryHandler Instance
        {
            get { return m_instance; }
        }

        public Video GetVideo(int id)
        {
            return TemplatesData.Query("SELECT intID, strUrl, strHeader, strBody, intAuthorUserID, intStatus, datCreated, intProcessingStage FROM tblLormeVexServerCommunityVideo WHERE intID = @p0", id)
                .Select(r => new Video(r)).FirstOrDefault();
        }
    }
}
