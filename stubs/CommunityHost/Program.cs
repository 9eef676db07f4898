// Stand-in for the web application that hosts the Common and Community framework: at start it starts
// the framework the way the application does (the Common modules, then the Community system and its
// modules), from its own .config file or from the one named on the command line. Then it writes each
// cache removal it sees ("removed <key>") to standard output and takes commands from standard input,
// one a line, until the input ends: "remove <key>" removes a cache key.

using System;
using System.IO;
using LormeVexServer.Common;
using LormeVexServer.Common.Cache;
using LormeVexServer.Community;

namespace LormeVexServer.Stubs.CommunityHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Run();
                return 0;
            }
            AppDomainSetup setup = new AppDomainSetup();
            setup.ApplicationBase = AppDomain.CurrentDomain.BaseDirectory;
            setup.ConfigurationFile = Path.GetFullPath(args[0]);
            AppDomain application = AppDomain.CreateDomain("application", null, setup);
            application.DoCallBack(Run);
            return 0;
        }

        private static void Run()
        {
            CacheHandler.RemovedCache += delegate(string key, object value, System.Web.Caching.CacheItemRemovedReason reason)
            {
                Console.Out.WriteLine("removed " + key);
                Console.Out.Flush();
            };
            int modules = Settings.ModuleContext.Modules.Length + CommunitySystem.CurrentContext.Modules.Length;
            Console.Out.WriteLine("started " + modules + " modules");
            Console.Out.Flush();

            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                if (line.StartsWith("remove ", StringComparison.Ordinal))
                    CacheHandler.RemoveCachedObject(line.Substring("remove ".Length));
            }
        }
    }
}
