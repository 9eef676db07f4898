/*
 * Exposes the fields of a PageObjectData object to tests through reflection, with
 * ContentData_Accessor as its base accessor. Its own static PrivateType names PageObjectData.
 * AttachShadow pairs a target object with that type before handing the PrivateObject to the base
 * constructor. Each property forwards to GetField or SetField by field name: int fields are
 * unboxed on read and string fields are cast. wp_page_parent_id and wp_page_order are set-only
 * object fields whose setters replace an accessor argument with its real target. Lookups are by
 * string at run time, so a renamed field fails only when used.
 */
namespace LormeVexServer.Blog.MetaWeblog.Data
{
    using Microsoft.VisualStudio.TestTools.UnitTesting;
    
    
    /// <summary>
    ///PageObjectData Accessor
    ///</summary>
    [global::Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("LormeVexServer.Blog.MetaWeblog.Data.PageObjectData")]
    public class PageObjectData_Accessor : ContentData_Accessor
    {
        
        /// <summary>
        ///A static fields
        ///</summary>
        protected static PrivateType m_privateType;
        
        static PageObjectData_Accessor()
        {
            // Holds the PageObjectData type for this class; ShadowedType and AttachShadow here
            // both use it.
            m_privateType = new PrivateType("LormeVexServer.Blog, Version=5.2.375.133, Culture=neutral, PublicKeyToken=8fe83dea738b45" +
                    "b7", "LormeVexServer.Blog.MetaWeblog.Data.PageObjectData");
        }
        
        /// <summary>
        ///PageObjectData Accessor constructor
        ///</summary>
        public PageObjectData_Accessor(PrivateObject a)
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
        public static PageObjectData_Accessor AttachShadow(object a)
        {
            // The PrivateObject is built against PageObjectData's type, so field lookups search
            // it, and it is then passed up through ContentData_Accessor's constructor.
            return new PageObjectData_Accessor(new PrivateObject(a, m_privateType));
        }
        
        /// <summary>
        ///page_id
        ///</summary>
        [global::Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("page_id")]
        public int page_id
        {
            get
            {
                // The (int) cast unboxes the field value. It throws InvalidCastException if the
                // field holds any other type, such as a long.
                return ((int)(this.m_privateObject.GetField("page_id")));
            }
            set
            {
                // The int is boxed when passed to SetField and assigned to the field by
                // reflection.
                this.m_privateObject.SetField("page_id", value);
            }
        }
        
        /// <summary>
        ///page_title
        ///</summary>
        [global::Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("page_title")]
        public string page_title
        {
            get
            {
                // A string field that was never assigned reads as null, and null passes through
                // the cast.
                return ((string)(this.m_privateObject.GetField("page_title")));
            }
            set
            {
                this.m_privateObject.SetField("page_title", value);
            }
        }
        
        /// <summary>
        ///wp_page_parent_id
        ///</summary>
        [global::Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("wp_page_parent_id")]
        public object wp_page_parent_id
        {
            // Set-only: there is no getter, so tests can assign this field here but not read it
            // back through this accessor.
            set
            {
                object tmp = value;
                // If value is itself an accessor, its Target, the wrapped object, is stored
                // instead, so the field never receives the wrapper. Any other value, including
                // null, is stored as given.
                BaseShadow shadow = (value as BaseShadow);
                if ((shadow != null))
                {
                    tmp = shadow.Target;
                }
                // The property accepts any object, so a value that cannot be assigned to the
                // field's actual type is rejected by reflection only at run time.
                this.m_privateObject.SetField("wp_page_parent_id", tmp);
            }
        }
        
        /// <summary>
        ///page_parent_id
        ///</summary>
        [global::Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("page_parent_id")]
        public int page_parent_id
        {
            get
            {
                // Reads the int field page_parent_id, which is a separate field from the
                // object-typed wp_page_parent_id above.
                return ((int)(this.m_privateObject.GetField("page_parent_id")));
            }
            set
            {
                this.m_privateObject.SetField("page_parent_id", value);
            }
        }
        
        /// <summary>
        ///userid
        ///</summary>
        [global::Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("userid")]
        public string userid
        {
            get
            {
                return ((string)(this.m_privateObject.GetField("userid")));
            }
            set
            {
                // Writes straight to the field; nothing here checks the value, so null or empty
                // strings are stored as given.
                this.m_privateObject.SetField("userid", value);
            }
        }
        
        /// <summary>
        ///page_status
        ///</summary>
        [global::Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("page_status")]
        public string page_status
        {
            get
            {
                // Returns the raw status string exactly as stored; no mapping or validation
                // happens in between.
                return ((string)(this.m_privateObject.GetField("page_status")));
            }
            set
            {
                this.m_privateObject.SetField("page_status", value);
            }
        }
        
