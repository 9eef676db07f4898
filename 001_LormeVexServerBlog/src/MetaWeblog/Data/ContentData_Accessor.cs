/*
 * Wraps a LormeVexServer.Blog.MetaWeblog.Data.ContentData object for tests, forwarding its
 * ToBlogPost conversion and its private fields by name through MSTest's PrivateObject. A test can
 * set the fields directly, call ToBlogPost and then check the resulting BlogPost, for example
 * through BlogPost_Accessor.
 */
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System;

namespace LormeVexServer.Blog.MetaWeblog.Data
{
    [Shadowing("LormeVexServer.Blog.MetaWeblog.Data.ContentData")]
    public class ContentData_Accessor : BaseShadow
    {

        /// <summary>
        /// Shared static type handle, set once by the static constructor and used by AttachShadow
        /// for each new wrapper.
        /// </summary>
        protected static PrivateType m_privateType;

        static ContentData_Accessor()
        {
            m_privateType = new PrivateType("LormeVexServer.Blog, Version=5.2.375.133, Culture=neutral, PublicKeyToken=8fe83dea738b45b7", "LormeVexServer.Blog.MetaWeblog.Data.ContentData");
        }

        public ContentData_Accessor(PrivateObject privateObject) :
                base(privateObject)
        {
        }

        public static PrivateType ShadowedType
        {
            get
            {
                return m_privateType;
            }
        }

        public static ContentData_Accessor AttachShadow(object target)
        {
            return new ContentData_Accessor(new PrivateObject(target, m_privateType));
        }

        /// <summary>
        /// Returns the real BlogPost built by the target, cast from the object that Invoke returns.
        /// A null result stays null.
        /// </summary>
        [Shadowing("ToBlogPost@0")]
        public LormeVexServer.Blog.BlogPost ToBlogPost()
        {
            System.Type[] parameterTypes = new System.Type[0];
            object[] arguments = new object[0];
            return ((LormeVexServer.Blog.BlogPost)((object)(m_privateObject.Invoke("ToBlogPost", parameterTypes, arguments))));
        }

        [Shadowing("title")]
        public string title
        {
            get
            {
                return ((string)((object)(m_privateObject.GetField("title"))));
            }
            set
            {
                m_privateObject.SetField("title", ((object)(value)));
            }
        }

        [Shadowing("postid")]
        public string postid
        {
            get
            {
                return ((string)((object)(m_privateObject.GetField("postid"))));
            }
            set
            {
                m_privateObject.SetField("postid", ((object)(value)));
            }
        }

        [Shadowing("description")]
        public string description
        {
            get
            {
                return ((string)((object)(m_privateObject.GetField("description"))));
            }
            set
            {
                m_privateObject.SetField("description", ((object)(value)));
            }
        }

        /// <summary>
        /// dateCreated is a DateTime field, so the getter unboxes it and the setter boxes the value
        /// before SetField.
        /// </summary>
        [Shadowing("dateCreated")]
        public System.DateTime dateCreated
        {
            get
            {
                return ((System.DateTime)((object)(m_privateObject.GetField("dateCreated"))));
            }
            set
            {
                m_privateObject.SetField("dateCreated", ((object)(value)));
            }
        }

        [Shadowing("categories")]
        public string[] categories
        {
            get
            {
                // The boxed array is cast directly to string[], and a null field yields null.
                object fieldValue = m_privateObject.GetField("categories");
                return ((string[])(fieldValue));
            }
            set
            {
                m_privateObject.SetField("categories", ((object)(value)));
            }
        }

        /// <summary>
        /// link is a plain string field here, while BlogPost exposes Link as a Uri. This accessor
        /// does no conversion between the two.
        /// </summary>
        [Shadowing("link")]
        public string link
        {
            get
            {
                return ((string)((object)(m_privateObject.GetField("link"))));
            }
            set
            {
                m_privateObject.SetField("link", ((object)(value)));
            }
        }
    }
}
