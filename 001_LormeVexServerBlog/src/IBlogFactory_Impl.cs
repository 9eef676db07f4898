/*
 * Wraps an object through the blog factory interface type so tests can call its methods by
 * reflection under the same IBlogFactory_Accessor contract that BlogFactory_Accessor fulfils. The
 * static PrivateType is resolved from the interface rather than a class, and AttachShadow pairs a
 * target object with it. Each method packs its arguments into parallel type and value arrays,
 * invokes the member with exactly that signature on the wrapped object, and casts any result back.
 * It has ten instance methods and no static properties, fields, SavePage, ListAllCategories or
 * FileInfo overload of UploadFile.
 */
namespace LormeVexServer.Blog {
    using System;
    using System.Collections.Generic;
    using System.IO;
    using LormeVexServer.Core;
    using LormeVexServer.DataAbstraction;
    using LormeVexServer.Blog;
    using LormeVexServer.Security;
    using LormeVexServer;
    using LormeVexServer.Editor;
    using Microsoft.VisualStudio.TestTools.UnitTesting;
    
    
    /// <summary>
    /// Because it implements IBlogFactory_Accessor as well, a test written against that interface
    /// can run on this wrapper or on BlogFactory_Accessor.
    /// </summary>
    public class IBlogFactory_Impl : Microsoft.VisualStudio.TestTools.UnitTesting.BaseShadow, LormeVexServer.Blog.IBlogFactory_Accessor {
        
        protected static Microsoft.VisualStudio.TestTools.UnitTesting.PrivateType m_privateType;
        
        static IBlogFactory_Impl() {
            // The name resolved here is the interface, so member lookups go through the interface
            // type rather than a concrete class.
            m_privateType = new Microsoft.VisualStudio.TestTools.UnitTesting.PrivateType("LormeVexServer.Blog, Version=5.2.375.133, Culture=neutral, PublicKeyToken=8fe83dea738b4" +
                    "5b7", "LormeVexServer.Blog.IBlogFactory");
        }
        
        /// <summary>
        /// The PrivateObject given here must wrap an object on which the interface's methods can be
        /// called.
        /// </summary>
        public IBlogFactory_Impl(Microsoft.VisualStudio.TestTools.UnitTesting.PrivateObject privateObject) : 
                base(privateObject) {
        }
        
        public static Microsoft.VisualStudio.TestTools.UnitTesting.PrivateType ShadowedType {
            get {
                return m_privateType;
            }
        }
        
        /// <summary>
        /// Pairs the target with the interface's PrivateType.
        /// </summary>
        public static LormeVexServer.Blog.IBlogFactory_Impl AttachShadow(object target) {
            return new LormeVexServer.Blog.IBlogFactory_Impl(new Microsoft.VisualStudio.TestTools.UnitTesting.PrivateObject(target, m_privateType));
        }
        
        [Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("CreateBlogPost@3")]
        public virtual string CreateBlogPost(string blogID, LormeVexServer.Blog.BlogPost content, bool publish) {
            // Parameter types and values share indexes in the two arrays and follow the interface
            // method's parameter order; a mismatch makes the lookup fail or misroutes arguments.
            System.Type[] paramTypes = new System.Type[3];
            object[] paramValues = new object[3];
            paramTypes[0] = typeof(string);
            paramTypes[1] = typeof(LormeVexServer.Blog.BlogPost);
            paramTypes[2] = typeof(bool);
            paramValues[0] = blogID;
            paramValues[1] = content;
            paramValues[2] = publish;
            // The string result comes back unchanged, including null.
            return ((string)(m_privateObject.Invoke("CreateBlogPost", paramTypes, paramValues)));
        }
        
        [Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("EditBlogPost@3")]
        public virtual void EditBlogPost(string postID, LormeVexServer.Blog.BlogPost content, bool publish) {
            System.Type[] paramTypes = new System.Type[3];
            object[] paramValues = new object[3];
            paramTypes[0] = typeof(string);
            paramTypes[1] = typeof(LormeVexServer.Blog.BlogPost);
            paramTypes[2] = typeof(bool);
            paramValues[0] = postID;
            paramValues[1] = content;
            paramValues[2] = publish;
            // No result is returned, so callers can only observe what the call changed.
            m_privateObject.Invoke("EditBlogPost", paramTypes, paramValues);
        }
        
