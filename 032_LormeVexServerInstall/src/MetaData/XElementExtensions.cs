using System.Xml.Linq;
using System;

namespace LormeVexServer.Install.MetaData
{
    public static class XElementExtensions
    {
        /// <summary>
        /// Returns the value of the specified attribute name or throws an
        /// exception mentioning the element name as well.
        /// </summary>
        public static string RequiredAttribute(this XElement actionElement, string attributeName)
        {
            var attribute = actionElement.Attribute(attributeName);
            if (attribute == null)
                throw new ApplicationException("The element '" + actionElement.Name + "' does not include the attribute '" + attributeName + "' which is required.");
            return attribute.Value;
        }

        /// <summary>
        /// Returns the value of the specified attribute name or null
        /// if it is missing.
        /// </summary>
        public static string OptionalAttribute(this XElement actionElement, string attributeName)
        {
            var attribute = actionElement.Attribute(attributeName);
            if (attribute == null)
                return null;
            return attribute.Value;
        }

        /// <summary>
        /// Returns null both when the attribute is missing and when it is not a valid Int32, so
        /// callers cannot distinguish the two.
        /// </summary>
        public static int? OptionalIntegerAttribute(this XElement actionElement, string attributeName)
        {
            var attribute = actionElement.Attribute(attributeName);
            int value = 0;
            if (attribute != null && int.TryParse(attribute.Value, out value))
            {
                return value;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the concatenated text of the element and all descendants, or null when the
        /// element is absent.
        /// </summary>
        public static string OptionalElement(this XElement actionElement, string elementName)
        {
            var element = actionElement.Element(elementName);
            if (element == null)
                return null;
            return element.Value;
        }

        /// <summary>
        /// Convert a boolean represented as a string to a native boolean value.
        /// Returns the specified defaultValue if the string value is unknown or null.
        /// </summary>
        public static bool ToBoolean(this string value, bool defaultValue)
        {
            bool result;
            if (bool.TryParse(value, out result))
                return result;

            return defaultValue;
        }

    }
}
