/*
 * Lets test code read and write a UserBlog instance's members, including non-public ones, through
 * reflection instead of direct compiled access. A static PrivateType resolves the target type
 * once. Each accessor instance wraps one target object in the PrivateObject held by BaseShadow,
 * and each member forwards to that object by name. ID, Name and Url call the target's get_ and
 * set_ methods, so any logic inside them runs. _id, _name and _url read and write the backing
 * fields directly and skip that logic. A rename in the target still compiles here, because lookups
 * use strings, but it fails when the member is used.
 */
namespace LormeVexServer.Blog
{
    using System;
    using Microsoft.VisualStudio.TestTools.UnitTesting;
    
    
    /// <summary>
    ///UserBlog Accessor
    ///</summary>
    [global::Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("LormeVexServer.Blog.UserBlog")]
    public class UserBlog_Accessor : BaseShadow
    {
        
        /// <summary>
        ///A static fields
        ///</summary>
        protected static PrivateType m_privateType;
        
        /// <summary>
        /// Runs once, before the first use of any member or constructor of this class, so
        /// m_privateType is set before AttachShadow or ShadowedType reads it.
        /// </summary>
        static UserBlog_Accessor()
        {
            // The type is found by full strong-named assembly identity plus type name. If that
            // assembly cannot be loaded, the exception rises from this type initializer, and every
            // later use of the class throws TypeInitializationException.
            m_privateType = new PrivateType("LormeVexServer.Blog, Version=5.2.375.133, Culture=neutral, PublicKeyToken=8fe83dea738b45" +
                    "b7", "LormeVexServer.Blog.UserBlog");
        }
        
        /// <summary>
        ///UserBlog Accessor constructor
        ///</summary>
        public UserBlog_Accessor(PrivateObject a)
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
                // The same PrivateType is shared by all instances, so tests can reuse it for other
                // PrivateObject calls against UserBlog.
                return m_privateType;
            }
        }
        
        /// <summary>
        ///Attaches shadow to an existing object
        ///</summary>
        public static UserBlog_Accessor AttachShadow(object a)
        {
            // Reads and writes through the returned accessor act on a itself. The object is
            // expected to be a UserBlog, because every lookup searches m_privateType.
            return new UserBlog_Accessor(new PrivateObject(a, m_privateType));
        }
        
        /// <summary>
        ///ID
        ///</summary>
        [global::Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("ID")]
        public string ID
        {
            // The @0 and @1 suffixes in these shadowing names match the parameter counts of the
            // getter and setter below.
            [global::Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("get_ID@0")]
            get
            {
                // The empty Type array selects the parameterless get_ID. A return that is not a
                // string would make the cast throw InvalidCastException.
                return ((string)(this.m_privateObject.Invoke("get_ID", new System.Type[0], new object[0])));
            }
            [global::Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("set_ID@1")]
            set
            {
                // Giving typeof(string) explicitly fixes the signature, so reflection still
                // resolves set_ID(string) when value is null and no type can be taken from the
                // argument.
                this.m_privateObject.Invoke("set_ID", new System.Type[] {
                            typeof(string)}, new object[] {
                            value});
            }
        }
        
        /// <summary>
        ///Name
        ///</summary>
        [global::Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("Name")]
        public string Name
        {
            [global::Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("get_Name@0")]
            get
            {
                // Works as ID does: the target's own getter runs, so whatever it computes or
                // defaults is what comes back.
                return ((string)(this.m_privateObject.Invoke("get_Name", new System.Type[0], new object[0])));
            }
            [global::Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("set_Name@1")]
            set
            {
                this.m_privateObject.Invoke("set_Name", new System.Type[] {
                            typeof(string)}, new object[] {
                            value});
            }
        }
        
        /// <summary>
        ///Url
        ///</summary>
        [global::Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("Url")]
        public Uri Url
        {
            [global::Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("get_Url@0")]
            get
            {
                // Returns the Uri the target's getter yields; a null result passes through the
                // cast unchanged.
                return ((Uri)(this.m_privateObject.Invoke("get_Url", new System.Type[0], new object[0])));
            }
            [global::Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("set_Url@1")]
            set
            {
                // typeof(Uri) pins the setter signature, as for ID, so a null Uri still resolves
                // set_Url.
                this.m_privateObject.Invoke("set_Url", new System.Type[] {
                            typeof(Uri)}, new object[] {
                            value});
            }
        }
        
        /// <summary>
        ///_id
        ///</summary>
        [global::Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("_id")]
        public string _id
        {
            get
            {
                // Reads the field named "_id" directly, bypassing the ID getter, so a test can
                // inspect the raw stored value.
                return ((string)(this.m_privateObject.GetField("_id")));
            }
            set
            {
                // Writes the raw field without calling set_ID, so only the stored value changes.
                this.m_privateObject.SetField("_id", value);
            }
        }
        
        /// <summary>
        ///_name
        ///</summary>
        [global::Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("_name")]
        public string _name
        {
            get
            {
                // Raw read of the field behind Name, without running get_Name.
                return ((string)(this.m_privateObject.GetField("_name")));
            }
            set
            {
                // Raw write to the field; set_Name is not invoked.
                this.m_privateObject.SetField("_name", value);
            }
        }
        
        /// <summary>
        ///_url
        ///</summary>
        [global::Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("_url")]
        public Uri _url
        {
            get
            {
                // Raw read of the Uri field behind Url; null comes back as null.
                return ((Uri)(this.m_privateObject.GetField("_url")));
            }
            set
            {
                // Stores the Uri reference as given, without calling set_Url.
                this.m_privateObject.SetField("_url", value);
            }
        }
    }
}
