using LormeVexServer.Core;
using LormeVexServer.DataAnnotations;
using LormeVexServer.Framework.DataAnnotations;

namespace LormeVexServer.Templates.RelatePlus.MediaTypes
{
    /// <summary>
    /// Uploads with these extensions become ImageFile; keep the GUID fixed for existing content.
    /// </summary>
    [ContentType(GUID = "0A89E464-56D4-449F-AEA8-2BF774AB8730")]
    [MediaDescriptor(ExtensionString = "jpg,jpeg,jpe,ico,gif,bmp,png")]
    public class ImageFile : ImageData
    {
        public virtual string Copyright { get; set; }
    }
}