        /// <summary>
        ///permaLink
        ///</summary>
        [global::Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("permaLink")]
        public string permaLink
        {
            get
            {
                // Plain string field read by name; null if never assigned.
                return ((string)(this.m_privateObject.GetField("permaLink")));
            }
            set
            {
                this.m_privateObject.SetField("permaLink", value);
            }
        }
        
        /// <summary>
        ///excerpt
        ///</summary>
        [global::Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("excerpt")]
        public string excerpt
        {
            get
            {
                return ((string)(this.m_privateObject.GetField("excerpt")));
            }
            set
            {
                this.m_privateObject.SetField("excerpt", value);
            }
        }
        
        /// <summary>
        ///text_more
        ///</summary>
        [global::Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("text_more")]
        public string text_more
        {
            get
            {
                // Reads text_more directly, independent of excerpt; the two are separate fields.
                return ((string)(this.m_privateObject.GetField("text_more")));
            }
            set
            {
                this.m_privateObject.SetField("text_more", value);
            }
        }
        
        /// <summary>
        ///mt_allow_comments
        ///</summary>
        [global::Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("mt_allow_comments")]
        public int mt_allow_comments
        {
            get
            {
                // Unboxed to int as stored; this accessor does no conversion to or from a boolean.
                return ((int)(this.m_privateObject.GetField("mt_allow_comments")));
            }
            set
            {
                // Stores the int as given; no range check is made.
                this.m_privateObject.SetField("mt_allow_comments", value);
            }
        }
        
        /// <summary>
        ///mt_allow_pings
        ///</summary>
        [global::Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("mt_allow_pings")]
        public int mt_allow_pings
        {
            get
            {
                // Same unboxing as mt_allow_comments; a non-int field value throws
                // InvalidCastException here.
                return ((int)(this.m_privateObject.GetField("mt_allow_pings")));
            }
            set
            {
                this.m_privateObject.SetField("mt_allow_pings", value);
            }
        }
        
        /// <summary>
        ///wp_slug
        ///</summary>
        [global::Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("wp_slug")]
        public string wp_slug
        {
            get
            {
                return ((string)(this.m_privateObject.GetField("wp_slug")));
            }
            set
            {
                this.m_privateObject.SetField("wp_slug", value);
            }
        }
        
        /// <summary>
        ///wp_password
        ///</summary>
        [global::Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("wp_password")]
        public string wp_password
        {
            get
            {
                // Returns the stored string as is; the accessor applies no masking or
                // transformation.
                return ((string)(this.m_privateObject.GetField("wp_password")));
            }
            set
            {
                this.m_privateObject.SetField("wp_password", value);
            }
        }
        
        /// <summary>
        ///wp_page_parent_title
        ///</summary>
        [global::Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("wp_page_parent_title")]
        public string wp_page_parent_title
        {
            get
            {
                // String field read by name, separate from the int page_parent_id and the
                // object-typed wp_page_parent_id.
                return ((string)(this.m_privateObject.GetField("wp_page_parent_title")));
            }
            set
            {
                this.m_privateObject.SetField("wp_page_parent_title", value);
            }
        }
        
        /// <summary>
        ///wp_page_order
        ///</summary>
        [global::Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("wp_page_order")]
        public object wp_page_order
        {
            set
            {
                object tmp = value;
                // Same unwrapping as wp_page_parent_id: passing an accessor that wraps an object X
                // stores X itself before SetField runs.
                BaseShadow shadow = (value as BaseShadow);
                if ((shadow != null))
                {
                    tmp = shadow.Target;
                }
                this.m_privateObject.SetField("wp_page_order", tmp);
            }
        }
        
        /// <summary>
        ///wp_author_id
        ///</summary>
        [global::Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("wp_author_id")]
        public int wp_author_id
        {
            get
            {
                // Unboxes the author id field to int; a different stored type throws on the cast.
                return ((int)(this.m_privateObject.GetField("wp_author_id")));
            }
            set
            {
                this.m_privateObject.SetField("wp_author_id", value);
            }
        }
        
        /// <summary>
        ///wp_author_display_name
        ///</summary>
        [global::Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("wp_author_display_name")]
        public string wp_author_display_name
        {
            get
            {
                // Returns the display name string as stored, null if never set.
                return ((string)(this.m_privateObject.GetField("wp_author_display_name")));
            }
            set
            {
                this.m_privateObject.SetField("wp_author_display_name", value);
            }
        }
    }
}
