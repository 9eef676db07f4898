namespace LormeVexServer.Blog.MetaWeblog.Data
{
    using Microsoft.VisualStudio.TestTools.UnitTesting;
    
    
    /// <summary>
    ///UrlData Accessor
    ///</summary>
    [global::Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("LormeVexServer.Blog.MetaWeblog.Data.UrlData")]
    public class UrlData_Accessor : BaseShadow
    {
        
        /// <summary>
        ///A static fields
        ///</summary>
        protected static PrivateType m_privateType;
        
        static UrlData_Accessor()
        {
            // Of these data helpers, only this one also has a parameterless constructor. That
            // constructor builds a fresh instance through the shadowed type's parameterless
            // constructor; the null argument array means no arguments are passed.
            m_privateType = new PrivateType("LormeVexServer.Blog, Version=5.2.375.133, Culture=neutral, PublicKeyToken=8fe83dea738b45" +
                    "b7", "LormeVexServer.Blog.MetaWeblog.Data.UrlData");
        }
        
        /// <summary>
        ///UrlData Accessor constructor
        ///</summary>
        public UrlData_Accessor(PrivateObject a)
            : 
                base(a)
        {
        }
        
        /// <summary>
        ///UrlData Accessor constructor
        ///</summary>
        public UrlData_Accessor()
            : 
                base(new PrivateObject(m_privateType.ReferencedType, ((object[])(null))))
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
        public static UrlData_Accessor AttachShadow(object a)
        {
            // Wraps an existing instance. To create a new one instead, use the parameterless
            // constructor.
            return new UrlData_Accessor(new PrivateObject(a, m_privateType));
        }
        
        /// <summary>
        ///url
        ///</summary>
        [global::Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("url")]
        public string url
        {
            get
            {
                // A field that was never set reads back as null.
                return ((string)(this.m_privateObject.GetField("url")));
            }
            set
            {
                this.m_privateObject.SetField("url", value);
            }
        }
    }
}
