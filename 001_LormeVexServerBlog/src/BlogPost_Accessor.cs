/*
 * Wraps a LormeVexServer.Blog.BlogPost object for tests and forwards each public member by name
 * through MSTest's PrivateObject. The type is resolved once in the static constructor into a
 * static PrivateType, which AttachShadow hands to every new wrapper. Properties such as Title,
 * Categories and Link call the target's own accessor methods. Members starting with an underscore
 * read or write private fields directly. A test can therefore observe either the property result
 * or the raw stored value.
 */
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System;

namespace LormeVexServer.Blog
{
    [Shadowing("LormeVexServer.Blog.BlogPost")]
    public class BlogPost_Accessor : BaseShadow
    {

        /// <summary>
        /// Static and shared across all BlogPost_Accessor instances. The static constructor fills
        /// it exactly once, before any member can run.
        /// </summary>
        protected static PrivateType m_privateType;

        static BlogPost_Accessor()
        {
            // Resolution uses the assembly's full display name, so the loaded assembly must match
            // that name. A failure here surfaces as a TypeInitializationException when the
            // accessor is first used.
            m_privateType = new PrivateType("LormeVexServer.Blog, Version=5.2.375.133, Culture=neutral, PublicKeyToken=8fe83dea738b45b7", "LormeVexServer.Blog.BlogPost");
        }

        public BlogPost_Accessor(PrivateObject privateObject) :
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

        /// <summary>
        /// Builds a PrivateObject around the given target using the shared type, then wraps it. The
        /// members below are looked up by name on that type each time they are called, not at this
        /// point.
        /// </summary>
        public static BlogPost_Accessor AttachShadow(object target)
        {
            return new BlogPost_Accessor(new PrivateObject(target, m_privateType));
        }

        /// <summary>
        /// Categories goes through get_Categories and set_Categories. Whatever object the getter
        /// returns is cast to string[] with no element conversion.
        /// </summary>
        [Shadowing("Categories")]
        public string[] Categories
        {
            [Shadowing("get_Categories@0")]
            get
            {
                System.Type[] parameterTypes = new System.Type[0];
                object[] arguments = new object[0];
                return ((string[])((object)(m_privateObject.Invoke("get_Categories", parameterTypes, arguments))));
            }
            [Shadowing("set_Categories@1")]
            set
            {
                System.Type[] parameterTypes = new System.Type[1];
                object[] arguments = new object[1];
                // typeof(string[]) has to match the setter's declared parameter for Invoke to find
                // it, and it keeps the lookup working when value is null.
                parameterTypes[0] = typeof(string[]);
                arguments[0] = value;
                m_privateObject.Invoke("set_Categories", parameterTypes, arguments);
            }
        }

        [Shadowing("DateCreated")]
        public System.DateTime DateCreated
        {
            [Shadowing("get_DateCreated@0")]
            get
            {
                System.Type[] parameterTypes = new System.Type[0];
                object[] arguments = new object[0];
                // Invoke returns the DateTime boxed as object, and the cast unboxes it. Because
                // DateTime is a value type, this getter never yields null.
                return ((System.DateTime)((object)(m_privateObject.Invoke("get_DateCreated", parameterTypes, arguments))));
            }
            [Shadowing("set_DateCreated@1")]
            set
            {
                System.Type[] parameterTypes = new System.Type[1];
                object[] arguments = new object[1];
                // The DateTime is boxed into the argument array, and the explicit type entry
                // selects set_DateCreated by its signature.
                parameterTypes[0] = typeof(System.DateTime);
                arguments[0] = value;
                m_privateObject.Invoke("set_DateCreated", parameterTypes, arguments);
            }
        }

        [Shadowing("Body")]
        public string Body
        {
            [Shadowing("get_Body@0")]
            get
            {
                System.Type[] parameterTypes = new System.Type[0];
                object[] arguments = new object[0];
                return ((string)((object)(m_privateObject.Invoke("get_Body", parameterTypes, arguments))));
            }
            [Shadowing("set_Body@1")]
            set
            {
                System.Type[] parameterTypes = new System.Type[1];
                object[] arguments = new object[1];
                parameterTypes[0] = typeof(string);
                arguments[0] = value;
                m_privateObject.Invoke("set_Body", parameterTypes, arguments);
            }
        }

