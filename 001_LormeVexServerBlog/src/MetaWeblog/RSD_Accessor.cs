/*
 * Lets test code run the Page_Load handler of the MetaWeblog RSD page type through reflection. The
 * type is loaded once in the static constructor, and AttachShadow or the constructor wraps an
 * instance. Page_Load unwraps an accessor passed as sender, then invokes the real handler with the
 * same two arguments.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace LormeVexServer.Blog.MetaWeblog
{
    [global::Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("LormeVexServer.Blog.MetaWeblog.RSD")]
    public class RSD_Accessor : global::Microsoft.VisualStudio.TestTools.UnitTesting.BaseShadow
    {
        /// <summary>
        /// Held statically, so the type lookup in the static constructor runs once for all
        /// RSD_Accessor instances.
        /// </summary>
        protected static global::Microsoft.VisualStudio.TestTools.UnitTesting.PrivateType m_privateType;
        static RSD_Accessor()
        {
            // The assembly identity must match the built LormeVexServer.Blog assembly, or the type
            // cannot be loaded.
            m_privateType = new global::Microsoft.VisualStudio.TestTools.UnitTesting.PrivateType("LormeVexServer.Blog, Version=5.2.375.133, Culture=neutral, PublicKeyToken=8fe83dea738b45b7", "LormeVexServer.Blog.MetaWeblog.RSD");
        }
        public RSD_Accessor(global::Microsoft.VisualStudio.TestTools.UnitTesting.PrivateObject privateObject) : 
                base(privateObject)
        {
        }
        public static global::Microsoft.VisualStudio.TestTools.UnitTesting.PrivateType ShadowedType
        {
            get
            {
                return m_privateType;
            }
        }
        public static RSD_Accessor AttachShadow(object instance)
        {
            // Builds a PrivateObject over the instance with RSD as its declared type; the new
            // accessor shares only m_privateType with the others.
            return new RSD_Accessor(new global::Microsoft.VisualStudio.TestTools.UnitTesting.PrivateObject(instance, m_privateType));
        }
        [global::Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("Page_Load@2")]
        public void Page_Load(object sender, global::System.EventArgs e)
        {
            // The type array names object and EventArgs so Invoke finds Page_Load(object,
            // EventArgs); unwrapping the sender does not change this lookup.
            global::System.Type[] parameterTypes = new global::System.Type[2];
            object[] arguments = new object[2];
            parameterTypes[0] = typeof(object);
            parameterTypes[1] = typeof(global::System.EventArgs);
            object[] argumentSlots = arguments;
            int senderIndex = 0;
            object senderValue = sender;
            if ((sender != null))
            {
                object candidate = senderValue;
                global::Microsoft.VisualStudio.TestTools.UnitTesting.BaseShadow shadow = candidate as global::Microsoft.VisualStudio.TestTools.UnitTesting.BaseShadow;
                if ((candidate is global::Microsoft.VisualStudio.TestTools.UnitTesting.BaseShadow))
                {
                    // Passing an RSD_Accessor as sender, for example, sends the RSD instance it
                    // wraps.
                    senderValue = shadow.Target;
                }
                else
                {
                    senderValue = candidate;
                }
            }
            argumentSlots[senderIndex] = senderValue;
            arguments[1] = e;
            // The target is void, so the result of Invoke is ignored.
            m_privateObject.Invoke("Page_Load", parameterTypes, arguments);
        }
    }
}
