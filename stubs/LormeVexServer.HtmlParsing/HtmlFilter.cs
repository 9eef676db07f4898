// Stand-in for the HTML parsing library: the filter that lets only harmless markup through (a few
// text tags, without attributes) and the stripping of all tags from a text, keeping its line breaks.

using System.IO;
using System.Text.RegularExpressions;
using System.Web;

namespace LormeVexServer.HtmlParsing
{
    public class HtmlFilter
    {
        private static readonly Regex Tag = new Regex(@"<(/?)([a-zA-Z][a-zA-Z0-9]*)[^>]*>", RegexOptions.Compiled);
        private static readonly string[] AllowedTags = { "b", "strong", "i", "em", "u", "p", "br", "ul", "ol", "li", "blockquote" };

        /// <summary>
        /// Copies the HTML of input to output, leaving out scripts, styles and every tag but the allowed ones.
        /// </summary>
        public void FilterHtml(TextReader input, TextWriter output)
        {
            string html = Regex.Replace(input.ReadToEnd(), @"<(script|style)[^>]*>.*?</\1\s*>", string.Empty, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            output.Write(Tag.Replace(html, match =>
            {
                string name = match.Groups[2].Value.ToLowerInvariant();
                return System.Array.IndexOf(AllowedTags, name) >= 0 ? "<" + match.Groups[1].Value + name + ">" : string.Empty;
            }));
        }
    }

    public static class HtmlStringExtensions
    {
        /// <summary>
        /// The text without its tags; line breaks and paragraphs become new lines, entities are decoded.
        /// </summary>
        public static string StripHtml(this string html)
        {
            if (html == null)
            {
                return null;
            }
            string text = Regex.Replace(html, @"<br\s*/?>|</p\s*>", "\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<[^>]*>", string.Empty);
            return HttpUtility.HtmlDecode(text);
        }
    }
}
