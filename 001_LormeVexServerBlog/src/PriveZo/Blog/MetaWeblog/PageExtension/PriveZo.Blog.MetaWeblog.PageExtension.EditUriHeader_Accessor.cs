/*
 * Lets tests call non-public instance and static members of EditUriHeader through reflection.
 * Initialize, PageSetup, EnableXmlRpcHeader and _enableXmlRpcHeader go through m_privateType's
 * InvokeStatic or SetStaticField and need no instance. page_PrePrender acts on an object wrapped
 * by AttachShadow. Static state set here, such as _enableXmlRpcHeader, belongs to the type rather
 * than an instance, so it carries over to later tests in the same application domain unless a test
 * resets it.
 */
namespace PriveZo.Blog.MetaWeblog.PageExtension
{
    using LormeVexServer;
    using Microsoft.VisualStudio.TestTools.UnitTesting;
    using System;
    
    
    /// <summary>
    ///EditUriHeader Accessor
    ///</summary>
    [global::Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("PriveZo.Blog.MetaWeblog.PageExtension.EditUriHeader")]
    public class EditUriHeader_Accessor : BaseShadow
    {
        
        /// <summary>
        ///A static fields
        ///</summary>
        protected static PrivateType m_privateType;
        
        static EditUriHeader_Accessor()
        {
            // Resolves EditUriHeader from the blog assembly by identity and type name. Failure
            // makes every use of this class throw TypeInitializationException.
            m_privateType = new PrivateType("LormeVexServer.Blog, Version=5.2.375.133, Culture=neutral, PublicKeyToken=8fe83dea738b45" +
                    "b7", "PriveZo.Blog.MetaWeblog.PageExtension.EditUriHeader");
        }
        
        /// <summary>
        ///EditUriHeader Accessor constructor
        ///</summary>
        public EditUriHeader_Accessor(PrivateObject a)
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
        public static EditUriHeader_Accessor AttachShadow(object a)
        {
            // Needed only for page_PrePrender; the static members below work without an instance.
            return new EditUriHeader_Accessor(new PrivateObject(a, m_privateType));
        }
        
        /// <summary>
        ///page_PrePrender
        ///</summary>
        [global::Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("page_PrePrender@2")]
        public void page_PrePrender(object sender, EventArgs e)
        {
            // The argument array is built by hand so that sender can be unwrapped before the call.
            object[] a = new object[2];
            object[] tmp0 = a;
            int tmp1 = 0;
            object tmp2;
            tmp2 = sender;
            // An accessor passed as sender is replaced by its Target, so the handler sees the real
            // object; null and ordinary objects pass through unchanged.
            if ((sender != null))
            {
                BaseShadow tmp3;
                tmp3 = (sender as BaseShadow);
                if ((sender is BaseShadow))
                {
                    tmp2 = tmp3.Target;
                }
            }
            tmp0[tmp1] = tmp2;
            // e is passed as given, with no unwrapping.
            a[1] = e;
            // The explicit (object, EventArgs) type list selects that exact signature, and it
            // still resolves when sender or e is null.
            this.m_privateObject.Invoke("page_PrePrender", new System.Type[] {
                        typeof(object),
                        typeof(EventArgs)}, a);
        }
        
        /// <summary>
        ///Initialize
        ///</summary>
        [global::Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("Initialize@1")]
        public static void Initialize(int optionFlag)
        {
            // Invokes the static Initialize(int) on the type itself. Any static state it sets
            // persists for later calls in the same application domain.
            m_privateType.InvokeStatic("Initialize", new System.Type[] {
                        typeof(int)}, new object[] {
                        optionFlag});
        }
        
        /// <summary>
        ///PageSetup
        ///</summary>
        [global::Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("PageSetup@2")]
        public static void PageSetup(PageBase page, PageSetupEventArgs e)
        {
            // Arguments are passed without unwrapping, so tests must supply real PageBase and
            // PageSetupEventArgs objects rather than accessors.
            m_privateType.InvokeStatic("PageSetup", new System.Type[] {
                        typeof(PageBase),
                        typeof(PageSetupEventArgs)}, new object[] {
                        page,
                        e});
        }
        
        /// <summary>
        ///EnableXmlRpcHeader
        ///</summary>
        [global::Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("EnableXmlRpcHeader")]
        public static bool EnableXmlRpcHeader
        {
            [global::Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("get_EnableXmlRpcHeader@0")]
            get
            {
                // The (bool) cast unboxes the result of the static getter.
                return ((bool)(m_privateType.InvokeStatic("get_EnableXmlRpcHeader", new System.Type[0], new object[0])));
            }
        }
        
        /// <summary>
        ///_enableXmlRpcHeader
        ///</summary>
        [global::Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("_enableXmlRpcHeader")]
        public static System.Nullable<bool> _enableXmlRpcHeader
        {
            set
            {
                // Writes the static Nullable<bool> field directly; assigning null boxes to null
                // and stores it. There is no getter here, so within this accessor the effect is
                // seen through EnableXmlRpcHeader.
                m_privateType.SetStaticField("_enableXmlRpcHeader", value);
            }
        }
    }
}
