// Stand-in for System.Windows.Browser, the bridge from a Silverlight plug-in to its host page. There
// is no host page here: the document has no elements, script evaluates to nothing and registered
// objects are only kept.

using System.Collections.Generic;

namespace System.Windows.Browser
{
    public static class HtmlPage
    {
        private static HtmlWindow window = new HtmlWindow();
        private static HtmlDocument document = new HtmlDocument();
        private static Dictionary<string, object> scriptableObjects = new Dictionary<string, object>();

        public static HtmlWindow Window
        {
            get { return window; }
        }

        public static HtmlDocument Document
        {
            get { return document; }
        }

        public static void RegisterScriptableObject(string scriptKey, object instance)
        {
            scriptableObjects[scriptKey] = instance;
        }
    }

    public class ScriptObject
    {
        public virtual object Invoke(string name, params object[] args)
        {
            return null;
        }
    }

    public class HtmlWindow : ScriptObject
    {
        public object Eval(string code)
        {
            return null;
        }
    }

    public class HtmlDocument : ScriptObject
    {
        public HtmlElement GetElementById(string id)
        {
            return null;
        }
    }

    public class HtmlElement : ScriptObject
    {
        public string GetAttribute(string name)
        {
            return null;
        }
    }

    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Event)]
    public sealed class ScriptableMemberAttribute : Attribute
    {
    }
}
