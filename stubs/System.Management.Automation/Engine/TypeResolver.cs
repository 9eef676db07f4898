// Stand-in for the PowerShell engine (System.Management.Automation): resolution of type names in
// scripts ([int], [System.IO.Path], [IO.File], [System.Collections.Generic.List[string]], ...).

using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;

namespace System.Management.Automation.Internal
{
    /// <summary>Finds types by the names scripts use for them.</summary>
    internal static class TypeResolver
    {
        /// <summary>
        /// There are fewer accelerators than in PowerShell 2.0: names such as scriptblock, ref,
        /// wmi, wmiclass, adsi and adsisearcher are missing, so they give null unless some loaded
        /// type, with or without a System. prefix, has that name.
        /// </summary>
        private static readonly Dictionary<string, Type> Accelerators = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase)
        {
            { "int", typeof(int) },
            { "int32", typeof(int) },
            { "long", typeof(long) },
            { "int64", typeof(long) },
            { "short", typeof(short) },
            { "int16", typeof(short) },
            { "byte", typeof(byte) },
            { "sbyte", typeof(sbyte) },
            { "uint16", typeof(ushort) },
            { "uint32", typeof(uint) },
            { "uint64", typeof(ulong) },
            { "double", typeof(double) },
            { "float", typeof(float) },
            { "single", typeof(float) },
            { "decimal", typeof(decimal) },
            { "char", typeof(char) },
            { "string", typeof(string) },
            { "bool", typeof(bool) },
            { "boolean", typeof(bool) },
            { "switch", typeof(SwitchParameter) },
            { "object", typeof(object) },
            { "array", typeof(Array) },
            { "hashtable", typeof(Hashtable) },
            { "xml", typeof(Xml.XmlDocument) },
            { "datetime", typeof(DateTime) },
            { "timespan", typeof(TimeSpan) },
            { "guid", typeof(Guid) },
            { "version", typeof(Version) },
            { "regex", typeof(Text.RegularExpressions.Regex) },
            { "type", typeof(Type) },
            { "void", typeof(void) },
            { "uri", typeof(Uri) },
            { "psobject", typeof(PSObject) },
            { "pscustomobject", typeof(PSObject) },
            { "pscredential", typeof(PSCredential) },
            { "securestring", typeof(Security.SecureString) },
            { "ipaddress", typeof(Net.IPAddress) },
        };

        private static readonly string[] FrameworkAssemblies =
        {
            "System", "System.Core", "System.Xml", "System.Xml.Linq", "System.Data", "System.Configuration",
            "System.Configuration.Install", "System.DirectoryServices", "System.ServiceProcess", "System.Transactions",
            "System.Security", "System.Web", "System.Drawing", "System.Windows.Forms", "System.Management",
        };

        private static readonly Dictionary<string, Type> Cache = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
        private static bool _frameworkLoaded;
        private static bool _folderLoaded;

        /// <summary>The type a script names; null when there is none.</summary>
        public static Type Resolve(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            name = name.Trim();
            lock (Cache)
            {
                Type cached;
                if (Cache.TryGetValue(name, out cached))
                {
                    return cached;
                }

                Type t = ResolveUncached(name);
                if (t != null)
                {
                    Cache[name] = t;
                }

                return t;
            }
        }

        private static Type ResolveUncached(string name)
        {
            // Array types: T[]
            if (name.EndsWith("[]", StringComparison.Ordinal))
            {
                Type element = Resolve(name.Substring(0, name.Length - 2));
                return element != null ? element.MakeArrayType() : null;
            }

            // Generic types: Name[Arg1,Arg2]
            int open = name.IndexOf('[');
            if (open > 0 && name.EndsWith("]", StringComparison.Ordinal))
            {
                string baseName = name.Substring(0, open);
                List<string> args = SplitTypeArguments(name.Substring(open + 1, name.Length - open - 2));
                var argTypes = new List<Type>();
                foreach (string a in args)
                {
                    string arg = a.Trim();
                    if (arg.StartsWith("[", StringComparison.Ordinal) && arg.EndsWith("]", StringComparison.Ordinal))
                    {
                        arg = arg.Substring(1, arg.Length - 2);
                    }

                    Type at = Resolve(arg);
                    if (at == null)
                    {
                        return null;
                    }

                    argTypes.Add(at);
                }

                Type definition = Resolve(baseName + "`" + argTypes.Count);
                return definition != null ? definition.MakeGenericType(argTypes.ToArray()) : null;
            }

            Type accelerated;
            if (Accelerators.TryGetValue(name, out accelerated))
            {
                return accelerated;
            }

            Type t = FindInLoaded(name) ?? FindInLoaded("System." + name);
            if (t != null)
            {
                return t;
            }

            // On a miss the stub loads these framework assemblies (and, further down, every DLL of
            // the program folder) and searches again. PowerShell searches only the assemblies
            // already loaded, so there a script must load an assembly such as System.Windows.Forms
            // before it names that assembly's types.
            if (!_frameworkLoaded)
            {
                _frameworkLoaded = true;
                foreach (string asm in FrameworkAssemblies)
                {
                    try
                    {
#pragma warning disable 618
                        Assembly.LoadWithPartialName(asm);
#pragma warning restore 618
                    }
                    catch (Exception)
                    {
                    }
                }

                t = FindInLoaded(name) ?? FindInLoaded("System." + name);
                if (t != null)
                {
                    return t;
                }
            }

            if (!_folderLoaded)
            {
                _folderLoaded = true;
                foreach (Assembly a in AssemblyLoader.LoadProgramFolderAssemblies())
                {
                    // Loading is all that is needed: the search below sees them.
                }

                t = FindInLoaded(name) ?? FindInLoaded("System." + name);
            }

            return t;
        }

