/*
 * Exposes the blog configuration class's non-public state to tests by reflection, in the same
 * pattern as the factory wrapper. A PrivateType built once in the static constructor reaches
 * static members, and a PrivateObject from the constructor or AttachShadow reaches instance
 * fields. The static name properties only read through the real getters, while the string fields
 * and the static _instance field can be both read and overwritten. Writes land in the real
 * objects, so replacing _instance or a field changes what any other code reading them sees until
 * it is put back.
 */
namespace LormeVexServer.Blog {
    using System;
    using LormeVexServer.Core;
    using LormeVexServer.DataAbstraction;
    using LormeVexServer.Blog;
    using LormeVexServer.Security;
    using LormeVexServer;
    using LormeVexServer.Editor;
    using Microsoft.VisualStudio.TestTools.UnitTesting;
    
    
    /// <summary>
    /// Unlike the factory wrapper, this class implements no accessor interface, so tests use it by
    /// its own type.
    /// </summary>
    [Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("LormeVexServer.Blog.Configuration")]
    public class Configuration_Accessor : Microsoft.VisualStudio.TestTools.UnitTesting.BaseShadow {
        
        protected static Microsoft.VisualStudio.TestTools.UnitTesting.PrivateType m_privateType;
        
        static Configuration_Accessor() {
            // Same assembly identity as the factory wrapper; if the type cannot be found here, the
            // whole class fails to initialize.
            m_privateType = new Microsoft.VisualStudio.TestTools.UnitTesting.PrivateType("LormeVexServer.Blog, Version=5.2.375.133, Culture=neutral, PublicKeyToken=8fe83dea738b4" +
                    "5b7", "LormeVexServer.Blog.Configuration");
        }
        
        /// <summary>
        /// The wrapped object's fields are what the instance properties below read and write.
        /// </summary>
        public Configuration_Accessor(Microsoft.VisualStudio.TestTools.UnitTesting.PrivateObject privateObject) : 
                base(privateObject) {
        }
        
        public static Microsoft.VisualStudio.TestTools.UnitTesting.PrivateType ShadowedType {
            get {
                return m_privateType;
            }
        }
        
        /// <summary>
        /// A typical use is AttachShadow(Instance), which wraps the shared configuration object so
        /// its private fields can be read below.
        /// </summary>
        public static Configuration_Accessor AttachShadow(object target) {
            return new Configuration_Accessor(new Microsoft.VisualStudio.TestTools.UnitTesting.PrivateObject(target, m_privateType));
        }
        
        /// <summary>
        /// Instance has only a getter here, so tests cannot replace the configuration through it;
        /// the _instance property below writes that static field directly.
        /// </summary>
        [Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("Instance")]
        public static Configuration Instance {
            [Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("get_Instance@0")]
            get {
                System.Type[] paramTypes = new System.Type[0];
                object[] paramValues = new object[0];
                // The result is the real Configuration object, not a wrapper; pass it to
                // AttachShadow to reach its fields.
                return ((Configuration)(m_privateType.InvokeStatic("get_Instance", paramTypes, paramValues)));
            }
        }
        
        [Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("VPPProviderName")]
        public static string VPPProviderName {
            [Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("get_VPPProviderName@0")]
            get {
                System.Type[] paramTypes = new System.Type[0];
                object[] paramValues = new object[0];
                // This and the following name getters share one shape: a static parameterless call
                // whose string is returned without checks, so null or empty values surface
                // unchanged.
                return ((string)(m_privateType.InvokeStatic("get_VPPProviderName", paramTypes, paramValues)));
            }
        }
        
        [Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("ItemPageTypeName")]
        public static string ItemPageTypeName {
            [Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("get_ItemPageTypeName@0")]
            get {
                System.Type[] paramTypes = new System.Type[0];
                object[] paramValues = new object[0];
                return ((string)(m_privateType.InvokeStatic("get_ItemPageTypeName", paramTypes, paramValues)));
            }
        }
        
        [Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("TeamStartPageTypeName")]
        public static string TeamStartPageTypeName {
            [Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("get_TeamStartPageTypeName@0")]
            get {
                System.Type[] paramTypes = new System.Type[0];
                object[] paramValues = new object[0];
                return ((string)(m_privateType.InvokeStatic("get_TeamStartPageTypeName", paramTypes, paramValues)));
            }
        }
        
        [Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("PersonalStartPageTypeName")]
        public static string PersonalStartPageTypeName {
            [Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("get_PersonalStartPageTypeName@0")]
            get {
                System.Type[] paramTypes = new System.Type[0];
                object[] paramValues = new object[0];
                return ((string)(m_privateType.InvokeStatic("get_PersonalStartPageTypeName", paramTypes, paramValues)));
            }
        }
        
        [Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("ListPageTypeName")]
        public static string ListPageTypeName {
            [Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("get_ListPageTypeName@0")]
            get {
                System.Type[] paramTypes = new System.Type[0];
                object[] paramValues = new object[0];
                return ((string)(m_privateType.InvokeStatic("get_ListPageTypeName", paramTypes, paramValues)));
            }
        }
        
        [Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("_vppProviderName")]
        public string _vppProviderName {
            get {
                // GetField reads the field of the object this wrapper holds, not of whatever
                // Instance returns, unless the wrapper was built from that same object.
                return ((string)(m_privateObject.GetField("_vppProviderName")));
            }
            set {
                // Assigning changes the wrapped object itself; if it is the shared instance, every
                // reader of it sees the new name.
                m_privateObject.SetField("_vppProviderName", value);
            }
        }
        
        [Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("_itemPageTypeName")]
        public string _itemPageTypeName {
            get {
                return ((string)(m_privateObject.GetField("_itemPageTypeName")));
            }
            set {
                // The remaining instance fields work the same way: each reads or writes one named
                // private string on the wrapped object.
                m_privateObject.SetField("_itemPageTypeName", value);
            }
        }
        
        [Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("_teamStartPageTypeName")]
        public string _teamStartPageTypeName {
            get {
                return ((string)(m_privateObject.GetField("_teamStartPageTypeName")));
            }
            set {
                m_privateObject.SetField("_teamStartPageTypeName", value);
            }
        }
        
        [Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("_personalStartPageTypeName")]
        public string _personalStartPageTypeName {
            get {
                return ((string)(m_privateObject.GetField("_personalStartPageTypeName")));
            }
            set {
                m_privateObject.SetField("_personalStartPageTypeName", value);
            }
        }
        
        [Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("_listPageTypeName")]
        public string _listPageTypeName {
            get {
                return ((string)(m_privateObject.GetField("_listPageTypeName")));
            }
            set {
                m_privateObject.SetField("_listPageTypeName", value);
            }
        }
        
        [Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("_instance")]
        public static Configuration _instance {
            get {
                // Static, so it goes through m_privateType and needs no wrapped object.
                return ((Configuration)(m_privateType.GetStaticField("_instance")));
            }
            set {
                // Replacing this swaps the shared configuration for the whole process.
                m_privateType.SetStaticField("_instance", value);
            }
        }
        
        [Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("_syncLock")]
        public static object _syncLock {
            set {
                // _syncLock has only a setter. A value that is itself a shadow wrapper is
                // unwrapped to its Target, so the real field receives the underlying object rather
                // than the wrapper; null and ordinary objects are stored as given. For example,
                // passing AttachShadow(x) stores x itself.
                m_privateType.SetStaticField("_syncLock", ((value == null) ? value : ((value is BaseShadow) ? ((BaseShadow)(value)).Target : value)));
            }
        }
    }
}
