/*
 * Declares, for test code, the operations of the blog factory interface, with each member
 * repeating a target signature and carrying a shadowing attribute that names the real member.
 * Posts, categories, uploaded files and user blogs pass in and out as the domain types of the
 * LormeVexServer.Blog namespace, and string blog, post and user IDs identify them.
 */
using System.IO;
using LormeVexServer.Blog.Domain;
using System.Collections.Generic;

namespace LormeVexServer.Blog
{
    /// <summary>
    /// The attribute string is the full name of the shadowed interface, so it has to follow that
    /// interface if its namespace or name changes.
    /// </summary>
    [global::Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("LormeVexServer.Blog.IBlogFactory")]
    public interface IBlogFactory_Accessor
    {
        /// <summary>
        /// Each member attribute is the target member name, then @, then its parameter count;
        /// CreateBlogPost@3 counts blogID, content and publish. A change to a real signature needs
        /// both the declaration and this count updated.
        /// </summary>
        [global::Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("CreateBlogPost@3")]
        string CreateBlogPost(string blogID, global::LormeVexServer.Blog.BlogPost content, bool publish);

        [global::Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("EditBlogPost@3")]
        void EditBlogPost(string postID, global::LormeVexServer.Blog.BlogPost content, bool publish);

        [global::Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("EditVersionedBlogPost@3")]
        string EditVersionedBlogPost(string postID, global::LormeVexServer.Blog.BlogPost content, bool publish);

        [global::Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("DeleteBlogPost@1")]
        void DeleteBlogPost(string postID);

        [global::Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("GetBlogPost@1")]
        global::LormeVexServer.Blog.BlogPost GetBlogPost(string postID);

        [global::Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("GetRecentBlogPosts@2")]
        List<global::LormeVexServer.Blog.BlogPost> GetRecentBlogPosts(string blogID, int numberOfPost);

        [global::Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("UploadFile@3")]
        global::System.Uri UploadFile(string blogID, string fileName, Stream file);

        [global::Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("GetCategories@1")]
        List<global::LormeVexServer.Blog.BlogCategory> GetCategories(string blogID);

        [global::Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("CreateNewCategory@2")]
        string CreateNewCategory(string blogID, global::LormeVexServer.Blog.BlogCategory category);

        [global::Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("GetUserBlogs@1")]
        List<global::LormeVexServer.Blog.UserBlog> GetUserBlogs(string username);
    }
}
