using System.ComponentModel.DataAnnotations;
using LormeVexServer.Core;
using LormeVexServer.DataAnnotations;
using LormeVexServer.Framework.DataAnnotations;
using LormeVexServer.Web;

namespace LormeVexServer.Templates.RelatePlus.MediaTypes
{
    [ContentType(GUID = "85468104-E06F-47E5-A317-FC9B83D3CBA6")]
    [MediaDescriptor(ExtensionString="flv,mp4,webm")]
    public class VideoFile : VideoData
    {
        public virtual string Copyright { get; set; }

        /// <summary>
        /// The image UI hint makes this reference be edited as an image.
        /// </summary>
        [UIHint(UIHint.Image)]
        public virtual ContentReference PreviewImage { get; set; }
    }
}
