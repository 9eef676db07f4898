/*
 * Gives tests access to the private fields of a LormeVexServer.Blog.MetaWeblog.Data.CategoryData
 * object and to its ToCategory conversion, all forwarded by name through MSTest's PrivateObject.
 * The type is resolved once in the static constructor, and AttachShadow wraps an existing
 * instance. The field members read and write the target's fields directly. A test can fill a
 * CategoryData this way, call ToCategory and inspect the BlogCategory it produces.
 */
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System;

namespace LormeVexServer.Blog.MetaWeblog.Data
{
    [Shadowing("LormeVexServer.Blog.MetaWeblog.Data.CategoryData")]
    public class CategoryData_Accessor : BaseShadow
    {

        /// <summary>
        /// Static and shared by all CategoryData_Accessor instances. The static constructor sets it
        /// before first use.
        /// </summary>
        protected static PrivateType m_privateType;

        static CategoryData_Accessor()
        {
            // Resolves CategoryData from the blog assembly by full name. A failure here surfaces
            // as a TypeInitializationException on first use of this class.
            m_privateType = new PrivateType("LormeVexServer.Blog, Version=5.2.375.133, Culture=neutral, PublicKeyToken=8fe83dea738b45b7", "LormeVexServer.Blog.MetaWeblog.Data.CategoryData");
        }

        public CategoryData_Accessor(PrivateObject privateObject) :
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

        public static CategoryData_Accessor AttachShadow(object target)
        {
            return new CategoryData_Accessor(new PrivateObject(target, m_privateType));
        }

        /// <summary>
        /// Returns the real BlogCategory produced by the target, not an accessor. To read its
        /// private state, the result can in turn be wrapped with
        /// BlogCategory_Accessor.AttachShadow.
        /// </summary>
        [Shadowing("ToCategory@0")]
        public LormeVexServer.Blog.BlogCategory ToCategory()
        {
            System.Type[] parameterTypes = new System.Type[0];
            object[] arguments = new object[0];
            return ((LormeVexServer.Blog.BlogCategory)((object)(m_privateObject.Invoke("ToCategory", parameterTypes, arguments))));
        }

        /// <summary>
        /// Each string field member reads by casting the boxed value, so an unset field reads as
        /// null. The setter assigns the field by its exact name without running any target code.
        /// </summary>
        [Shadowing("categoryName")]
        public string categoryName
        {
            get
            {
                return ((string)((object)(m_privateObject.GetField("categoryName"))));
            }
            set
            {
                m_privateObject.SetField("categoryName", ((object)(value)));
            }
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

        [Shadowing("categoryId")]
        public string categoryId
        {
            get
            {
                return ((string)((object)(m_privateObject.GetField("categoryId"))));
            }
            set
            {
                m_privateObject.SetField("categoryId", ((object)(value)));
            }
        }

        /// <summary>
        /// rssUrl and htmlUrl are plain string fields here, so no URI parsing or checking happens
        /// on either read or write.
        /// </summary>
        [Shadowing("rssUrl")]
        public string rssUrl
        {
            get
            {
                return ((string)((object)(m_privateObject.GetField("rssUrl"))));
            }
            set
            {
                m_privateObject.SetField("rssUrl", ((object)(value)));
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

        [Shadowing("htmlUrl")]
        public string htmlUrl
        {
            get
            {
                return ((string)((object)(m_privateObject.GetField("htmlUrl"))));
            }
            set
            {
                m_privateObject.SetField("htmlUrl", ((object)(value)));
            }
        }

        [Shadowing("name")]
        public string name
        {
            get
            {
                return ((string)((object)(m_privateObject.GetField("name"))));
            }
            set
            {
                m_privateObject.SetField("name", ((object)(value)));
            }
        }

        /// <summary>
        /// parent_id and parentId below are two separate fields with different types, string here
        /// and int there. Each is reached only by its own exact name.
        /// </summary>
        [Shadowing("parent_id")]
        public string parent_id
        {
            get
            {
                return ((string)((object)(m_privateObject.GetField("parent_id"))));
            }
            set
            {
                m_privateObject.SetField("parent_id", ((object)(value)));
            }
        }

        [Shadowing("slug")]
        public string slug
        {
            get
            {
                return ((string)((object)(m_privateObject.GetField("slug"))));
            }
            set
            {
                m_privateObject.SetField("slug", ((object)(value)));
            }
        }

        /// <summary>
        /// Unboxes the int field. An int field is never null, so this cast does not fail for lack
        /// of a value, and the setter boxes the int before SetField.
        /// </summary>
        [Shadowing("parentId")]
        public int parentId
        {
            get
            {
                return ((int)((object)(m_privateObject.GetField("parentId"))));
            }
            set
            {
                m_privateObject.SetField("parentId", ((object)(value)));
            }
        }
    }
}
