using LormeVexServer.Core;

namespace LormeVexServer.Templates.RelatePlus.PageTypes
{
    /// <summary>
    /// The page type of the members' blogs (page type "MyBlog").
    /// </summary>
    public class MyBlog : PageData
    {
    }

    /// <summary>
    /// The page type of news articles (page type "News").
    /// </summary>
    public class News : PageData
    {
    }
}