        private static List<string> SplitTypeArguments(string text)
        {
            var result = new List<string>();
            int depth = 0;
            var current = new StringBuilder();
            foreach (char c in text)
            {
                if (c == '[')
                {
                    depth++;
                }
                else if (c == ']')
                {
                    depth--;
                }

                if (c == ',' && depth == 0)
                {
                    result.Add(current.ToString());
                    current.Clear();
                }
                else
                {
                    current.Append(c);
                }
            }

            result.Add(current.ToString());
            return result;
        }

        private static Type FindInLoaded(string name)
        {
            Type t = Type.GetType(name, false, true);
            if (t != null)
            {
                return t;
            }

            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                try
                {
                    t = a.GetType(name, false, true);
                    if (t != null && (t.IsPublic || t.IsNestedPublic))
                    {
                        return t;
                    }
                }
                catch (Exception)
                {
                }
            }

            return null;
        }
    }

    /// <summary>Loads the assemblies of the program's folder (AppDomain BaseDirectory).</summary>
    internal static class AssemblyLoader
    {
        private static List<Assembly> _folderAssemblies;

        /// <summary>
        /// Every .NET assembly among the *.dll files of the program's folder, loaded once (an
        /// assembly already loaded, by name, is reused so types keep one identity).
        /// </summary>
        public static IEnumerable<Assembly> LoadProgramFolderAssemblies()
        {
            lock (typeof(AssemblyLoader))
            {
                if (_folderAssemblies != null)
                {
                    return _folderAssemblies;
                }

                var result = new List<Assembly>();
                string folder = AppDomain.CurrentDomain.BaseDirectory;
                string[] files;
                try
                {
                    files = Directory.GetFiles(folder, "*.dll");
                }
                catch (Exception)
                {
                    files = new string[0];
                }

                Array.Sort(files, StringComparer.OrdinalIgnoreCase);
                foreach (string file in files)
                {
                    Assembly a = Load(file);
                    if (a != null)
                    {
                        result.Add(a);
                    }
                }

                _folderAssemblies = result;
                return result;
            }
        }

        /// <summary>Loads the assembly of a file, reusing one already loaded with the same name.</summary>
        public static Assembly Load(string file)
        {
            AssemblyName name;
            try
            {
                name = AssemblyName.GetAssemblyName(file);
            }
            catch (Exception)
            {
                return null;
            }

            foreach (Assembly loaded in AppDomain.CurrentDomain.GetAssemblies())
            {
                try
                {
                    if (AssemblyName.ReferenceMatchesDefinition(name, loaded.GetName()) && string.Equals(loaded.GetName().FullName, name.FullName, StringComparison.OrdinalIgnoreCase))
                    {
                        return loaded;
                    }
                }
                catch (Exception)
                {
                }
            }

            try
            {
                return Assembly.Load(name);
            }
            catch (Exception)
            {
            }

            try
            {
                return Assembly.LoadFrom(file);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>The types of an assembly that could be loaded.</summary>
        public static Type[] GetTypes(Assembly a)
        {
            try
            {
                return a.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                var list = new List<Type>();
                foreach (Type t in ex.Types)
                {
                    if (t != null)
                    {
                        list.Add(t);
                    }
                }

                return list.ToArray();
            }
            catch (Exception)
            {
                return new Type[0];
            }
        }
    }
}
