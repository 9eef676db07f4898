// Stand-in for WebCaptLib's page renderer (a browser engine drawing a page into an image). This one
// fetches the page, and writes a blank white PNG of the asked size with the page's <title> (or its
// address, when it has none) drawn at the top left. Nothing of the page itself is rendered.

using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Net;
using System.Text.RegularExpressions;

namespace WebCaptLib
{
    public class WebCapture
    {
        /// <summary>
        /// Fetches url and writes the image to fileName as PNG. A page that can't be fetched throws
        /// the WebException of the request.
        /// </summary>
        public void Capture(string url, string fileName, int width, int height)
        {
            string html;
            using (WebClient client = new WebClient())
            {
                html = client.DownloadString(url);
            }
            Match title = Regex.Match(html, "<title[^>]*>(.*?)</title>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            string text = title.Success ? WebUtility.HtmlDecode(title.Groups[1].Value.Trim()) : url;

            using (Bitmap bitmap = new Bitmap(width, height))
            using (Graphics graphics = Graphics.FromImage(bitmap))
            using (Font font = new Font(FontFamily.GenericSansSerif, 12))
            {
                graphics.Clear(Color.White);
                graphics.DrawString(text, font, Brushes.Black, 4, 4);
                bitmap.Save(fileName, ImageFormat.Png);
            }
        }
    }
}
