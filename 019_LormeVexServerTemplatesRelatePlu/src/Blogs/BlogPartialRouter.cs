using System;
using System.Linq;
using System.Text;
using System.Web.Routing;
using LormeVexServer.Common.Security;
using LormeVexServer.Community.Blog;
using LormeVexServer.Community.Blog.Queries;
using LormeVexServer.Community.MyPage;
using LormeVexServer.Community.MyPage.Internal;
using LormeVexServer.Templates.RelatePlus.PageTypes;
using LormeVexServer.Web.Routing;
using LormeVexServer.Web.Routing.Segments;
using LormeVexServer.Templates.RelatePlus.Pages.Base;
using System.Web;
using System.IO;
using System.Globalization;


namespace LormeVexServer.Templates.RelatePlus.Blogs
{
    /// <summary>
    /// Routes blogs and blog entries below the my blog page.
    /// </summary>
    public class BlogPartialRouter : IPartialRouter<MyBlog, Blog>, IPartialRouter<MyBlog, Entry>
    {
        /// <summary>
        /// Provides the key to store custom route data for the current <see cref="Entry"/>.
        /// </summary>
        public const string BlogEntryKey = "BlogEntry";

        /// <summary>
        /// Provides the key to store custom route data for the current <see cref="Blog"/>.
        /// </summary>
        public const string BlogPostKey = "BlogPost";

        /// <summary>
        /// Reserved characters as defined at http://www.faqs.org/rfcs/rfc1738.html
        /// </summary>
        public const string ReservedCharacters = "#%&*+/:<>?\\";

        /// <summary>
        /// Character prepended to the ASCII value of reserved character
        /// to provide an encoded form.
        /// </summary>
        public const char ReservedPrefix = '-';

        private ISecurityHandler _securityHandler;

        private MyPageHandler _myPageHandler;

        /// <summary>
        /// Initializes a new instance of the <see cref="BlogPartialRouter"/> class.
        /// </summary>
        /// <param name="securityHandler">The security handler.</param>
        /// <param name="myPageHandler">The my page handler.</param>
        public BlogPartialRouter(MyPageHandler myPageHandler, ISecurityHandler securityHandler)
        {
            this._myPageHandler = myPageHandler;
            this._securityHandler = securityHandler;
        }

        #region IPartialRouter<MyBlog,Blog> Members

        /// <summary>
        /// Gets the virtual path representing the requested API
        /// </summary>
        /// <param name="blog">The requested <see cref="Blog"/>.</param>
        /// <param name="language">The language working with.</param>
        /// <param name="routeValues">The route values.</param>
        /// <param name="requestContext">The request context.</param>
        /// <returns>The post virtual path.</returns>
        public PartialRouteData GetPartialVirtualPath(Blog blog, string language, RouteValueDictionary routeValues, RequestContext requestContext)
        {
            // Blog addresses take the form "<my blog page>/<slug of author user name>/"; the
            // author must be a UserAuthor or the cast throws.
            PartialRouteData routeData = new PartialRouteData()
            {
                BasePathRoot = Pages.Base.PageBase.MyBlogPage.PageLink,
                PartialVirtualPath = string.Format("{0}/", SlugEncode(((Common.UserAuthor)blog.Author).User.UserName))
            };
            return routeData;
        }

        #endregion

        #region IPartialRouter<MyBlog,Entry> Members

