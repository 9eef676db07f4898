/*
 * Holds the feed address configured for one gadget instance.
 */
using System;

namespace SiteCenterExample.Models
{
    public class FlickrSettings
    {
        public System.Guid GadgetId { get; set; }
        public string RSSUrl { get; set; }
    }
}
