using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace LormeVexServer.Tests
{
    /// <summary>
    /// The web host stand-in (stubs/WebHost) serving a site folder on a free loopback port, and the
    /// requests a test sends it.
    /// </summary>
    internal static class WebHost
    {
        /// <summary>
        /// A loopback port no one listens on now.
        /// </summary>
        internal static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Copies the folder with all below it.
        /// </summary>
        internal static void CopyFolder(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
            {
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)), true);
            }
            foreach (string folder in Directory.GetDirectories(from))
            {
                CopyFolder(folder, Path.Combine(to, Path.GetFileName(folder)));
            }
        }

        /// <summary>
        /// The web host's start script (which first makes sure of the site's database) on the site
        /// folder at a free port, once the port answers; baseUrl is http://127.0.0.1:port.
        /// </summary>
        internal static Process Start(string folder, out string baseUrl)
        {
            int port = FreePort();
            baseUrl = "http://127.0.0.1:" + port;
            ProcessStartInfo start = new ProcessStartInfo("bash", "\"" + Path.Combine(DeploymentCenter.Folder, "../../stubs/WebHost/start.sh") + "\" " + port + " \"" + folder + "\"");
            start.UseShellExecute = false;
            Process host = Process.Start(start);
            for (int i = 0; i < 600 && !Listening(port); i++)
            {
                Assert.False(host.HasExited, "the web host ended");
                Thread.Sleep(100);
            }
            return host;
        }

        /// <summary>
        /// WebHost.exe itself on the site folder at a free port, once it has written its first line;
        /// url is http://127.0.0.1:port/.
        /// </summary>
        internal static Process StartExe(string folder, out string url)
        {
            int port = FreePort();
            url = "http://127.0.0.1:" + port + "/";
            Process host = Process.Start(new ProcessStartInfo("mono", "WebHost.exe \"" + folder + "\" " + port)
                { UseShellExecute = false, WorkingDirectory = DeploymentCenter.Folder, RedirectStandardOutput = true });
            host.StandardOutput.ReadLine();
            return host;
        }

        private static bool Listening(int port)
        {
            try
            {
                using (TcpClient client = new TcpClient())
                {
                    client.Connect(IPAddress.Loopback, port);
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }

        /// <summary>
        /// Sends the request, with the body if any; gives the response, an error one too.
        /// </summary>
        internal static HttpWebResponse Respond(HttpWebRequest request, byte[] body)
        {
            if (body != null)
            {
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(body, 0, body.Length);
                }
            }
            try
            {
                return (HttpWebResponse)request.GetResponse();
            }
            catch (WebException e) when (e.Response != null)
            {
                return (HttpWebResponse)e.Response;
            }
        }

        /// <summary>
        /// Sends the request, a POST of the form (url-encoded fields) if there is one, a GET if not;
        /// gives the response, an error one too.
        /// </summary>
        internal static HttpWebResponse SendForm(HttpWebRequest request, string form)
        {
            if (form == null)
            {
                return Respond(request, null);
            }
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            return Respond(request, Encoding.UTF8.GetBytes(form));
        }

        /// <summary>
        /// The text of the response, which it closes.
        /// </summary>
        internal static string Read(HttpWebResponse response)
        {
            using (response)
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// The first value a statement gives on a site's PostgreSQL database, "" for none.
        /// </summary>
        internal static string Psql(string user, string password, string database, string statement)
        {
            ProcessStartInfo start = new ProcessStartInfo("psql", "-h 127.0.0.1 -U " + user + " -d " + database + " -tA -c \"" + statement + "\"");
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            start.EnvironmentVariables["PGPASSWORD"] = password;
            using (Process psql = Process.Start(start))
            {
                string output = psql.StandardOutput.ReadToEnd();
                psql.WaitForExit();
                Assert.Equal(0, psql.ExitCode);
                return output.Trim().Split('\n')[0];
            }
        }

        /// <summary>
        /// Ends the web host if it still runs.
        /// </summary>
        internal static void Stop(Process host)
        {
            if (!host.HasExited)
            {
                host.Kill();
            }
        }
    }
}
