// Stand-in for the CMS engine: the plug-in attribute of the CMS user interface, the broken-link
// repository of the link analyzer (table cms_soft_link: links whose status is set are broken), and the
// image service, which here resizes in process.

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using LormeVexServer.Core;
using LormeVexServer.DataAbstraction;
using Npgsql;

namespace LormeVexServer.PlugIn
{
    [Flags]
    public enum PlugInArea
    {
        None = 0,
        Reports = 1,
        AdminMenu = 2
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class GuiPlugInAttribute : Attribute
    {
        public PlugInArea Area { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public string Category { get; set; }
        public string Url { get; set; }
    }
}

namespace LormeVexServer.DataAbstraction
{
    /// <summary>
    /// A link found on a page, with what the link checker last found.
    /// </summary>
    public class SoftLink
    {
        public PageReference OwnerPageLink { get; set; }
        public string Url { get; set; }
        public DateTime? LastCheckedDate { get; set; }
        public DateTime? FirstDateBroken { get; set; }
        public WebExceptionStatus? LinkStatus { get; set; }
        public HttpStatusCode? HttpStatusCode { get; set; }
    }
}

namespace LormeVexServer.LinkAnalyzer.Providers
{
    public class SoftLinkCollection : List<SoftLink>
    {
        public int TotalCount
        {
            get { return Count; }
        }
    }

    public interface ILinkRepository
    {
        SoftLinkCollection GetBrokenLinks();
    }

    public class LinkRepository : ILinkRepository
    {
        public SoftLinkCollection GetBrokenLinks()
        {
            SoftLinkCollection links = new SoftLinkCollection();
            using (NpgsqlConnection connection = Database.Open())
            using (NpgsqlCommand command = Database.Command(connection,
                "SELECT owner_page_id, url, last_checked, first_date_broken, link_status, http_status FROM cms_soft_link " +
                "WHERE link_status IS NOT NULL ORDER BY first_date_broken, url"))
            using (NpgsqlDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    links.Add(new SoftLink
                    {
                        OwnerPageLink = new PageReference(reader.GetInt32(0)),
                        Url = reader.GetString(1),
                        LastCheckedDate = reader.IsDBNull(2) ? (DateTime?)null : reader.GetDateTime(2),
                        FirstDateBroken = reader.IsDBNull(3) ? (DateTime?)null : reader.GetDateTime(3),
                        LinkStatus = (WebExceptionStatus)reader.GetInt32(4),
                        HttpStatusCode = reader.IsDBNull(5) ? (HttpStatusCode?)null : (HttpStatusCode)reader.GetInt32(5)
                    });
                }
            }
            return links;
        }
    }
}

namespace LormeVexServer.ImageLibrary
{
    public enum ImageEditorCommand
    {
        ResizeWidth
    }

    public class ImageOperation
    {
        public ImageOperation(ImageEditorCommand command, int width, int height)
        {
            Command = command;
            Width = width;
            Height = height;
        }

        public ImageEditorCommand Command { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }
    }

    /// <summary>
    /// The client of the CMS's image service; the endpoint name is kept, the work is done here.
    /// </summary>
    public class ImageServiceClient
    {
        /// <summary>
        /// The endpoint configuration name is ignored and no service is called. A service client
        /// built this way picks its endpoint from configuration by that name.
        /// </summary>
        public ImageServiceClient(string endpointConfigurationName)
        {
        }

        public byte[] RenderImage(byte[] imageData, List<ImageOperation> operations, string mimeType, float zoomFactor, int quality)
        {
            Image image = Image.FromStream(new MemoryStream(imageData));
            foreach (ImageOperation operation in operations)
            {
                int height = operation.Height > 0 ? operation.Height : image.Height * operation.Width / image.Width;
                Image resized = new Bitmap(image, operation.Width, height);
                image.Dispose();
                image = resized;
            }
            using (image)
            {
                MemoryStream result = new MemoryStream();
                image.Save(result, mimeType == "image/png" ? ImageFormat.Png : mimeType == "image/gif" ? ImageFormat.Gif : ImageFormat.Jpeg);
                return result.ToArray();
            }
        }
    }
}
