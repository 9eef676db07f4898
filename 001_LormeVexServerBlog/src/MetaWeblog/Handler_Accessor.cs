/*
 * Lets test code call the members of the MetaWeblog Handler type by reflection. A static
 * constructor loads the target type once from an assembly name and a type name. AttachShadow or
 * the constructor then wraps a live Handler instance in a PrivateObject, which the base class
 * holds. Each wrapper method fills a parameter-type array and an argument array in the target's
 * parameter order, calls Invoke with the target member's exact name, and casts the returned object
 * to the declared result type. The wrappers keep no state beyond that wrapped instance and the
 * shared type.
 */
using System;
using LormeVexServer.Blog;
using LormeVexServer.Blog.Services;
using LormeVexServer.Blog.MetaWeblog.Data;
using LormeVexServer.Blog.Domain;
using LormeVexServer.Blog.MetaWeblog;

namespace LormeVexServer.Blog.MetaWeblog
{
    /// <summary>
    /// The attribute gives the full name of the shadowed class and has to agree with the type name
    /// passed to PrivateType below.
    /// </summary>
    [global::Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("LormeVexServer.Blog.MetaWeblog.Handler")]
    public class Handler_Accessor : global::Microsoft.VisualStudio.TestTools.UnitTesting.BaseShadow
    {
        /// <summary>
        /// Shared by every Handler_Accessor instance; it is set once in the static constructor and
        /// read by ShadowedType and AttachShadow.
        /// </summary>
        protected static global::Microsoft.VisualStudio.TestTools.UnitTesting.PrivateType m_privateType;
        static Handler_Accessor()
        {
            // The type is found from the assembly's display name plus the full type name, so a
            // renamed type or an assembly with a different identity makes this load fail.
            m_privateType = new global::Microsoft.VisualStudio.TestTools.UnitTesting.PrivateType("LormeVexServer.Blog, Version=5.2.375.133, Culture=neutral, PublicKeyToken=8fe83dea738b45b7", "LormeVexServer.Blog.MetaWeblog.Handler");
        }
        /// <summary>
        /// The PrivateObject passed in must wrap a Handler instance; the base class keeps it as
        /// m_privateObject, and every wrapper method below invokes through it.
        /// </summary>
        public Handler_Accessor(global::Microsoft.VisualStudio.TestTools.UnitTesting.PrivateObject privateObject) : 
                base(privateObject)
        {
        }
        /// <summary>
        /// Returns the same loaded PrivateType to every caller.
        /// </summary>
        public static global::Microsoft.VisualStudio.TestTools.UnitTesting.PrivateType ShadowedType
        {
            get
            {
                return m_privateType;
            }
        }
        /// <summary>
        /// Wraps an existing object with the loaded Handler type as its declared type, so members
        /// are looked up on Handler.
        /// </summary>
        public static Handler_Accessor AttachShadow(object instance)
        {
            return new Handler_Accessor(new global::Microsoft.VisualStudio.TestTools.UnitTesting.PrivateObject(instance, m_privateType));
        }
        /// <summary>
        /// The property attribute names the property; the getter's own attribute names the method
        /// that is actually invoked.
        /// </summary>
        [global::Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("CurrentPageID")]
        public string CurrentPageID
        {
            [global::Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("get_CurrentPageID@0")]
            get
            {
                // Empty type and argument arrays select the parameterless get_CurrentPageID, which
                // is the method name a C# property getter has under reflection.
                global::System.Type[] parameterTypes = new global::System.Type[0];
                object[] arguments = new object[0];
                // Invoke returns object; the cast throws if the target returns a non-string, and a
                // null result stays null.
                return ((string)(m_privateObject.Invoke("get_CurrentPageID", parameterTypes, arguments)));
            }
        }
        [global::Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("Impersonate@2")]
        public void Impersonate(string username, string password)
        {
            // Both slots are typeof(string), so the lookup finds Impersonate(string, string); the
            // argument array must use the same positions.
            global::System.Type[] parameterTypes = new global::System.Type[2];
            object[] arguments = new object[2];
            parameterTypes[0] = typeof(string);
            parameterTypes[1] = typeof(string);
            arguments[0] = username;
            arguments[1] = password;
            m_privateObject.Invoke("Impersonate", parameterTypes, arguments);
        }
        /// <summary>
        /// Marked virtual, unlike newPost, getPost and editPost, so a derived accessor can replace
        /// it.
        /// </summary>
        [global::Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("GetUsersBlogs@3")]
        public virtual global::LormeVexServer.Blog.MetaWeblog.Data.UserBlogData[] GetUsersBlogs(string appKey, string username, string password)
        {
            // The three slots are appKey, username and password in that order. Swapping username
            // and password would still match the lookup, since all three are strings, but would
            // hand the values to the wrong parameters.
            global::System.Type[] parameterTypes = new global::System.Type[3];
            object[] arguments = new object[3];
            parameterTypes[0] = typeof(string);
            parameterTypes[1] = typeof(string);
            parameterTypes[2] = typeof(string);
            arguments[0] = appKey;
            arguments[1] = username;
            arguments[2] = password;
            return ((global::LormeVexServer.Blog.MetaWeblog.Data.UserBlogData[])(m_privateObject.Invoke("GetUsersBlogs", parameterTypes, arguments)));
        }
        [global::Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("DeletePost@5")]
        public virtual bool DeletePost(string appKey, string postId, string username, string password, bool publish)
        {
            // Five slots with publish as the only bool; the type array must read string, string,
            // string, string, bool for Invoke to find DeletePost.
            global::System.Type[] parameterTypes = new global::System.Type[5];
            object[] arguments = new object[5];
            parameterTypes[0] = typeof(string);
            parameterTypes[1] = typeof(string);
            parameterTypes[2] = typeof(string);
            parameterTypes[3] = typeof(string);
            parameterTypes[4] = typeof(bool);
            arguments[0] = appKey;
            arguments[1] = postId;
            arguments[2] = username;
            arguments[3] = password;
            // publish is boxed into the object array, and Invoke supplies it to the target's bool
            // parameter.
            arguments[4] = publish;
            return ((bool)(m_privateObject.Invoke("DeletePost", parameterTypes, arguments)));
        }
        /// <summary>
        /// Names such as newPost go to Invoke unchanged, and the default reflection lookup is
        /// case-sensitive, so the spelling must match the target exactly.
        /// </summary>
        [global::Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("newPost@5")]
        public string newPost(string blogId, string username, string password, global::LormeVexServer.Blog.MetaWeblog.Data.ContentData content, bool publish)
        {
            global::System.Type[] parameterTypes = new global::System.Type[5];
            object[] arguments = new object[5];
            parameterTypes[0] = typeof(string);
            parameterTypes[1] = typeof(string);
            parameterTypes[2] = typeof(string);
            // The slot is typed ContentData so the lookup matches the target parameter's declared
            // type.
            parameterTypes[3] = typeof(global::LormeVexServer.Blog.MetaWeblog.Data.ContentData);
            parameterTypes[4] = typeof(bool);
            arguments[0] = blogId;
            arguments[1] = username;
            arguments[2] = password;
            arguments[3] = content;
            arguments[4] = publish;
            return ((string)(m_privateObject.Invoke("newPost", parameterTypes, arguments)));
        }
        /// <summary>
        /// Returns a single ContentData for postId; a null from the target passes through the cast
        /// as null.
        /// </summary>
        [global::Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("getPost@3")]
        public global::LormeVexServer.Blog.MetaWeblog.Data.ContentData getPost(string postId, string username, string password)
        {
            global::System.Type[] parameterTypes = new global::System.Type[3];
            object[] arguments = new object[3];
            parameterTypes[0] = typeof(string);
            parameterTypes[1] = typeof(string);
            parameterTypes[2] = typeof(string);
            arguments[0] = postId;
            arguments[1] = username;
            arguments[2] = password;
            return ((global::LormeVexServer.Blog.MetaWeblog.Data.ContentData)(m_privateObject.Invoke("getPost", parameterTypes, arguments)));
        }
        /// <summary>
        /// Returns bool, where newPost returns a string, so the cast on the result is an unboxing
        /// cast.
        /// </summary>
        [global::Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("editPost@5")]
        public bool editPost(string postId, string username, string password, global::LormeVexServer.Blog.MetaWeblog.Data.ContentData content, bool publish)
        {
            global::System.Type[] parameterTypes = new global::System.Type[5];
            object[] arguments = new object[5];
            parameterTypes[0] = typeof(string);
            parameterTypes[1] = typeof(string);
            parameterTypes[2] = typeof(string);
            parameterTypes[3] = typeof(global::LormeVexServer.Blog.MetaWeblog.Data.ContentData);
            parameterTypes[4] = typeof(bool);
            arguments[0] = postId;
            arguments[1] = username;
            arguments[2] = password;
            arguments[3] = content;
            arguments[4] = publish;
            return ((bool)(m_privateObject.Invoke("editPost", parameterTypes, arguments)));
        }
        /// <summary>
        /// blogId is typed object here, while the other wrappers that take a blogId type it as
        /// string. That makes it the one argument that may hold another accessor, so it goes
        /// through the unwrapping below.
        /// </summary>
        [global::Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("newMediaObject@4")]
        public virtual global::LormeVexServer.Blog.MetaWeblog.Data.UrlData newMediaObject(object blogId, string username, string password, global::LormeVexServer.Blog.MetaWeblog.Data.FileData file)
        {
            global::System.Type[] parameterTypes = new global::System.Type[4];
            object[] arguments = new object[4];
            // The declared type stays object whatever value is passed, so the lookup still matches
            // the target's object parameter after unwrapping.
            parameterTypes[0] = typeof(object);
            parameterTypes[1] = typeof(string);
            parameterTypes[2] = typeof(string);
            parameterTypes[3] = typeof(global::LormeVexServer.Blog.MetaWeblog.Data.FileData);
            object[] argumentSlots = arguments;
            int blogIdIndex = 0;
            object blogIdValue = blogId;
            // A null blogId skips the unwrapping and is passed as null.
            if ((blogId != null))
            {
                object candidate = blogIdValue;
                // The as-cast and the is-test agree, so shadow is non-null exactly when the first
                // branch runs.
                global::Microsoft.VisualStudio.TestTools.UnitTesting.BaseShadow shadow = candidate as global::Microsoft.VisualStudio.TestTools.UnitTesting.BaseShadow;
                if ((candidate is global::Microsoft.VisualStudio.TestTools.UnitTesting.BaseShadow))
                {
                    // An accessor is replaced by its Target, the object it wraps, because the
                    // target method expects that object and not the accessor; passing a
                    // Handler_Accessor here sends its Handler instance.
                    blogIdValue = shadow.Target;
                }
                else
                {
                    // Any other value, such as a plain string ID, is passed unchanged.
                    blogIdValue = candidate;
                }
            }
            // argumentSlots is the same array as arguments, so this fills slot 0 of the array
            // handed to Invoke.
            argumentSlots[blogIdIndex] = blogIdValue;
            arguments[1] = username;
            arguments[2] = password;
            arguments[3] = file;
            // The UrlData result is cast back; a result of any other type throws
            // InvalidCastException.
            return ((global::LormeVexServer.Blog.MetaWeblog.Data.UrlData)(m_privateObject.Invoke("newMediaObject", parameterTypes, arguments)));
        }
        /// <summary>
        /// getCategories and wpGetCategories take the same parameters and return the same type;
        /// only the method name passed to Invoke tells them apart.
        /// </summary>
        [global::Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("getCategories@3")]
        public virtual global::LormeVexServer.Blog.MetaWeblog.Data.CategoryData[] getCategories(string blogId, string username, string password)
        {
            global::System.Type[] parameterTypes = new global::System.Type[3];
            object[] arguments = new object[3];
            parameterTypes[0] = typeof(string);
            parameterTypes[1] = typeof(string);
            parameterTypes[2] = typeof(string);
            arguments[0] = blogId;
            arguments[1] = username;
            arguments[2] = password;
            return ((global::LormeVexServer.Blog.MetaWeblog.Data.CategoryData[])(m_privateObject.Invoke("getCategories", parameterTypes, arguments)));
        }
        /// <summary>
        /// numberOfPost is declared as int in the type array; a different numeric type there would
        /// find no matching method.
        /// </summary>
        [global::Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("getRecentPosts@4")]
        public virtual global::LormeVexServer.Blog.MetaWeblog.Data.ContentData[] getRecentPosts(string blogId, string username, string password, int numberOfPost)
        {
            global::System.Type[] parameterTypes = new global::System.Type[4];
            object[] arguments = new object[4];
            parameterTypes[0] = typeof(string);
            parameterTypes[1] = typeof(string);
            parameterTypes[2] = typeof(string);
            parameterTypes[3] = typeof(int);
            arguments[0] = blogId;
            arguments[1] = username;
            arguments[2] = password;
            arguments[3] = numberOfPost;
            return ((global::LormeVexServer.Blog.MetaWeblog.Data.ContentData[])(m_privateObject.Invoke("getRecentPosts", parameterTypes, arguments)));
        }
        [global::Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("wpGetCategories@3")]
        public virtual global::LormeVexServer.Blog.MetaWeblog.Data.CategoryData[] wpGetCategories(string blogId, string username, string password)
        {
            global::System.Type[] parameterTypes = new global::System.Type[3];
            object[] arguments = new object[3];
            parameterTypes[0] = typeof(string);
            parameterTypes[1] = typeof(string);
            parameterTypes[2] = typeof(string);
            arguments[0] = blogId;
            arguments[1] = username;
            arguments[2] = password;
            return ((global::LormeVexServer.Blog.MetaWeblog.Data.CategoryData[])(m_privateObject.Invoke("wpGetCategories", parameterTypes, arguments)));
        }
        /// <summary>
        /// The result is the MetaWeblog.Data BlogPost array, a different type from
        /// LormeVexServer.Blog.BlogPost. Both namespaces are imported, so the fully qualified names
        /// keep the two apart.
        /// </summary>
        [global::Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("getPages@4")]
        public virtual global::LormeVexServer.Blog.MetaWeblog.Data.BlogPost[] getPages(string blogId, string username, string password, int numberofpages)
        {
            global::System.Type[] parameterTypes = new global::System.Type[4];
            object[] arguments = new object[4];
            parameterTypes[0] = typeof(string);
            parameterTypes[1] = typeof(string);
            parameterTypes[2] = typeof(string);
            parameterTypes[3] = typeof(int);
            arguments[0] = blogId;
            arguments[1] = username;
            arguments[2] = password;
            arguments[3] = numberofpages;
            return ((global::LormeVexServer.Blog.MetaWeblog.Data.BlogPost[])(m_privateObject.Invoke("getPages", parameterTypes, arguments)));
        }
        /// <summary>
        /// page_id comes last, after the credentials, whereas DeletePost takes its ID second; each
        /// array follows its own target's parameter order.
        /// </summary>
        [global::Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("deletePage@4")]
        public virtual bool deletePage(string blogId, string username, string password, string page_id)
        {
            global::System.Type[] parameterTypes = new global::System.Type[4];
            object[] arguments = new object[4];
            parameterTypes[0] = typeof(string);
            parameterTypes[1] = typeof(string);
            parameterTypes[2] = typeof(string);
            parameterTypes[3] = typeof(string);
            arguments[0] = blogId;
            arguments[1] = username;
            arguments[2] = password;
            arguments[3] = page_id;
            return ((bool)(m_privateObject.Invoke("deletePage", parameterTypes, arguments)));
        }
        /// <summary>
        /// Pages travel as PageObjectData here, where posts use ContentData.
        /// </summary>
        [global::Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("newPage@5")]
        public virtual string newPage(string blogId, string username, string password, global::LormeVexServer.Blog.MetaWeblog.Data.PageObjectData content, bool publish)
        {
            global::System.Type[] parameterTypes = new global::System.Type[5];
            object[] arguments = new object[5];
            parameterTypes[0] = typeof(string);
            parameterTypes[1] = typeof(string);
            parameterTypes[2] = typeof(string);
            parameterTypes[3] = typeof(global::LormeVexServer.Blog.MetaWeblog.Data.PageObjectData);
            parameterTypes[4] = typeof(bool);
            arguments[0] = blogId;
            arguments[1] = username;
            arguments[2] = password;
            arguments[3] = content;
            arguments[4] = publish;
            return ((string)(m_privateObject.Invoke("newPage", parameterTypes, arguments)));
        }
        [global::Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("newCategory@4")]
        public virtual string newCategory(string blogId, string username, string password, global::LormeVexServer.Blog.MetaWeblog.Data.CategoryData category)
        {
            global::System.Type[] parameterTypes = new global::System.Type[4];
            object[] arguments = new object[4];
            parameterTypes[0] = typeof(string);
            parameterTypes[1] = typeof(string);
            parameterTypes[2] = typeof(string);
            parameterTypes[3] = typeof(global::LormeVexServer.Blog.MetaWeblog.Data.CategoryData);
            arguments[0] = blogId;
            arguments[1] = username;
            arguments[2] = password;
            arguments[3] = category;
            return ((string)(m_privateObject.Invoke("newCategory", parameterTypes, arguments)));
        }
        /// <summary>
        /// The only wrapper with both blogId and pageId, six parameters in all; it returns string,
        /// while editPost returns bool.
        /// </summary>
        [global::Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("editPage@6")]
        public virtual string editPage(string blogId, string pageId, string username, string password, global::LormeVexServer.Blog.MetaWeblog.Data.PageObjectData content, bool publish)
        {
            global::System.Type[] parameterTypes = new global::System.Type[6];
            object[] arguments = new object[6];
            parameterTypes[0] = typeof(string);
            parameterTypes[1] = typeof(string);
            parameterTypes[2] = typeof(string);
            parameterTypes[3] = typeof(string);
            parameterTypes[4] = typeof(global::LormeVexServer.Blog.MetaWeblog.Data.PageObjectData);
            parameterTypes[5] = typeof(bool);
            arguments[0] = blogId;
            arguments[1] = pageId;
            arguments[2] = username;
            arguments[3] = password;
            arguments[4] = content;
            arguments[5] = publish;
            return ((string)(m_privateObject.Invoke("editPage", parameterTypes, arguments)));
        }
        /// <summary>
        /// Takes the same credentials as getPages but no count, and returns PageObjectData elements
        /// instead of BlogPost.
        /// </summary>
        [global::Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("getPageList@3")]
        public virtual global::LormeVexServer.Blog.MetaWeblog.Data.PageObjectData[] getPageList(string blogId, string username, string password)
        {
            global::System.Type[] parameterTypes = new global::System.Type[3];
            object[] arguments = new object[3];
            parameterTypes[0] = typeof(string);
            parameterTypes[1] = typeof(string);
            parameterTypes[2] = typeof(string);
            arguments[0] = blogId;
            arguments[1] = username;
            arguments[2] = password;
            return ((global::LormeVexServer.Blog.MetaWeblog.Data.PageObjectData[])(m_privateObject.Invoke("getPageList", parameterTypes, arguments)));
        }
    }
}
