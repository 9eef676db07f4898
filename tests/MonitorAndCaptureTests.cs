/*
 * Tests run the visitor tracker, the trace and visitor push services, and the capture console
 * program end to end. Tracker tests start a web host process over a scratch copy of the site
 * template and talk HTTP to it. Trace and push tests run inside a separate application domain
 * configured by the site's web.config, reached through the MarshalByRefObject SiteRunner. Capture
 * tests launch IECaptSvc.exe under mono, read its console and call it with a hand-built SOAP
 * request. Every process, host and listener a test starts is released in a using or finally block,
 * so ports and processes do not outlive the test.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Xml;
using LormeVexServer.Modules.ZensaRex.CMS.Services;
using LormeVexServer.Modules.ZensaRex.Models;
using LormeVexServer.Modules.ZensaRex.Services;
using Xunit;

namespace LormeVexServer.Tests
{
    /// <summary>
    /// The live visitor monitor (013/014) on the CMS stand-in and the capture service (037).
    /// </summary>
    public class MonitorAndCaptureTests
    {
        /// <summary>
        /// The site template, the assemblies copied into it, the Sql scripts and IECaptSvc.exe are
        /// all looked up relative to this folder.
        /// </summary>
        private static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;

        // --- the tracker, served by the web host ---

        [Fact]
        public void TrackerPageServedTwiceRegistersBothHitsOfOneVisitor()
        {
            // Ensure prepares the database at most once per test process; later calls return at
            // once.
            ZensaRexDatabase.Ensure();
            using (WebHostProcess host = WebHostProcess.Start(Path.Combine(Bin, "zensarex-site")))
            {
                // The rendered page must refer to the tracker image with its own page id, so a
                // browser showing it would register the hit.
                string page = new WebClient().DownloadString(host.Url + "Default.aspx?id=2");
                Assert.Contains("track.gif?pageId=2", page);

                // No cookie is sent, so the tracker sees a new visitor and has to answer with
                // Set-Cookie.
                HttpWebResponse first = Get(host.Url + "zensarex/track.gif?pageId=2", null);
                Assert.Equal("image/gif", first.ContentType);
                Assert.Equal(44, ReadAll(first).Length);
                // Only the name=value part before the first ';' is kept, and the visitor id is
                // what follows '='; e.g. "v=abc; path=/" gives cookie "v=abc" and visitor "abc".
                string cookie = first.Headers["Set-Cookie"].Split(';')[0];
                string visitor = cookie.Substring(cookie.IndexOf('=') + 1);
                // Sending the cookie back makes the second hit count for the same visitor; the
                // body is not needed, so the response is just closed.
                Get(host.Url + "zensarex/track.gif?pageId=3", cookie).Close();

                // Each hit is rendered as "node:previous", with COALESCE turning a missing
                // previous page into an empty string, so "2:" then "3:2" shows that the second hit
                // points back to the first.
                Assert.Equal(new[] { "2:", "3:2" }, SqlStandIn.Query("zensarex",
                    "SELECT NodeId || ':' || COALESCE(PreviousNodeId::text, '') FROM zensarexHits WHERE VisitorId = @p0 ORDER BY VisitDate", visitor));
            }
        }

        [Fact]
        public void TrackerWithoutPageIdAnswersTheImageAndSetsNoCookie()
        {
            ZensaRexDatabase.Ensure();
            using (WebHostProcess host = WebHostProcess.Start(Path.Combine(Bin, "zensarex-site")))
            {
                // With no pageId the image is still served, but no visitor is created, so the
                // response carries no Set-Cookie header.
                HttpWebResponse response = Get(host.Url + "zensarex/track.gif", null);
                Assert.Equal(44, ReadAll(response).Length);
                Assert.Null(response.Headers["Set-Cookie"]);
            }
        }

        // --- the trace and visitor services, in a domain configured as the site ---

        [Fact]
        public void TraceServiceAnswersTheTree()
        {
            ZensaRexDatabase.Ensure();
            using (SiteDomain site = new SiteDomain())
            {
                // The three parts are page 1, its children, and the children of page 0; nothing
                // lies under 0, so the last part is empty.
                Assert.Equal("Start|News,About|", site.Runner.QueryTree());
            }
        }

        [Fact]
        public void VisitorServicePushesAHitToASubscribedClient()
        {
            ZensaRexDatabase.Ensure();
            using (SiteDomain site = new SiteDomain())
            {
                // The visitor id and page that PushOneHit registers must come back in the pushed
                // message.
                Assert.Equal("push-visitor@2", site.Runner.PushOneHit());
            }
        }

        [Fact]
        public void PushSkipsAClientThatLeftAndReachesTheRest()
        {
            // Passing an instance makes the host use this one object, so the test can read its
            // sessions directly.
            TestDuplexService service = new TestDuplexService();
            Uri address = new Uri("net.tcp://127.0.0.1:" + WebHost.FreePort() + "/test");
            ServiceHost host = new ServiceHost(service, address);
            host.AddServiceEndpoint(typeof(IUniversalDuplexContract), new PollingDuplexHttpBinding(), "");
            host.Open();
            try
            {
                DuplexClient stays = DuplexClient.Connect(address);
                DuplexClient leaves = DuplexClient.Connect(address);
                Wait(() => service.Sessions.Count == 2);
                // The snapshot is taken while both clients are connected, so PushTo is later
                // handed a session that has since left.
                List<string> snapshot = service.Sessions.ToList();

                leaves.Send(new DisconnectMessage());
                Wait(() => service.Sessions.Count == 1);
                // The test passes only if pushing to the departed session does not prevent
                // delivery to the client that stayed.
                service.PushTo(snapshot, new VisitorMessageData[] { new VisitorMessageData("v", 7, "127.0.0.1", null) });

                Assert.True(stays.Received.WaitOne(5000));
            }
            finally
            {
                // Abort tears the host down at once instead of waiting for the remaining session
                // to close.
                host.Abort();
            }
        }

        // --- the capture service, as a console program ---

        [Fact]
        public void CaptureServiceWritesAnImageOfALoopbackPage()
        {
            string folder = Scratch.NewFolder();
            string image = Path.Combine(folder, "page.png");
            using (PageServer page = new PageServer("<html><head><title>Loopback</title></head></html>"))
            using (CaptureProcess capture = CaptureProcess.Start())
            {
                // Output is read up to the prompt line; "host opened" has to appear before it, so
                // the service is listening before the request is sent.
                Assert.Contains("host opened", capture.ReadUntil("Press"));
                string reply = CallCapture(page.Url, image, 320, 200);
                Assert.Contains("<CaptureResult>true</CaptureResult>", reply);
            }
            // The file is read only after the capture process has been asked to quit.
            byte[] png = File.ReadAllBytes(image);
            // A PNG file starts with an 8-byte signature, then the IHDR chunk's length and type,
            // so width is at bytes 16 to 19 and height at 20 to 23, both big-endian; 320 is
            // 0x00000140.
            Assert.Equal(320, (png[16] << 24) | (png[17] << 16) | (png[18] << 8) | png[19]);
            Assert.Equal(200, (png[20] << 24) | (png[21] << 16) | (png[22] << 8) | png[23]);
        }

        [Fact]
        public void CaptureOfAnUnreachablePageAnswersFalse()
        {
            // The folder is new, so a file found there afterwards could only have been written by
            // this capture.
            string image = Path.Combine(Scratch.NewFolder(), "page.png");
            using (CaptureProcess capture = CaptureProcess.Start())
            {
                capture.ReadUntil("Press");
                // Nothing listens on the free port, so the page cannot be loaded and the service
                // must answer false.
                Assert.Contains("<CaptureResult>false</CaptureResult>", CallCapture("http://127.0.0.1:" + WebHost.FreePort() + "/", image, 320, 200));
            }
            Assert.False(File.Exists(image));
        }

        [Fact]
        public void ConsolePromptNamesTheKeyThatStopsIt()
        {
            using (CaptureProcess capture = CaptureProcess.Start())
            {
                string prompt = capture.ReadUntil("exit");
                Assert.Contains("Press q to exit", prompt);
                // An empty line must not stop the program: it has to still be running a second
                // later.
                capture.Process.StandardInput.WriteLine();
                Assert.False(capture.Process.WaitForExit(1000));
                // "q" is sent without a newline and flushed, so a single key press is enough to
                // end it within ten seconds.
                capture.Process.StandardInput.Write("q");
                capture.Process.StandardInput.Flush();
                Assert.True(capture.Process.WaitForExit(10000));
            }
        }

        [Fact]
        public void HostThatFailsToOpenLogsTheErrorAndNotOpened()
        {
            // Holding the capture service's own address with this listener makes the service's
            // host fail to open.
            HttpListener taken = new HttpListener();
            taken.Prefixes.Add("http://localhost:8731/IECaptSvc/");
            taken.Start();
            try
            {
                using (CaptureProcess capture = CaptureProcess.Start())
                {
                    // The prompt must still be printed after the failure, with an ERROR line and
                    // without the opened message.
                    string output = capture.ReadUntil("Press");
                    Assert.Contains("ERROR", output);
                    Assert.DoesNotContain("host opened", output);
                }
            }
            finally
            {
                // The address is released even when an assertion fails, so later capture tests can
                // open it.
                taken.Close();
            }
        }

        // --- helpers ---

        private static HttpWebResponse Get(string url, string cookie)
        {
            // The cookie goes in as a raw header rather than through a CookieContainer, so exactly
            // the given name=value is sent.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            if (cookie != null)
            {
                request.Headers.Add("Cookie", cookie);
            }
            // GetResponse throws a WebException on an error status, so a failing tracker fails the
            // test here; the caller owns the response.
            return (HttpWebResponse)request.GetResponse();
        }

        /// <summary>
        /// The response is disposed on return, after its whole body has been copied into memory.
        /// </summary>
        private static byte[] ReadAll(HttpWebResponse response)
        {
            using (response)
            using (MemoryStream body = new MemoryStream())
            {
                response.GetResponseStream().CopyTo(body);
                return body.ToArray();
            }
        }

        /// <summary>
        /// Builds a SOAP 1.1 Capture request by hand; the SOAPAction header names the Capture
        /// operation, and the caller looks for the CaptureResult element in the returned reply
        /// body.
        /// </summary>
        private static string CallCapture(string url, string fileName, int width, int height)
        {
            WebClient client = new WebClient();
            client.Headers.Add("Content-Type", "text/xml; charset=utf-8");
            client.Headers.Add("SOAPAction", "\"http://tempuri.org/IIECaptWCF/Capture\"");
            // UploadString posts the envelope to the same address the failing-host test occupies.
            return client.UploadString("http://localhost:8731/IECaptSvc/",
                "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body><Capture xmlns=\"http://tempuri.org/\">" +
                "<url>" + SecurityElementEscape(url) + "</url><fileName>" + SecurityElementEscape(fileName) + "</fileName>" +
                "<width>" + width + "</width><height>" + height + "</height></Capture></s:Body></s:Envelope>");
        }

        /// <summary>
        /// SecurityElement.Escape turns the XML special characters into entities, so a URL with
        /// '&amp;' or a path with '&lt;' cannot break the envelope.
        /// </summary>
        private static string SecurityElementEscape(string text)
        {
            return System.Security.SecurityElement.Escape(text);
        }

        internal static void Wait(Func<bool> condition)
        {
            // Checks up to 100 times, 100 ms apart, so a condition has about ten seconds to come
            // true.
            for (int i = 0; i < 100 && !condition(); i++)
            {
                Thread.Sleep(100);
            }
            // Checking once more after the loop makes a timeout fail the test instead of passing
            // silently.
            Assert.True(condition());
        }

        /// <summary>
        /// The database "zensarex" of the local PostgreSQL 15 cluster with the CMS stand-in's tables,
        /// the tracker's schema and three pages: Start (1) with News (2) and About (3) below it.
        /// </summary>
        internal static class ZensaRexDatabase
        {
            /// <summary>
            /// Set only after every step has succeeded, so a setup that threw is tried again by the
            /// next test.
            /// </summary>
            private static bool ready;

            internal static void Ensure()
            {
                if (ready)
                {
                    return;
                }
                // The stubs folder holding the CMS schemas lies two levels above Bin.
                string root = Path.GetFullPath(Path.Combine(Bin, "..", ".."));
                // A non-zero exit is tolerated here, so this step alone cannot stop the setup.
                Run("pg_ctlcluster", "15 main start", null, true);
                // The role is created only when pg_roles lacks it, so running this again does not
                // fail.
                Admin("DO $$BEGIN IF NOT EXISTS (SELECT 1 FROM pg_roles WHERE rolname = 'zensarex') THEN CREATE ROLE zensarex LOGIN PASSWORD 'zensarex'; END IF; END$$");
                // With -tA psql prints the bare value, so an existing database gives "1" and a
                // missing one gives empty output.
                if (Run("runuser", "-u postgres -- psql -tAc \"SELECT 1 FROM pg_database WHERE datname = 'zensarex'\"", null, false).Trim() != "1")
                {
                    Admin("CREATE DATABASE zensarex OWNER zensarex");
                }
                // Page type 1 and three pages, Start (1) at the root with News (2) and About (3)
                // under it; ON CONFLICT DO NOTHING lets the script run again over existing rows.
                string pages = Path.Combine(Scratch.NewFolder(), "pages.sql");
                File.WriteAllText(pages,
                    "INSERT INTO cms_page_type (id, name) VALUES (1, 'Standard page') ON CONFLICT DO NOTHING;\n" +
                    "INSERT INTO cms_page (id, name, page_type_id, link_url, saved, changed_by, status, parent_id) VALUES " +
                    "(1, 'Start', 1, '/Default.aspx?id=1', now(), 'admin', 3, NULL), (2, 'News', 1, '/Default.aspx?id=2', now(), 'admin', 3, 1), " +
                    "(3, 'About', 1, '/Default.aspx?id=3', now(), 'admin', 3, 1) ON CONFLICT DO NOTHING;\n");
                // The files run in the listed order, the page rows last, each stopping at its
                // first error because of ON_ERROR_STOP.
                foreach (string file in new[] { Path.Combine(root, "stubs/LormeVexServer.CMS/schema.sql"), Path.Combine(root, "stubs/LormeVexServer.CMS/schema-zensarex.sql"), Path.Combine(Bin, "Sql/zensarex.sql"), pages })
                {
                    // Connects over TCP as the zensarex role, its password handed over through
                    // PGPASSWORD.
                    Run("psql", "-h 127.0.0.1 -U zensarex -d zensarex -v ON_ERROR_STOP=1 -q -f \"" + file + "\"", "zensarex", false);
                }
                ready = true;
            }

            private static void Admin(string sql)
            {
                // Runs psql as the postgres user; the SQL is wrapped in double quotes, with its
                // own quotes and dollar signs backslash-escaped, e.g. "$$BEGIN" is passed as
                // "\$\$BEGIN".
                Run("runuser", "-u postgres -- psql -v ON_ERROR_STOP=1 -q -c \"" + sql.Replace("\"", "\\\"").Replace("$", "\\$") + "\"", null, false);
            }

            /// <summary>
            /// Runs a program to its end and returns its standard output; on a non-zero exit it
            /// throws with the error text unless mayFail is set.
            /// </summary>
            private static string Run(string file, string arguments, string password, bool mayFail)
            {
                ProcessStartInfo start = new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = "/tmp" };
                if (password != null)
                {
                    start.EnvironmentVariables["PGPASSWORD"] = password;
                }
                using (Process process = Process.Start(start))
                {
                    string output = process.StandardOutput.ReadToEnd();
                    string error = process.StandardError.ReadToEnd();
                    process.WaitForExit();
                    if (process.ExitCode != 0 && !mayFail)
                    {
                        throw new InvalidOperationException(file + " " + arguments + ": " + error);
                    }
                    return output;
                }
            }
        }

        /// <summary>
        /// stubs/WebHost serving a copy of a site folder, with the program's assemblies in its bin.
        /// </summary>
        private sealed class WebHostProcess : IDisposable
        {
            private Process process;

            internal string Url { get; private set; }

            internal static WebHostProcess Start(string siteTemplate)
            {
                string site = Scratch.NewFolder();
                // Only the template's top-level files are copied; the bin folder is built next
                // from the test's own output.
                foreach (string file in Directory.GetFiles(siteTemplate))
                {
                    File.Copy(file, Path.Combine(site, Path.GetFileName(file)));
                }
                string bin = Directory.CreateDirectory(Path.Combine(site, "bin")).FullName;
                // The module, the server, the push and logging libraries, the database driver and
                // their support assemblies; any missing from Bin is skipped.
                foreach (string name in new[] { "LormeVexServer.Modules.ZensaRex.CMS", "LormeVexServer.Modules.ZensaRex", "LormeVexServer", "System.ServiceModel.PollingDuplex", "log4net", "Npgsql",
                    "System.Buffers", "System.Memory", "System.Numerics.Vectors", "System.Runtime.CompilerServices.Unsafe", "System.Threading.Tasks.Extensions", "System.Text.Json", "System.Text.Encodings.Web", "Microsoft.Bcl.AsyncInterfaces", "System.ValueTuple" })
                {
                    string dll = Path.Combine(Bin, name + ".dll");
                    if (File.Exists(dll))
                    {
                        File.Copy(dll, Path.Combine(bin, name + ".dll"));
                    }
                }
                WebHostProcess host = new WebHostProcess();
                string url;
                // The host's address comes back through the out parameter and is kept as Url for
                // requests.
                host.process = WebHost.StartExe(site, out url);
                host.Url = url;
                return host;
            }

            public void Dispose()
            {
                // Kill then WaitForExit, so the process has ended before Dispose returns.
                process.Kill();
                process.WaitForExit();
            }
        }

        /// <summary>
        /// IECaptSvc.exe in console mode (two arguments), its output read line by line.
        /// </summary>
        private sealed class CaptureProcess : IDisposable
        {
            internal Process Process { get; private set; }

            internal static CaptureProcess Start()
            {
                CaptureProcess capture = new CaptureProcess();
                // The "console run" arguments start the service as a console program; Bin as
                // working directory lets mono find the exe, and redirected input and output let
                // tests press keys and read the prompt.
                capture.Process = Process.Start(new ProcessStartInfo("mono", "IECaptSvc.exe console run")
                {
                    UseShellExecute = false, WorkingDirectory = Bin, RedirectStandardInput = true, RedirectStandardOutput = true
                });
                return capture;
            }

            /// <summary>
            /// Reads line by line until a line contains the text, that line included, and returns
            /// everything read; if output ends first it returns what it got, and it blocks while
            /// the program is silent.
            /// </summary>
            internal string ReadUntil(string text)
            {
                string output = string.Empty;
                string line;
                while ((line = Process.StandardOutput.ReadLine()) != null)
                {
                    output += line + "\n";
                    if (line.Contains(text))
                    {
                        break;
                    }
                }
                return output;
            }

            public void Dispose()
            {
                // A program still running is asked to quit with "q" like a user would, then killed
                // if it has not ended within ten seconds.
                if (!Process.HasExited)
                {
                    Process.StandardInput.Write("q");
                    Process.StandardInput.Flush();
                    if (!Process.WaitForExit(10000))
                    {
                        Process.Kill();
                    }
                }
            }
        }

        /// <summary>
        /// One page on a loopback port.
        /// </summary>
        private sealed class PageServer : IDisposable
        {
            private readonly HttpListener listener = new HttpListener();

            internal PageServer(string html)
            {
                // The port is picked at run time, and the prefix must be registered before Start.
                Url = "http://127.0.0.1:" + WebHost.FreePort() + "/";
                listener.Prefixes.Add(Url);
                listener.Start();
                // A background thread answers every request with the same HTML until Dispose
                // closes the listener; GetContext then throws and the empty catch ends the thread.
                new Thread(() =>
                {
                    try
                    {
                        while (true)
                        {
                            HttpListenerContext context = listener.GetContext();
                            byte[] body = System.Text.Encoding.UTF8.GetBytes(html);
                            context.Response.ContentType = "text/html";
                            context.Response.OutputStream.Write(body, 0, body.Length);
                            context.Response.Close();
                        }
                    }
                    catch (Exception)
                    {
                    }
                }) { IsBackground = true }.Start();
            }

            internal string Url { get; private set; }

            public void Dispose()
            {
                listener.Close();
            }
        }

        /// <summary>
        /// A duplex service that pushes to the sessions it is given, as PushToAllClients does with
        /// the sessions it took at its start.
        /// </summary>
        private class TestDuplexService : AbstractDuplexService
        {
            /// <summary>
            /// The base service is given VisitorMessageData[] as its type, the same type the push
            /// test sends.
            /// </summary>
            internal TestDuplexService()
                : base(new[] { typeof(VisitorMessageData[]) })
            {
            }

            internal ICollection<string> Sessions
            {
                // Exposes the base service's current client sessions, which shrink as clients
                // disconnect.
                get { return ClientSessions; }
            }

            internal void PushTo(IEnumerable<string> sessions, object message)
            {
                // Pushes to each given session in turn without checking that it is still
                // connected, which is exactly the case the test exercises.
                foreach (string session in sessions)
                {
                    PushMessageToClient(session, message);
                }
            }
        }

        /// <summary>
        /// A client of a duplex push service: sends raw messages, counts what is pushed to it.
        /// </summary>
        internal class DuplexClient : IUniversalDuplexContractAsync
        {
            private IUniversalDuplexContract channel;

            /// <summary>
            /// Set on each pushed message; an AutoResetEvent lets one WaitOne consume one signal.
            /// </summary>
            internal AutoResetEvent Received = new AutoResetEvent(false);

            /// <summary>
            /// The XML body of each pushed message in arrival order, locked since pushes may arrive
            /// on other threads.
            /// </summary>
            internal List<string> Bodies = new List<string>();

            internal static DuplexClient Connect(Uri address)
            {
                DuplexClient client = new DuplexClient();
                // The InstanceContext wraps this client, so messages pushed by the service are
                // delivered to its BeginOperation.
                DuplexChannelFactory<IUniversalDuplexContract> factory = new DuplexChannelFactory<IUniversalDuplexContract>(
                    new InstanceContext(client), new PollingDuplexHttpBinding(), new EndpointAddress(address));
                client.channel = factory.CreateChannel();
                // Sending ConnectMessage straight away is what makes the service register this
                // client as a session.
                client.Send(new ConnectMessage());
                return client;
            }

            internal void Send(object body)
            {
                // Wraps the body in a SOAP 1.1 message with action "urn:send"; the serializer is
                // declared for object with both message types known, so either can be written.
                channel.Operation(Message.CreateMessage(MessageVersion.Soap11, "urn:send", body,
                    new DataContractSerializer(typeof(object), new[] { typeof(ConnectMessage), typeof(DisconnectMessage) })));
            }

            public IAsyncResult BeginOperation(Message message, AsyncCallback callback, object state)
            {
                lock (Bodies)
                {
                    // The body is recorded before the event is set, so a waiter woken by it always
                    // finds the body in the list.
                    Bodies.Add(message.GetReaderAtBodyContents().ReadOuterXml());
                }
                Received.Set();
                // The operation completes at once, so the callback is called right away with an
                // already completed result.
                CompletedResult result = new CompletedResult(state);
                if (callback != null)
                {
                    callback(result);
                }
                return result;
            }

            public void EndOperation(IAsyncResult asyncResult)
            {
            }

            /// <summary>
            /// An IAsyncResult that is complete from the start; each AsyncWaitHandle call returns a
            /// new, already signalled event.
            /// </summary>
            private class CompletedResult : IAsyncResult
            {
                internal CompletedResult(object state)
                {
                    AsyncState = state;
                }

                public object AsyncState { get; private set; }

                public WaitHandle AsyncWaitHandle
                {
                    get { return new ManualResetEvent(true); }
                }

                public bool CompletedSynchronously
                {
                    get { return true; }
                }

                public bool IsCompleted
                {
                    get { return true; }
                }
            }
        }

        /// <summary>
        /// An application domain whose configuration is the tracker site's web.config (its
        /// database and module section), where the services run as the site runs them.
        /// </summary>
        private sealed class SiteDomain : IDisposable
        {
            private readonly AppDomain domain;

            internal SiteDomain()
            {
                // Bin as application base lets the new domain load the test's assemblies, and the
                // site's web.config becomes its configuration file.
                AppDomainSetup setup = new AppDomainSetup { ApplicationBase = Bin, ConfigurationFile = Path.Combine(Bin, "zensarex-site", "web.config") };
                domain = AppDomain.CreateDomain("zensarex-site", null, setup);
                // SiteRunner derives from MarshalByRefObject, so this returns a proxy and its
                // methods run inside the site's domain.
                Runner = (SiteRunner)domain.CreateInstanceAndUnwrap(typeof(SiteRunner).Assembly.FullName, typeof(SiteRunner).FullName);
            }

            internal SiteRunner Runner { get; private set; }

            public void Dispose()
            {
                // Unloading discards everything loaded in the domain, static state included, so
                // each SiteDomain starts afresh.
                AppDomain.Unload(domain);
            }
        }
    }

    /// <summary>
    /// Runs the module's services inside the site's domain.
    /// </summary>
    public class SiteRunner : MarshalByRefObject
    {
        /// <summary>
        /// Hosts TraceService and asks it, through its contract, for page 1, the children of page
        /// 1 and the children of page 0: "name|child,child|children of 0".
        /// </summary>
        public string QueryTree()
        {
            // Outside a request there is no current user; the repository is told to read as anyone.
            ((PageRepository)ActivityTracker.GetTracker("LormeVexServer.CMS").Pages).CurrentUser = () => new System.Security.Principal.GenericPrincipal(new System.Security.Principal.GenericIdentity(""), new string[0]);
            // The host listens on a free loopback port over BasicHttpBinding, and the client below
            // uses the same binding.
            Uri address = new Uri("http://127.0.0.1:" + WebHost.FreePort() + "/trace");
            ServiceHost host = new ServiceHost(typeof(TraceService), address);
            host.AddServiceEndpoint(typeof(ITraceService), new BasicHttpBinding(), "");
            host.Open();
            try
            {
                ITraceService trace = new ChannelFactory<ITraceService>(new BasicHttpBinding(), new EndpointAddress(address)).CreateChannel();
                // Asks for page 1, its children, and the children of page 0, joining names with
                // "|" and ","; e.g. "Start|News,About|".
                return trace.GetNode(1).Name + "|" + string.Join(",", trace.GetChildNodes(1).Select(n => n.Name)) + "|" + string.Join(",", trace.GetChildNodes(0).Select(n => n.Name));
            }
            finally
            {
                // Closed in finally, so the port is released even when a call throws.
                host.Close();
            }
        }

        /// <summary>
        /// Hosts VisitorService as its factory does, subscribes a client, registers a hit and
        /// returns "visitor@page" of what the client was pushed.
        /// </summary>
        public string PushOneHit()
        {
            Uri address = new Uri("net.tcp://127.0.0.1:" + WebHost.FreePort() + "/visitors");
            // The host is built through VisitorServiceFactory, as the site builds it, rather than
            // with a plain ServiceHost.
            ServiceHostBase host = new VisitorServiceFactory().CreateServiceHost(null, new[] { address });
            host.Open();
            try
            {
                MonitorAndCaptureTests.DuplexClient client = MonitorAndCaptureTests.DuplexClient.Connect(address);
                // The pause gives the connect message time to register the client before the hit
                // is raised.
                Thread.Sleep(500);
                // Registers a hit for visitor "push-visitor" on page 2; the service is expected to
                // push it to the subscribed client.
                ActivityTracker.GetTracker("LormeVexServer.CMS").RegisterHit("push-visitor", "2", "127.0.0.1", null);
                // Waits up to five seconds, and answers "nothing pushed" instead of throwing, so
                // the calling test shows a readable mismatch.
                if (!client.Received.WaitOne(5000))
                {
                    return "nothing pushed";
                }
                XmlDocument body = new XmlDocument();
                body.LoadXml(client.Bodies[0]);
                XmlNamespaceManager ns = new XmlNamespaceManager(body.NameTable);
                // The pushed fields are in the data-contract namespace of the Models types, so
                // XPath needs this prefix to find them.
                ns.AddNamespace("m", "http://schemas.datacontract.org/2004/07/LormeVexServer.Modules.ZensaRex.Models");
                // Gives "visitor@page" from the first pushed message, e.g. "push-visitor@2".
                return body.SelectSingleNode("//m:VisitorId", ns).InnerText + "@" + body.SelectSingleNode("//m:CurrentNodeId", ns).InnerText;
            }
            finally
            {
                host.Abort();
            }
        }
    }
}
