// Stand-in for a web server (Debian's xsp4 does not start on Mono 6.8): hosts ASP.NET in-process
// with System.Web.Hosting.ApplicationHost and serves one site folder on a loopback port through
// HttpListener. The host's part only: each request is handed to HttpRuntime as it came, and the
// response goes back as ASP.NET wrote it. When ASP.NET restarts the site (a changed bin folder or
// web.config), the listener is started again in the site's new application domain.
//
//   mono WebHost.exe [siteFolder] [port]
//
// Without arguments the appSettings "site" and "port" of WebHost.exe.config are used.

using System;
using System.Configuration;
using System.IO;
using System.Threading;
using System.Web.Hosting;

namespace LormeVexServer.Stubs.WebHost
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            string site = args.Length > 0 ? args[0] : ConfigurationManager.AppSettings["site"];
            string port = args.Length > 1 ? args[1] : ConfigurationManager.AppSettings["port"];
            site = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, site ?? "site"));
            if (!File.Exists(Path.Combine(site, "web.config")))
            {
                Console.Error.WriteLine("No web.config in " + site);
                return 1;
            }

            // ApplicationHost loads the listener in the site's own application domain, which finds
            // assemblies in the site's bin folder only.
            string bin = Path.Combine(site, "bin");
            Directory.CreateDirectory(bin);
            string self = typeof(Program).Assembly.Location;
            File.Copy(self, Path.Combine(bin, Path.GetFileName(self)), true);

            string prefix = "http://127.0.0.1:" + int.Parse(port ?? "8090") + "/";
            while (true)
            {
                Listener listener = (Listener)ApplicationHost.CreateApplicationHost(typeof(Listener), "/", site);
                listener.Start(prefix);
                Console.WriteLine("Serving " + site + " on " + prefix);
                while (IsAlive(listener))
                {
                    Thread.Sleep(500);
                }
            }
        }

        private static bool IsAlive(Listener listener)
        {
            try
            {
                return listener.IsListening;
            }
            catch (AppDomainUnloadedException)
            {
                return false;
            }
            catch (System.Runtime.Remoting.RemotingException)
            {
                return false;
            }
        }
    }
}