        [Shadowing("Title")]
        public string Title
        {
            [Shadowing("get_Title@0")]
            get
            {
                System.Type[] parameterTypes = new System.Type[0];
                object[] arguments = new object[0];
                return ((string)((object)(m_privateObject.Invoke("get_Title", parameterTypes, arguments))));
            }
            [Shadowing("set_Title@1")]
            set
            {
                System.Type[] parameterTypes = new System.Type[1];
                object[] arguments = new object[1];
                parameterTypes[0] = typeof(string);
                arguments[0] = value;
                m_privateObject.Invoke("set_Title", parameterTypes, arguments);
            }
        }

        /// <summary>
        /// Link is typed as System.Uri on both sides, so the cast and the declared parameter type
        /// are both Uri. A null Uri passes through the setter and comes back from the getter as
        /// null.
        /// </summary>
        [Shadowing("Link")]
        public System.Uri Link
        {
            [Shadowing("get_Link@0")]
            get
            {
                System.Type[] parameterTypes = new System.Type[0];
                object[] arguments = new object[0];
                return ((System.Uri)((object)(m_privateObject.Invoke("get_Link", parameterTypes, arguments))));
            }
            [Shadowing("set_Link@1")]
            set
            {
                System.Type[] parameterTypes = new System.Type[1];
                object[] arguments = new object[1];
                parameterTypes[0] = typeof(System.Uri);
                arguments[0] = value;
                m_privateObject.Invoke("set_Link", parameterTypes, arguments);
            }
        }

        /// <summary>
        /// ID forwards to get_ID and set_ID. The field member further down is named _ID with that
        /// casing, because field names are matched exactly as written.
        /// </summary>
        [Shadowing("ID")]
        public string ID
        {
            [Shadowing("get_ID@0")]
            get
            {
                System.Type[] parameterTypes = new System.Type[0];
                object[] arguments = new object[0];
                return ((string)((object)(m_privateObject.Invoke("get_ID", parameterTypes, arguments))));
            }
            [Shadowing("set_ID@1")]
            set
            {
                System.Type[] parameterTypes = new System.Type[1];
                object[] arguments = new object[1];
                parameterTypes[0] = typeof(string);
                arguments[0] = value;
                m_privateObject.Invoke("set_ID", parameterTypes, arguments);
            }
        }

        /// <summary>
        /// Field access by name bypasses the ID property code. The string given to GetField and
        /// SetField must keep the exact casing of the target's field.
        /// </summary>
        [Shadowing("_ID")]
        public string _ID
        {
            get
            {
                return ((string)((object)(m_privateObject.GetField("_ID"))));
            }
            set
            {
                m_privateObject.SetField("_ID", ((object)(value)));
            }
        }

        [Shadowing("_title")]
        public string _title
        {
            get
            {
                return ((string)((object)(m_privateObject.GetField("_title"))));
            }
            set
            {
                m_privateObject.SetField("_title", ((object)(value)));
            }
        }

        [Shadowing("_body")]
        public string _body
        {
            get
            {
                return ((string)((object)(m_privateObject.GetField("_body"))));
            }
            set
            {
                m_privateObject.SetField("_body", ((object)(value)));
            }
        }

        /// <summary>
        /// _publishDate is a DateTime field, so the getter unboxes the result of GetField and the
        /// setter boxes the value before SetField.
        /// </summary>
        [Shadowing("_publishDate")]
        public System.DateTime _publishDate
        {
            get
            {
                return ((System.DateTime)((object)(m_privateObject.GetField("_publishDate"))));
            }
            set
            {
                m_privateObject.SetField("_publishDate", ((object)(value)));
            }
        }

        [Shadowing("_categories")]
        public string[] _categories
        {
            get
            {
                // The boxed field is held in a local and cast straight to string[], so a null
                // field gives null.
                object fieldValue = m_privateObject.GetField("_categories");
                return ((string[])(fieldValue));
            }
            set
            {
                m_privateObject.SetField("_categories", ((object)(value)));
            }
        }

        /// <summary>
        /// _link holds a Uri directly. Setting null here through SetField clears the field without
        /// running set_Link.
        /// </summary>
        [Shadowing("_link")]
        public System.Uri _link
        {
            get
            {
                return ((System.Uri)((object)(m_privateObject.GetField("_link"))));
            }
            set
            {
                m_privateObject.SetField("_link", ((object)(value)));
            }
        }
    }
}
