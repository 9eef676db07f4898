/*
 * Gives tests reflective access to a UserBlogData object: its blogid, blogName and url string
 * fields and its ToUserBlog method. AttachShadow wraps an existing instance against the
 * UserBlogData type resolved in the static constructor, and each member forwards by name through
 * that PrivateObject. A test can seed the three fields through the setters, then call ToUserBlog
 * on the same object and inspect the UserBlog it returns.
 */
namespace LormeVexServer.Blog.MetaWeblog.Data
{
    using LormeVexServer.Blog;
    using Microsoft.VisualStudio.TestTools.UnitTesting;
    
    
    /// <summary>
    ///UserBlogData Accessor
    ///</summary>
    [global::Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("LormeVexServer.Blog.MetaWeblog.Data.UserBlogData")]
    public class UserBlogData_Accessor : BaseShadow
    {
        
        /// <summary>
        ///A static fields
        ///</summary>
        protected static PrivateType m_privateType;
        
        static UserBlogData_Accessor()
        {
            // Resolves UserBlogData once. If the assembly cannot be loaded, the exception surfaces
            // as TypeInitializationException on any use of this class.
            m_privateType = new PrivateType("LormeVexServer.Blog, Version=5.2.375.133, Culture=neutral, PublicKeyToken=8fe83dea738b45" +
                    "b7", "LormeVexServer.Blog.MetaWeblog.Data.UserBlogData");
        }
        
        /// <summary>
        ///UserBlogData Accessor constructor
        ///</summary>
        public UserBlogData_Accessor(PrivateObject a)
            : 
                base(a)
        {
        }
        
        /// <summary>
        ///Gets the type object for the shadowed class
        ///</summary>
        public static PrivateType ShadowedType
        {
            get
            {
                return m_privateType;
            }
        }
        
        /// <summary>
        ///Attaches shadow to an existing object
        ///</summary>
        public static UserBlogData_Accessor AttachShadow(object a)
        {
            // Field reads and writes through the result act on a, looked up against the
            // UserBlogData type.
            return new UserBlogData_Accessor(new PrivateObject(a, m_privateType));
        }
        
        /// <summary>
        ///ToUserBlog
        ///</summary>
        [global::Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("ToUserBlog@0")]
        public UserBlog ToUserBlog()
        {
            // Invokes the parameterless ToUserBlog on the target and casts to the real UserBlog
            // type, not UserBlog_Accessor. Wrap the result with UserBlog_Accessor.AttachShadow to
            // reach its non-public members.
            return ((UserBlog)(this.m_privateObject.Invoke("ToUserBlog", new System.Type[0], new object[0])));
        }
        
        /// <summary>
        ///blogid
        ///</summary>
        [global::Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("blogid")]
        public string blogid
        {
            get
            {
                // Reads the raw blogid string; null if never assigned.
                return ((string)(this.m_privateObject.GetField("blogid")));
            }
            set
            {
                // Writes the field directly, so values reach ToUserBlog's object without any
                // property logic.
                this.m_privateObject.SetField("blogid", value);
            }
        }
        
        /// <summary>
        ///blogName
        ///</summary>
        [global::Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("blogName")]
        public string blogName
        {
            get
            {
                // Raw read of blogName by field name.
                return ((string)(this.m_privateObject.GetField("blogName")));
            }
            set
            {
                this.m_privateObject.SetField("blogName", value);
            }
        }
        
        /// <summary>
        ///url
        ///</summary>
        [global::Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("url")]
        public string url
        {
            get
            {
                // url is kept as a string field here, while UserBlog exposes Url as a Uri.
                return ((string)(this.m_privateObject.GetField("url")));
            }
            set
            {
                // Any string, including a malformed address or null, is stored unchecked.
                this.m_privateObject.SetField("url", value);
            }
        }
    }
}
