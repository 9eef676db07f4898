/*
 * Lets test code reach the blog factory's non-public members by forwarding every call through
 * MSTest reflection helpers. A static PrivateType, built once in the static constructor from an
 * assembly-qualified type name, serves the static properties and fields. The PrivateObject handed
 * to the constructor, or made by AttachShadow, serves the instance methods. Each wrapper fills a
 * parameter-type array and a matching value array, has reflection find and call the member with
 * exactly that signature, and casts the result back to the declared return type. Static setters
 * write straight into the real type, so a value one test sets stays visible to later tests in the
 * same process.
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
    /// The shadowing attribute names the real type this wrapper stands for; implementing
    /// IBlogFactory_Accessor lets tests hold it through the same interface as IBlogFactory_Impl.
    /// </summary>
    [Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("LormeVexServer.Blog.BlogFactory")]
    public class BlogFactory_Accessor : Microsoft.VisualStudio.TestTools.UnitTesting.BaseShadow, LormeVexServer.Blog.IBlogFactory_Accessor {
        
        /// <summary>
        /// Shared by every member of this wrapper and set once by the static constructor, so static
        /// accessors below work without any instance.
        /// </summary>
        protected static Microsoft.VisualStudio.TestTools.UnitTesting.PrivateType m_privateType;
        
        static BlogFactory_Accessor() {
            // Resolves the type from an assembly display name plus a full type name; if that
            // lookup throws here, the type initializer fails and every later use of this class
            // throws TypeInitializationException.
            m_privateType = new Microsoft.VisualStudio.TestTools.UnitTesting.PrivateType("LormeVexServer.Blog, Version=5.2.375.133, Culture=neutral, PublicKeyToken=8fe83dea738b4" +
                    "5b7", "LormeVexServer.Blog.BlogFactory");
        }
        
        /// <summary>
        /// Instance methods below call through the m_privateObject held by BaseShadow, so the
        /// object passed in must wrap something that has the members those methods name.
        /// </summary>
        public BlogFactory_Accessor(Microsoft.VisualStudio.TestTools.UnitTesting.PrivateObject privateObject) : 
                base(privateObject) {
        }
        
        public static Microsoft.VisualStudio.TestTools.UnitTesting.PrivateType ShadowedType {
            get {
                return m_privateType;
            }
        }
        
        /// <summary>
        /// Use this to wrap an object obtained elsewhere; the target is paired with m_privateType
        /// for member lookups.
        /// </summary>
        public static LormeVexServer.Blog.BlogFactory_Accessor AttachShadow(object target) {
            return new LormeVexServer.Blog.BlogFactory_Accessor(new Microsoft.VisualStudio.TestTools.UnitTesting.PrivateObject(target, m_privateType));
        }
        
        [Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("DataFactory")]
        public static LormeVexServer.DataFactory DataFactory {
            [Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("get_DataFactory@0")]
            get {
                // An empty type array selects the parameterless overload; get_DataFactory is the
                // name C# gives the property's getter.
                System.Type[] paramTypes = new System.Type[0];
                object[] paramValues = new object[0];
                // The cast throws InvalidCastException if the real getter returns some other type;
                // a null result stays null.
                return ((LormeVexServer.DataFactory)(m_privateType.InvokeStatic("get_DataFactory", paramTypes, paramValues)));
            }
        }
        
        [Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("Instance")]
        public static LormeVexServer.Blog.IBlogFactory Instance {
            [Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("get_Instance@0")]
            get {
                System.Type[] paramTypes = new System.Type[0];
                object[] paramValues = new object[0];
                return ((LormeVexServer.Blog.IBlogFactory)(m_privateType.InvokeStatic("get_Instance", paramTypes, paramValues)));
            }
            // The @1 suffix matches the setter's single parameter, as @0 matches the getter; every
            // method below follows the same rule, e.g. CreateBlogPost@3 for three parameters.
            [Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("set_Instance@1")]
            set {
                System.Type[] paramTypes = new System.Type[1];
                object[] paramValues = new object[1];
                // The declared parameter type is given explicitly so the lookup still works when
                // value is null and has no runtime type to read.
                paramTypes[0] = typeof(LormeVexServer.Blog.IBlogFactory);
                paramValues[0] = value;
                // This writes the real class's static state, which outlives the test; restore the
                // previous value afterwards so later tests do not see this factory.
                m_privateType.InvokeStatic("set_Instance", paramTypes, paramValues);
            }
        }
        
        [Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("CreateBlogPost@3")]
        public virtual string CreateBlogPost(string blogID, LormeVexServer.Blog.BlogPost content, bool publish) {
            // Types and values sit at the same index in both arrays, in the real method's
            // parameter order; swapping two entries makes the lookup miss or hands arguments to
            // the wrong parameter.
            System.Type[] paramTypes = new System.Type[3];
            object[] paramValues = new object[3];
            paramTypes[0] = typeof(string);
            paramTypes[1] = typeof(LormeVexServer.Blog.BlogPost);
            paramTypes[2] = typeof(bool);
            paramValues[0] = blogID;
            paramValues[1] = content;
            // The bool is boxed into the object array, and reflection unboxes it for the call.
            paramValues[2] = publish;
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
            // Invoke's return value is discarded, so only the real method's side effects can be
            // checked after this call.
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
            // A null string from the real method comes back as null; no check happens here.
            return ((string)(m_privateObject.Invoke("EditVersionedBlogPost", paramTypes, paramValues)));
        }
        
        [Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("DeleteBlogPost@1")]
        public virtual void DeleteBlogPost(string postID) {
            System.Type[] paramTypes = new System.Type[1];
            object[] paramValues = new object[1];
            paramTypes[0] = typeof(string);
            paramValues[0] = postID;
            m_privateObject.Invoke("DeleteBlogPost", paramTypes, paramValues);
        }
        
        [Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("GetBlogPost@1")]
        public virtual LormeVexServer.Blog.BlogPost GetBlogPost(string postID) {
            System.Type[] paramTypes = new System.Type[1];
            object[] paramValues = new object[1];
            paramTypes[0] = typeof(string);
            paramValues[0] = postID;
            return ((LormeVexServer.Blog.BlogPost)(m_privateObject.Invoke("GetBlogPost", paramTypes, paramValues)));
        }
        
        [Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("GetRecentBlogPosts@2")]
        public virtual System.Collections.Generic.List<LormeVexServer.Blog.BlogPost> GetRecentBlogPosts(string blogID, int numberOfPost) {
            System.Type[] paramTypes = new System.Type[2];
            object[] paramValues = new object[2];
            paramTypes[0] = typeof(string);
            // numberOfPost is boxed with no range check, so zero or negative counts reach the real
            // method as given.
            paramTypes[1] = typeof(int);
            paramValues[0] = blogID;
            paramValues[1] = numberOfPost;
            return ((System.Collections.Generic.List<LormeVexServer.Blog.BlogPost>)(m_privateObject.Invoke("GetRecentBlogPosts", paramTypes, paramValues)));
        }
        
        [Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("UploadFile@3")]
        public virtual System.Uri UploadFile(string blogID, string fileName, System.IO.Stream file) {
            System.Type[] paramTypes = new System.Type[3];
            object[] paramValues = new object[3];
            paramTypes[0] = typeof(string);
            paramTypes[1] = typeof(string);
            // Both UploadFile overloads share one name, so the type array alone decides which one
            // reflection calls: (string, string, Stream) picks this one and (string, FileInfo)
            // picks the two-parameter one further down. The stream is passed as is; this wrapper
            // neither reads nor disposes it.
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
            return ((string)(m_privateObject.Invoke("CreateNewCategory", paramTypes, paramValues)));
        }
        
        [Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("GetUserBlogs@1")]
        public virtual System.Collections.Generic.List<LormeVexServer.Blog.UserBlog> GetUserBlogs(string username) {
            System.Type[] paramTypes = new System.Type[1];
            object[] paramValues = new object[1];
            paramTypes[0] = typeof(string);
            paramValues[0] = username;
            return ((System.Collections.Generic.List<LormeVexServer.Blog.UserBlog>)(m_privateObject.Invoke("GetUserBlogs", paramTypes, paramValues)));
        }
        
        [Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("UploadFile@2")]
        public virtual System.Uri UploadFile(string blogID, System.IO.FileInfo file) {
            System.Type[] paramTypes = new System.Type[2];
            object[] paramValues = new object[2];
            paramTypes[0] = typeof(string);
            // FileInfo here, instead of a name and a Stream, is what selects the two-parameter
            // overload.
            paramTypes[1] = typeof(System.IO.FileInfo);
            paramValues[0] = blogID;
            paramValues[1] = file;
            return ((System.Uri)(m_privateObject.Invoke("UploadFile", paramTypes, paramValues)));
        }
        
        /// <summary>
        /// This method and ListAllCategories are not virtual, unlike the methods above, and
        /// IBlogFactory_Impl offers neither of them.
        /// </summary>
        [Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("SavePage@3")]
        public string SavePage(LormeVexServer.Core.PageData pd, LormeVexServer.Blog.BlogPost content, bool publish) {
            System.Type[] paramTypes = new System.Type[3];
            object[] paramValues = new object[3];
            paramTypes[0] = typeof(LormeVexServer.Core.PageData);
            paramTypes[1] = typeof(LormeVexServer.Blog.BlogPost);
            paramTypes[2] = typeof(bool);
            paramValues[0] = pd;
            paramValues[1] = content;
            paramValues[2] = publish;
            return ((string)(m_privateObject.Invoke("SavePage", paramTypes, paramValues)));
        }
        
        [Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("ListAllCategories@2")]
        public void ListAllCategories(LormeVexServer.DataAbstraction.Category startCategory, ref System.Collections.Generic.List<LormeVexServer.Blog.BlogCategory> retCategories) {
            System.Type[] paramTypes = new System.Type[2];
            object[] paramValues = new object[2];
            paramTypes[0] = typeof(LormeVexServer.DataAbstraction.Category);
            // MakeByRefType turns the list type into its by-reference form; only that form matches
            // the ref parameter during lookup.
            paramTypes[1] = Microsoft.VisualStudio.TestTools.UnitTesting.BaseShadow.MakeByRefType(typeof(System.Collections.Generic.List<LormeVexServer.Blog.BlogCategory>));
            paramValues[0] = startCategory;
            paramValues[1] = retCategories;
            // After the call, reflection writes the callee's final value of the ref argument back
            // into paramValues[1].
            m_privateObject.Invoke("ListAllCategories", paramTypes, paramValues);
            // Copying that slot back gives the caller ref semantics: if the real method assigns a
            // new list, retCategories now points to it; if it only adds to the passed list, the
            // same list returns with more entries.
            retCategories = ((System.Collections.Generic.List<LormeVexServer.Blog.BlogCategory>)(paramValues[1]));
        }
        
        [Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("_instance")]
        public static LormeVexServer.Blog.IBlogFactory _instance {
            get {
                // Reads the static field itself rather than going through the Instance getter.
                return ((LormeVexServer.Blog.IBlogFactory)(m_privateType.GetStaticField("_instance")));
            }
            set {
                // The field is static on the real type, so a value set here stays for the rest of
                // the process unless a test puts the old one back.
                m_privateType.SetStaticField("_instance", value);
            }
        }
        
        [Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("_dataFactory")]
        public static LormeVexServer.DataFactory _dataFactory {
            get {
                // Like _instance, this reaches the raw static field and skips the DataFactory
                // property.
                return ((LormeVexServer.DataFactory)(m_privateType.GetStaticField("_dataFactory")));
            }
            set {
                // Changes shared static state for every later caller in the process; save and
                // restore it around a test.
                m_privateType.SetStaticField("_dataFactory", value);
            }
        }
    }
}
