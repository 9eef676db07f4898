/*
 * Gives test code reflective read and write access to the name, type and bits fields of a FileData
 * object. The static constructor resolves the target type once. Each property forwards to GetField
 * or SetField, by field name, on the wrapped instance. Both ways of building an accessor, the
 * constructor and AttachShadow, start from an existing PrivateObject or object; neither creates a
 * new FileData.
 */
namespace LormeVexServer.Blog.MetaWeblog.Data
{
    using Microsoft.VisualStudio.TestTools.UnitTesting;
    
    
    /// <summary>
    ///FileData Accessor
    ///</summary>
    [global::Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("LormeVexServer.Blog.MetaWeblog.Data.FileData")]
    public class FileData_Accessor : BaseShadow
    {
        
        /// <summary>
        ///A static fields
        ///</summary>
        protected static PrivateType m_privateType;
        
        static FileData_Accessor()
        {
            // Resolves FileData by assembly identity and type name. A load failure here surfaces
            // as TypeInitializationException on any use of this class.
            m_privateType = new PrivateType("LormeVexServer.Blog, Version=5.2.375.133, Culture=neutral, PublicKeyToken=8fe83dea738b45" +
                    "b7", "LormeVexServer.Blog.MetaWeblog.Data.FileData");
        }
        
        /// <summary>
        ///FileData Accessor constructor
        ///</summary>
        public FileData_Accessor(PrivateObject a)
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
        public static FileData_Accessor AttachShadow(object a)
        {
            // Pairs the given object with the FileData type so that field lookups search that
            // type.
            return new FileData_Accessor(new PrivateObject(a, m_privateType));
        }
        
        /// <summary>
        ///name
        ///</summary>
        [global::Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("name")]
        public string name
        {
            get
            {
                // Looks the field up by string, so renaming it in FileData breaks this only at run
                // time.
                return ((string)(this.m_privateObject.GetField("name")));
            }
            set
            {
                this.m_privateObject.SetField("name", value);
            }
        }
        
        /// <summary>
        ///type
        ///</summary>
        [global::Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("type")]
        public string type
        {
            get
            {
                // Returns the stored string unchanged; a field never assigned reads as null.
                return ((string)(this.m_privateObject.GetField("type")));
            }
            set
            {
                this.m_privateObject.SetField("type", value);
            }
        }
        
        /// <summary>
        ///bits
        ///</summary>
        [global::Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("bits")]
        public byte[] bits
        {
            get
            {
                object tmp;
                // The field is read into an object first, so the byte[] cast is applied once at
                // the end.
                tmp = this.m_privateObject.GetField("bits");
                // A null field stays null: casting null to byte[] succeeds, so the getter returns
                // null rather than throwing.
                if ((tmp == null))
                {
                    tmp = ((byte[])(tmp));
                }
                return ((byte[])(tmp));
            }
            set
            {
                // Stores the array reference itself, so later changes the test makes to that array
                // are visible through the field.
                this.m_privateObject.SetField("bits", value);
            }
        }
    }
}
