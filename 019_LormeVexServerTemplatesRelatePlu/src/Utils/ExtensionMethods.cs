using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI.WebControls;
using LormeVexServer.Common;
using LormeVexServer.Common.Security;
using LormeVexServer.Common.Tags;
using LormeVexServer.Community;
using LormeVexServer.Community.Blog;
using LormeVexServer.Community.Club;
using LormeVexServer.Community.Forum;
using LormeVexServer.Community.ImageGallery;
using LormeVexServer.Community.MyPage;
using LormeVexServer.Community.Security;
using LormeVexServer.Core;
using LormeVexServer.Data.Entity;
using LormeVexServer.Templates.RelatePlus.Pages.Base;
using LormeVexServer.Web.Routing;
using Image = LormeVexServer.Community.ImageGallery.Image;

namespace LormeVexServer.Templates.RelatePlus.Utils
{
    /// <summary>
    /// The lists a listing box can show.
    /// </summary>
    public enum ListingType
    {
        Alphabetical,
        MostRecent,
        MostViewed,
        Online
    }

    /// <summary>
    /// Thumbnail sizes; the value is the side in pixels.
    /// </summary>
    public enum ImageSize
    {
        Tiny = 32,
        Small = 64,
        Medium = 120,
        Large = 400
    }

    public enum UsersListMode
    {
        Members,
        Friends
    }

    /// <summary>
    /// How long the results of each kind of listing may be cached.
    /// </summary>
    public static class CacheTimeOut
    {
        public static readonly TimeSpan Alphabetical = TimeSpan.FromMinutes(5);
        public static readonly TimeSpan MostRecent = TimeSpan.FromMinutes(1);
        public static readonly TimeSpan MostViewed = TimeSpan.FromMinutes(5);
        public static readonly TimeSpan Search = TimeSpan.FromMinutes(1);
    }

    /// <summary>
    /// Raised by a listing box for a page of its list (or the same page after a change).
    /// </summary>
    public class ItemsChangedEventArgs : EventArgs
    {
        public ItemsChangedEventArgs(int newPageIndex, ListingType listType)
        {
            NewPageIndex = newPageIndex;
            ListType = listType;
        }

        public int NewPageIndex { get; private set; }

        public ListingType ListType { get; private set; }
    }

    /// <summary>
    /// Formatting of texts and dates, the addresses of the community's entities, and the checks of
    /// users against them.
    /// </summary>
    public static class ExtensionMethods
    {
        #region Texts and dates

        /// <summary>
        /// How long ago the time was, e.g. "5 minutes ago"; a week or more: the date.
        /// </summary>
        public static string FormatTimeSince(this DateTime time)
        {
            TimeSpan since = DateTime.Now - time;
            if (since.TotalMinutes < 1)
                return "just now";
            if (since.TotalHours < 1)
                return Plural((int)since.TotalMinutes, "minute") + " ago";
            if (since.TotalDays < 1)
                return Plural((int)since.TotalHours, "hour") + " ago";
            if (since.TotalDays < 7)
                return Plural((int)since.TotalDays, "day") + " ago";
            return time.FormatShortDate();
        }

