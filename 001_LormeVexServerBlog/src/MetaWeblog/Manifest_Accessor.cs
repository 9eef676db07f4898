/*
 * Lets test code run the Page_Load handler of the MetaWeblog Manifest page type by reflection. The
 * static constructor loads that type once by assembly and type name. An instance is wrapped
 * through the constructor or AttachShadow, and Page_Load forwards its two arguments to the wrapped
 * object's Page_Load through Invoke.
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
    [global::Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("LormeVexServer.Blog.MetaWeblog.Manifest")]
    public class Manifest_Accessor : global::Microsoft.VisualStudio.TestTools.UnitTesting.BaseShadow
    {
        protected static global::Microsoft.VisualStudio.TestTools.UnitTesting.PrivateType m_privateType;
        static Manifest_Accessor()
        {
            // Loads Manifest from the same assembly identity the other accessors use; the type
            // name string must follow any rename of the page class.
            m_privateType = new global::Microsoft.VisualStudio.TestTools.UnitTesting.PrivateType("LormeVexServer.Blog, Version=5.2.375.133, Culture=neutral, PublicKeyToken=8fe83dea738b45b7", "LormeVexServer.Blog.MetaWeblog.Manifest");
        }
        public Manifest_Accessor(global::Microsoft.VisualStudio.TestTools.UnitTesting.PrivateObject privateObject) : 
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
        public static Manifest_Accessor AttachShadow(object instance)
        {
            // The PrivateObject treats the instance as the loaded Manifest type when it looks up
            // members.
            return new Manifest_Accessor(new global::Microsoft.VisualStudio.TestTools.UnitTesting.PrivateObject(instance, m_privateType));
        }
        [global::Microsoft.VisualStudio.TestTools.UnitTesting.ShadowingAttribute("Page_Load@2")]
        public void Page_Load(object sender, global::System.EventArgs e)
        {
            global::System.Type[] parameterTypes = new global::System.Type[2];
            object[] arguments = new object[2];
            parameterTypes[0] = typeof(object);
            parameterTypes[1] = typeof(global::System.EventArgs);
            // A sender that is itself an accessor is replaced by its wrapped Target before the
            // call; null and ordinary objects pass as given.
            object[] argumentSlots = arguments;
            int senderIndex = 0;
            object senderValue = sender;
            if ((sender != null))
            {
                object candidate = senderValue;
                global::Microsoft.VisualStudio.TestTools.UnitTesting.BaseShadow shadow = candidate as global::Microsoft.VisualStudio.TestTools.UnitTesting.BaseShadow;
                if ((candidate is global::Microsoft.VisualStudio.TestTools.UnitTesting.BaseShadow))
                {
                    senderValue = shadow.Target;
                }
                else
                {
                    senderValue = candidate;
                }
            }
            argumentSlots[senderIndex] = senderValue;
            // e is not unwrapped, because an EventArgs cannot also be a BaseShadow; only the
            // object-typed sender can hold an accessor.
            arguments[1] = e;
            m_privateObject.Invoke("Page_Load", parameterTypes, arguments);
        }
    }
}
