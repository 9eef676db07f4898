/*
 * Exposes the private GetConfigurationItem method of LormeVexServer.Blog.ConfigurationHandler to
 * tests by forwarding calls through MSTest's PrivateObject. The target type is resolved once in
 * the static constructor.
 */
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System;

namespace LormeVexServer.Blog
{
    [Shadowing("LormeVexServer.Blog.ConfigurationHandler")]
    public class ConfigurationHandler_Accessor : BaseShadow, System.Configuration.IConfigurationSectionHandler
    {

        protected static PrivateType m_privateType;

        static ConfigurationHandler_Accessor()
        {
            m_privateType = new PrivateType("LormeVexServer.Blog, Version=5.2.375.133, Culture=neutral, PublicKeyToken=8fe83dea738b45b7", "LormeVexServer.Blog.ConfigurationHandler");
        }

        public ConfigurationHandler_Accessor(PrivateObject privateObject) :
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

        public static ConfigurationHandler_Accessor AttachShadow(object target)
        {
            return new ConfigurationHandler_Accessor(new PrivateObject(target, m_privateType));
        }

        /// <summary>
        /// Forwards parentNode and elementName in that order with their declared types, so the
        /// target taking an XmlNode and a string is chosen even when either argument is null. The
        /// returned object is cast to string, and a null result stays null.
        /// </summary>
        [Shadowing("GetConfigurationItem@2")]
        public string GetConfigurationItem(System.Xml.XmlNode parentNode, string elementName)
        {
            System.Type[] parameterTypes = new System.Type[2];
            object[] arguments = new object[2];
            parameterTypes[0] = typeof(System.Xml.XmlNode);
            parameterTypes[1] = typeof(string);
            arguments[0] = parentNode;
            arguments[1] = elementName;
            return ((string)((object)(m_privateObject.Invoke("GetConfigurationItem", parameterTypes, arguments))));
        }
    }
}