        [Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("EditVersionedBlogPost@3")]
        public virtual string EditVersionedBlogPost(string postID, LormeVexServer.Blog.BlogPost content, bool publish) {
            System.Type[] paramTypes = new System.Type[3];
            object[] paramValues = new object[3];
            paramTypes[0] = typeof(string);
            paramTypes[1] = typeof(LormeVexServer.Blog.BlogPost);
            paramTypes[2] = typeof(bool);
            paramValues[0] = postID;
            paramValues[1] = content;
            paramValues[2] = publish;
            // Same arguments as EditBlogPost, but the real method's string result is handed back
            // here.
            return ((string)(m_privateObject.Invoke("EditVersionedBlogPost", paramTypes, paramValues)));
        }
        
        [Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("DeleteBlogPost@1")]
        public virtual void DeleteBlogPost(string postID) {
            System.Type[] paramTypes = new System.Type[1];
            object[] paramValues = new object[1];
            paramTypes[0] = typeof(string);
            paramValues[0] = postID;
            // A single string type selects the one-parameter member.
            m_privateObject.Invoke("DeleteBlogPost", paramTypes, paramValues);
        }
        
        [Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("GetBlogPost@1")]
        public virtual LormeVexServer.Blog.BlogPost GetBlogPost(string postID) {
            System.Type[] paramTypes = new System.Type[1];
            object[] paramValues = new object[1];
            paramTypes[0] = typeof(string);
            paramValues[0] = postID;
            // The cast fails with InvalidCastException if the returned object is not a BlogPost;
            // null passes through.
            return ((LormeVexServer.Blog.BlogPost)(m_privateObject.Invoke("GetBlogPost", paramTypes, paramValues)));
        }
        
        [Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("GetRecentBlogPosts@2")]
        public virtual System.Collections.Generic.List<LormeVexServer.Blog.BlogPost> GetRecentBlogPosts(string blogID, int numberOfPost) {
            System.Type[] paramTypes = new System.Type[2];
            object[] paramValues = new object[2];
            paramTypes[0] = typeof(string);
            paramTypes[1] = typeof(int);
            paramValues[0] = blogID;
            // The count is boxed and forwarded without any range check.
            paramValues[1] = numberOfPost;
            return ((System.Collections.Generic.List<LormeVexServer.Blog.BlogPost>)(m_privateObject.Invoke("GetRecentBlogPosts", paramTypes, paramValues)));
        }
        
        [Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("UploadFile@3")]
        public virtual System.Uri UploadFile(string blogID, string fileName, System.IO.Stream file) {
            System.Type[] paramTypes = new System.Type[3];
            object[] paramValues = new object[3];
            paramTypes[0] = typeof(string);
            paramTypes[1] = typeof(string);
            // Stream as the third type picks the three-parameter UploadFile; this wrapper has no
            // FileInfo overload to confuse it with.
            paramTypes[2] = typeof(System.IO.Stream);
            paramValues[0] = blogID;
            paramValues[1] = fileName;
            paramValues[2] = file;
            return ((System.Uri)(m_privateObject.Invoke("UploadFile", paramTypes, paramValues)));
        }
        
        [Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("GetCategories@1")]
        public virtual System.Collections.Generic.List<LormeVexServer.Blog.BlogCategory> GetCategories(string blogID) {
            System.Type[] paramTypes = new System.Type[1];
            object[] paramValues = new object[1];
            paramTypes[0] = typeof(string);
            paramValues[0] = blogID;
            // The returned list is the one the real method built, handed back without copying
            // here.
            return ((System.Collections.Generic.List<LormeVexServer.Blog.BlogCategory>)(m_privateObject.Invoke("GetCategories", paramTypes, paramValues)));
        }
        
        [Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("CreateNewCategory@2")]
        public virtual string CreateNewCategory(string blogID, LormeVexServer.Blog.BlogCategory category) {
            System.Type[] paramTypes = new System.Type[2];
            object[] paramValues = new object[2];
            paramTypes[0] = typeof(string);
            paramTypes[1] = typeof(LormeVexServer.Blog.BlogCategory);
            paramValues[0] = blogID;
            paramValues[1] = category;
            // The category object is passed by reference as given, so changes the real method
            // makes to it are visible to the caller.
            return ((string)(m_privateObject.Invoke("CreateNewCategory", paramTypes, paramValues)));
        }
        
        [Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("GetUserBlogs@1")]
        public virtual System.Collections.Generic.List<LormeVexServer.Blog.UserBlog> GetUserBlogs(string username) {
            System.Type[] paramTypes = new System.Type[1];
            object[] paramValues = new object[1];
            paramTypes[0] = typeof(string);
            paramValues[0] = username;
            // username goes through unchecked, so a null or empty name reaches the real method as
            // is.
            return ((System.Collections.Generic.List<LormeVexServer.Blog.UserBlog>)(m_privateObject.Invoke("GetUserBlogs", paramTypes, paramValues)));
        }
    }
}
