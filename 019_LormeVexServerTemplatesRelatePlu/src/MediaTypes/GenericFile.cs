/*
 * Declares a media content type, identified by a fixed GUID, that adds an editable Description
 * text to the base media data.
 */
using System.ComponentModel.DataAnnotations;
using LormeVexServer.Core;
using LormeVexServer.DataAnnotations;
using LormeVexServer.Framework.DataAnnotations;

namespace LormeVexServer.Templates.RelatePlus.MediaTypes
{
    [ContentType(GUID = "EE3BD195-7CB0-4756-AB5F-E5E223CD9820")]
    public class GenericFile : MediaData
    {
        public virtual string Description { get; set; }
    }
}
