/*
 * Gives tests read and write access to the members of a LormeVexServer.Blog.BlogCategory instance
 * through MSTest's PrivateObject and PrivateType reflection helpers. The static constructor
 * resolves the target type once from its assembly-qualified name. AttachShadow or the public
 * constructor wraps an existing object so that each member call here is forwarded to it by name.
 * The properties go through the target's get_ and set_ accessor methods, so any code inside them
 * runs. The underscore-named members read and write backing fields directly and skip that code.
 */
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System;

namespace LormeVexServer.Blog
{
    [Shadowing("LormeVexServer.Blog.BlogCategory")]
    public class BlogCategory_Accessor : BaseShadow
    {

        /// <summary>
        /// Static, so one PrivateType is shared by every BlogCategory_Accessor. The static
        /// constructor fills it before any constructor or static member runs. AttachShadow passes
        /// it to PrivateObject together with the target, so member lookups use this type.
        /// </summary>
        protected static PrivateType m_privateType;

        static BlogCategory_Accessor()
        {
            // The type is loaded by assembly display name and type name. If this throws, the
            // exception leaves the static constructor and callers see a
            // TypeInitializationException the first time the accessor class is used.
            m_privateType = new PrivateType("LormeVexServer.Blog, Version=5.2.375.133, Culture=neutral, PublicKeyToken=8fe83dea738b45b7", "LormeVexServer.Blog.BlogCategory");
        }

        public BlogCategory_Accessor(PrivateObject privateObject) :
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
        /// The usual entry point in a test is to pass a real BlogCategory and then read or write
        /// through the returned accessor, which acts on that object.
        /// </summary>
        public static BlogCategory_Accessor AttachShadow(object target)
        {
            return new BlogCategory_Accessor(new PrivateObject(target, m_privateType));
        }

        [Shadowing("ID")]
        public string ID
        {
            [Shadowing("get_ID@0")]
            get
            {
                // The empty type array selects the parameterless get_ID. Invoke returns object,
                // and the cast to string turns a null ID into null rather than throwing.
                System.Type[] parameterTypes = new System.Type[0];
                object[] arguments = new object[0];
                return ((string)((object)(m_privateObject.Invoke("get_ID", parameterTypes, arguments))));
            }
            [Shadowing("set_ID@1")]
            set
            {
                // The parameter type is listed explicitly instead of being inferred from the
                // argument, so set_ID can still be found when value is null.
                System.Type[] parameterTypes = new System.Type[1];
                object[] arguments = new object[1];
                parameterTypes[0] = typeof(string);
                arguments[0] = value;
                m_privateObject.Invoke("set_ID", parameterTypes, arguments);
            }
        }

        [Shadowing("Description")]
        public string Description
        {
            [Shadowing("get_Description@0")]
            get
            {
                System.Type[] parameterTypes = new System.Type[0];
                object[] arguments = new object[0];
                return ((string)((object)(m_privateObject.Invoke("get_Description", parameterTypes, arguments))));
            }
            [Shadowing("set_Description@1")]
            set
            {
                System.Type[] parameterTypes = new System.Type[1];
                object[] arguments = new object[1];
                parameterTypes[0] = typeof(string);
                arguments[0] = value;
                m_privateObject.Invoke("set_Description", parameterTypes, arguments);
            }
        }

        [Shadowing("Name")]
        public string Name
        {
            [Shadowing("get_Name@0")]
            get
            {
                System.Type[] parameterTypes = new System.Type[0];
                object[] arguments = new object[0];
                return ((string)((object)(m_privateObject.Invoke("get_Name", parameterTypes, arguments))));
            }
            [Shadowing("set_Name@1")]
            set
            {
                System.Type[] parameterTypes = new System.Type[1];
                object[] arguments = new object[1];
                parameterTypes[0] = typeof(string);
                arguments[0] = value;
                m_privateObject.Invoke("set_Name", parameterTypes, arguments);
            }
        }

        /// <summary>
        /// ParentID follows the same pattern as the other properties: the value goes into the
        /// argument array as object, and its type is declared separately in parameterTypes.
        /// </summary>
        [Shadowing("ParentID")]
        public string ParentID
        {
            [Shadowing("get_ParentID@0")]
            get
            {
                System.Type[] parameterTypes = new System.Type[0];
                object[] arguments = new object[0];
                return ((string)((object)(m_privateObject.Invoke("get_ParentID", parameterTypes, arguments))));
            }
            [Shadowing("set_ParentID@1")]
            set
            {
                System.Type[] parameterTypes = new System.Type[1];
                object[] arguments = new object[1];
                parameterTypes[0] = typeof(string);
                arguments[0] = value;
                m_privateObject.Invoke("set_ParentID", parameterTypes, arguments);
            }
        }

        /// <summary>
        /// Reads and writes the private _id field by its exact name without running the ID property
        /// code. This lets a test arrange state directly or check what the setter actually stored.
        /// </summary>
        [Shadowing("_id")]
        public string _id
        {
            get
            {
                return ((string)((object)(m_privateObject.GetField("_id"))));
            }
            set
            {
                m_privateObject.SetField("_id", ((object)(value)));
            }
        }

        [Shadowing("_description")]
        public string _description
        {
            get
            {
                return ((string)((object)(m_privateObject.GetField("_description"))));
            }
            set
            {
                m_privateObject.SetField("_description", ((object)(value)));
            }
        }

        [Shadowing("_name")]
        public string _name
        {
            get
            {
                return ((string)((object)(m_privateObject.GetField("_name"))));
            }
            set
            {
                m_privateObject.SetField("_name", ((object)(value)));
            }
        }

        /// <summary>
        /// Like the other field members, an unset _parentID reads as null through the string cast.
        /// </summary>
        [Shadowing("_parentID")]
        public string _parentID
        {
            get
            {
                return ((string)((object)(m_privateObject.GetField("_parentID"))));
            }
            set
            {
                m_privateObject.SetField("_parentID", ((object)(value)));
            }
        }
    }
}