        /// <summary>
        /// Gets the virtual path representing the requested API
        /// </summary>
        /// <param name="blogEntry">The requested <see cref="Entry"/>.</param>
        /// <param name="language">The language working with.</param>
        /// <param name="routeValues">The route values.</param>
        /// <param name="requestContext">The request context.</param>
        /// <returns>The post virtual path.</returns>
        public PartialRouteData GetPartialVirtualPath(Entry blogEntry, string language, RouteValueDictionary routeValues, RequestContext requestContext)
        {
            // Entry addresses add the slug of the trimmed header: header " Hello/World " by user
            // "user1" gives ".../user1/Hello-2fWorld/".
            PartialRouteData routeData = new PartialRouteData()
            {
                BasePathRoot = Pages.Base.PageBase.MyBlogPage.PageLink,
                PartialVirtualPath = string.Format("{0}/{1}/", SlugEncode(((Common.UserAuthor)blogEntry.Blog.Author).User.UserName), SlugEncode(blogEntry.Header.Trim()))
            };
            return routeData;
        }
        /// <summary>
        /// Routes the partial.
        /// </summary>
        /// <param name="content">The my blog page.</param>
        /// <param name="segmentContext">The segment context.</param>
        /// <returns></returns>
        public object RoutePartial(MyBlog content, SegmentContext segmentContext)
        {
            // The first segment is read as an encoded user name; an empty segment or unknown user
            // returns null, so this router does not claim the request.
            SegmentPair segment = segmentContext.GetNextValue(segmentContext.RemainingPath);
            if (!String.IsNullOrEmpty(segment.Next))
            {
                IUser user = _securityHandler.GetUserByUserName(SlugDecode(segment.Next));
                if (user != null)
                {
                    Blog blog = _myPageHandler.GetMyPage(user).Blog;
                    // Starts from the path after the user name; it advances past the second
                    // segment only when that segment names an entry.
                    string remainingPath = segment.Remaining;

                    // Save blog for future outgoing URL calculations.
                    segmentContext.SetCustomRouteData<Blog>(BlogPostKey, blog);

                    // A second segment that matches no entry stays in RemainingPath for later
                    // routing, and the blog page is still returned.
                    SegmentPair nextSegment = segmentContext.GetNextValue(segment.Remaining);
                    if (!String.IsNullOrEmpty(nextSegment.Next))
                    {
                        Entry entry = GetBlogEntry(blog, nextSegment);
                        if (entry != null)
                        {
                            remainingPath = nextSegment.Remaining;

                            // Save content for future outgoing URL calculations.
                            segmentContext.SetCustomRouteData<Entry>(BlogEntryKey, entry);
                        }
                    }

                    segmentContext.RemainingPath = remainingPath;
                    return content;
                }
            }
            return null;
        }

        private Entry GetBlogEntry(Blog blog, SegmentPair headerPart)
        {
            // The query narrows to active entries of this MyBlog-type blog whose header contains the text;
            // the in-memory check then compares trimmed headers ignoring case, and the first hit
            // wins.
            string header = SlugDecode(headerPart.Next);
            EntryQuery query = new EntryQuery()
            {
                Blog = new BlogCriterion()
                {
                    BlogType = new BlogTypeCriterion() 
                    {
                        Value = BlogType.MyBlog
                    },
                    ID = new Common.Queries.IntegerCriterion()
                    {
                        Value = blog.ID
                    },
                    Status = new Common.Queries.EntityStatusCriterion()
                    {
                        Value = Common.EntityStatus.Active
                    }
                },
                Header = new Common.Queries.StringCriterion()
                {
                    WildCardType = LormeVexServer.Common.Queries.WildCardType.Both,
                    Value = header
                }
            };

            var entries = Common.Queries.QueryHandler.Instance.GetQueryResult<Entry, EntryCollection>(query);
            return (entries.FirstOrDefault(entry => string.Equals(entry.Header.Trim(), header, StringComparison.OrdinalIgnoreCase)));
        }

        #endregion

        /// <summary>
        /// Escapes the prefix itself and each reserved character as '-' plus two lowercase hex
        /// digits, then URL-path-encodes the rest. Example: "a/b-c" becomes "a-2fb-2dc"; a space
        /// becomes "%20".
        /// </summary>
        private string SlugEncode(string decoded)
        {
            if (decoded == null)
                return null;

            StringBuilder encoded = new StringBuilder();
            foreach (char c in decoded)
            {
                if (c == ReservedPrefix || ReservedCharacters.Contains(c))
                {
                    encoded.AppendFormat("{0}{1:x2}", ReservedPrefix, (int)c);
                }
                else
                {
                    encoded.Append(c);
                }
            }

            return HttpUtility.UrlPathEncode(encoded.ToString());
        }

        private string SlugDecode(string encoded)
        {
            if (encoded == null)
                return null;

            // SlugEncode output holds no '+', since it is written as "-2b", so UrlDecode turning
            // '+' into a space does not alter encoded names.
            encoded = HttpUtility.UrlDecode(encoded);

            StringBuilder decoded = new StringBuilder();
            using (StringReader reader = new StringReader(encoded))
            {
                int currentChar;
                // Read returns -1 at the end of the string, which ends the loop.
                while ((currentChar = reader.Read()) > 0)
                {
                    if (currentChar == ReservedPrefix)
                    {
                        int firstChar = reader.Read();
                        int secondChar = reader.Read();
                        if (firstChar > 0 && secondChar > 0)
                        {
                            int hexValue;
                            // The two characters after '-' are parsed as one hex value, so "-2f"
                            // gives '/'.
                            string hexString = new string(new[] { (char)firstChar, (char)secondChar });
                            bool isHex = int.TryParse(hexString, NumberStyles.HexNumber, NumberFormatInfo.InvariantInfo, out hexValue);
                            if (isHex)
                            {
                                decoded.Append((char)hexValue);
                            }
                        }
                    }
                    else
                    {
                        decoded.Append((char)currentChar);
                    }
                }
            }

            return decoded.ToString();
        }
    }
}
