// Stand-in for the Shell's client resources and shared texts: the attributes naming a gadget's style
// sheet and script (paths relative to the Shell's root), and the resource class of the shared texts.

using System;

namespace LormeVexServer.Shell.Web
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class CssResourceAttribute : Attribute
    {
        public CssResourceAttribute(string path)
        {
            Path = path;
        }

        public string Path { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class ScriptResourceAttribute : Attribute
    {
        public ScriptResourceAttribute(string path)
        {
            Path = path;
        }

        public string Path { get; private set; }
    }
}

namespace LormeVexServer.Shell.UI.Views.Shared
{
    /// <summary>
    /// Texts shared by the Shell's views, named by TextResourceKey.
    /// </summary>
    public class SharedResources
    {
        public static string Edit
        {
            get { return "Edit"; }
        }
    }
}