        public static string FormatShortDate(this DateTime time)
        {
            return time.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The text without its HTML tags, HTML-encoded.
        /// </summary>
        public static string FormatContentTextNoHtml(this string text)
        {
            return text == null ? string.Empty : HttpUtility.HtmlEncode(HttpUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", string.Empty)));
        }

        public static string FormatOrEncodeContentText(this string text)
        {
            return text == null ? string.Empty : HttpUtility.HtmlEncode(text);
        }

        /// <summary>
        /// The text cut to the length, "..." marking the cut.
        /// </summary>
        public static string Crop(this string text, int length)
        {
            if (text == null)
                return string.Empty;
            return text.Length <= length ? text : text.Substring(0, length) + "...";
        }

        /// <summary>
        /// Words longer than the length are broken with the separator every length characters.
        /// </summary>
        public static string SplitLongWords(this string text, int length, string separator)
        {
            if (string.IsNullOrEmpty(text))
                return text ?? string.Empty;
            return Regex.Replace(text, "\\S{" + (length + 1) + ",}", m =>
            {
                StringBuilder split = new StringBuilder();
                for (int i = 0; i < m.Value.Length; i += length)
                {
                    if (i > 0)
                        split.Append(separator);
                    split.Append(m.Value.Substring(i, Math.Min(length, m.Value.Length - i)));
                }
                return split.ToString();
            });
        }

        private static string Plural(int count, string word)
        {
            return count + " " + word + (count == 1 ? string.Empty : "s");
        }

        #endregion

        #region Users and authors

        public static string GetPresentationName(this IUser user)
        {
            return user.GetPresentationName(100, false);
        }

        /// <summary>
        /// The user's alias cut to the length; formatted: HTML-encoded.
        /// </summary>
        public static string GetPresentationName(this IUser user, int maxLength, bool formatText)
        {
            if (user == null)
                return string.Empty;
            string name = user.Alias.Crop(maxLength);
            return formatText ? name.FormatOrEncodeContentText() : name;
        }

        public static string GetPresentationName(this IAuthor author)
        {
            return author.GetPresentationName(100, false);
        }

        public static string GetPresentationName(this IAuthor author, int maxLength, bool formatText)
        {
            IUser user = author.GetUser();
            if (user != null)
                return user.GetPresentationName(maxLength, formatText);
            string name = (author.Name ?? string.Empty).Crop(maxLength);
            return formatText ? name.FormatOrEncodeContentText() : name;
        }


        public static T GetActionValueFromUserOrDefault<T>(this UserAuthor author, T defaultValue, Func<IUser, T> action)
        {
            return author != null && author.User != null ? action(author.User) : defaultValue;
        }

        public static bool CompareUserId(this IUser user, IAuthor author)
        {
            IUser authorUser = author == null ? null : author.GetUser();
            return user != null && authorUser != null && user.ID == authorUser.ID;
        }

        public static bool IsAdminOrModerator(this IUser user)
        {
            return user != null && (user.IsCommunityAdmin() || user.IsCommunityModerator());
        }


        public static void SetIsMale(this IUser user, bool isMale)
        {
            user.SetAttributeValue("IsMale", isMale);
        }

        public static void SetLivesIn(this IUser user, string country)
        {
            user.SetAttributeValue("LivesIn", country);
        }

        #endregion

        #region Addresses

        public static Uri GetMyPageUri(this IUser user)
        {
            return PageUri(Pages.Base.PageBase.MyPage, "userId", user.ID);
        }

        public static Uri GetPortraitUri(this IUser user)
        {
            return user.GetPortraitUri(ImageSize.Medium);
        }

        /// <summary>
        /// The thumbnail of the user's portrait (the image in the MyPage gallery owned as "portrait"), or
        /// the placeholder.
        /// </summary>
        public static Uri GetPortraitUri(this IUser user, ImageSize size)
        {
            MyPage myPage = user == null ? null : MyPageHandler.Instance.GetMyPage(user);
            Image portrait = myPage == null || myPage.ImageGallery == null ? null
                : myPage.ImageGallery.Images.FirstOrDefault(i => i.OwnedBy != null && string.Equals(i.OwnedBy.Context, "portrait", StringComparison.OrdinalIgnoreCase));
            return portrait == null ? NoImage() : portrait.GetThumbnailUri(size);
        }

        public static Uri GetPortraitUri(this IAuthor author)
        {
            IUser user = author.GetUser();
            return user == null ? NoImage() : user.GetPortraitUri(ImageSize.Medium);
        }


        public static Uri GetPresentationImageUri(this ImageGallery gallery)
        {
            Image first = gallery.Images.FirstOrDefault();
            return first == null ? NoImage() : first.GetThumbnailUri(ImageSize.Medium);
        }

        public static Uri GetPresentationImageUri(this Blog blog)
        {
            return blog.GetPresentationImageUri(ImageSize.Medium);
        }

        /// <summary>
        /// A blog is presented by the portrait of its author.
        /// </summary>
        public static Uri GetPresentationImageUri(this Blog blog, ImageSize size)
        {
            IUser user = blog.Author.GetUser();
            return user == null ? NoImage() : user.GetPortraitUri(size);
        }

        public static Uri GetPresentationImageUri(this Club club, ImageSize size)
        {
            return NoImage();
        }


        public static Uri GetClubUri(this Club club)
        {
            return PageUri(Pages.Base.PageBase.GetPageOfType("Club"), "clubId", club.ID);
        }

        /// <summary>
        /// The entry's address below the my blog page, as the blog partial router builds it.
        /// </summary>
        public static Uri GetEntryUri(this Entry entry)
        {
            return Absolute(RouteCollectionExtensions.GetVirtualPath(entry));
        }

        public static Uri GetTopicUri(this Topic topic)
        {
            return PageUri(Pages.Base.PageBase.GetPageOfType("Forum"), "topicId", topic.ID);
        }

        internal static Uri PageUri(PageData page, string name, int id)
        {
            if (page == null)
                return Absolute("/");
            return new UrlBuilder(UriSupport.AddQueryString(page.LinkURL, name, id.ToString(CultureInfo.InvariantCulture))).Uri;
        }

        private static Uri NoImage()
        {
            return Absolute(VirtualPathUtility.ToAbsolute("~/Templates/RelatePlus/Styles/Images/noThumbnail.png"));
        }

        internal static Uri Absolute(string url)
        {
            return new UrlBuilder(url ?? "/").Uri;
        }

        #endregion

        #region Community entities

        /// <summary>
        /// The club whose forum the topic is in, or null.
        /// </summary>
        public static Club GetBelongsToClub(this Topic topic)
        {
            RoomBase room = topic.Room;
            Forum forum = room == null ? null : room.Forum;
            return forum == null || forum.OwnedBy == null ? null : forum.OwnedBy.Entity as Club;
        }

        /// <summary>
        /// Whether the user is a (full) member of the club.
        /// </summary>
        public static bool IsClubMember(this Club club, IUser user)
        {
            Membership membership = ClubHandler.Instance.GetMembership(club, user);
            return membership != null && membership.MembershipType == MembershipType.Full;
        }

        /// <summary>
        /// The galleries of the user's MyPage gallery.
        /// </summary>
        public static ImageGalleryCollection GetImageGalleries(this MyPage myPage)
        {
            return myPage.ImageGallery == null ? new ImageGalleryCollection() : myPage.ImageGallery.Children;
        }

        public static bool IsCommentsAndRatingEnabled(this PageData page)
        {
            object enabled = page["EnableCommentsAndRating"];
            return enabled is bool && (bool)enabled;
        }

        /// <summary>
        /// The entity of a search index ID, or null.
        /// </summary>
        public static T GetEntityFromGuid<T>(this Guid id) where T : class
        {
            return LormeVexServer.Community.Search.SearchHandler.GetEntity(id) as T;
        }

        /// <summary>
        /// The item type the search index gives the entities of the type.
        /// </summary>
        public static string GetSearchFieldItemType(Type type)
        {
            return type.FullName;
        }

        #endregion

        #region Tags



        #endregion
    }
}

namespace LormeVexServer.Templates.RelatePlus
{
    /// <summary>
    /// The extensions of the community's entities the templates call without the Utils namespace:
    /// the user behind an author, access checks, thumbnail and gallery addresses, and tags of a text
    /// box.
    /// </summary>
    public static class EntityExtensions
    {
        /// <summary>
        /// The user behind the author, or null when the author is no user.
        /// </summary>
        public static IUser GetUser(this IAuthor author)
        {
            UserAuthor userAuthor = author as UserAuthor;
            return userAuthor == null ? null : userAuthor.User;
        }

