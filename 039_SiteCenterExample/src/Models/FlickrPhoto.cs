/*
 * Three settable strings describing one photo. Nothing checks or fills them.
 */
using System;

namespace SiteCenterExample.Models
{
    public class FlickrPhoto
    {
        public string Alt { get; set; }
        public string Url { get; set; }
        public string ImageUrl { get; set; }
    }
}