        /// <summary>
        /// Whether the user has the rights on the entity: administrators and moderators have all, the
        /// author of the entity too; others may only read.
        /// </summary>
        public static bool CheckAccess(this IUser user, IEntity entity, FrameworkEntityAccessRights requiredRights)
        {
            if (user == null || entity == null)
                return false;
            if (Utils.ExtensionMethods.IsAdminOrModerator(user))
                return true;
            System.Reflection.PropertyInfo author = entity.GetType().GetProperty("Author", typeof(IAuthor));
            if (author != null && Utils.ExtensionMethods.CompareUserId(user, (IAuthor)author.GetValue(entity, null)))
                return true;
            return !requiredRights.Add && !requiredRights.Modify && !requiredRights.Remove && !requiredRights.Tag;
        }

        public static Uri GetThumbnailUri(this Image image, Utils.ImageSize size)
        {
            return Utils.ExtensionMethods.Absolute(ImageGalleryHandler.Instance.GetThumbnail(image, (int)size, (int)size, ThumbnailFormat.Proportional).Url);
        }

        public static Uri GetImageGalleryUri(this ImageGallery gallery)
        {
            return Utils.ExtensionMethods.PageUri(Pages.Base.PageBase.GetPageOfType("ImageGalleries"), "imageGalleryId", gallery.ID);
        }

        /// <summary>
        /// The comma-separated tags of the box; a tag of 50 characters or more fails the validator.
        /// </summary>
        public static TagCollection GetTags(this TextBox textBox, CustomValidator validator)
        {
            TagCollection tags = new TagCollection();
            foreach (string name in (textBox.Text ?? string.Empty).Split(','))
            {
                string tag = name.Trim();
                if (tag.Length == 0)
                    continue;
                if (tag.Length >= 50)
                {
                    validator.IsValid = false;
                    continue;
                }
                tags.Add(new Tag(tag));
            }
            return tags;
        }

        public static string GetTextBoxString(this TagCollection tags)
        {
            return string.Join(", ", tags.Select(t => t.Name).ToArray());
        }
    }
}
