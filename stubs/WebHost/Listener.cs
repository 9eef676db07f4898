// Stand-in for a web server: the part that lives in the site's application domain. It takes the
// requests from an HttpListener and hands each to HttpRuntime through a ListenerWorkerRequest.

using System;
using System.Net;
using System.Threading;
using System.Web;

namespace LormeVexServer.Stubs.WebHost
{
    /// <summary>
    /// Created by ApplicationHost inside the site's application domain.
    /// </summary>
    public class Listener : MarshalByRefObject
    {
        private HttpListener _listener;

        public void Start(string prefix)
        {
            _listener = new HttpListener();
            _listener.Prefixes.Add(prefix);
            _listener.Start();
            // The port is given back when ASP.NET unloads the site's domain.
            AppDomain.CurrentDomain.DomainUnload += delegate { _listener.Close(); };
            Thread thread = new Thread(Accept);
            thread.IsBackground = true;
            thread.Start();
        }

        public bool IsListening
        {
            get { return _listener.IsListening; }
        }

        public override object InitializeLifetimeService()
        {
            // Lives as long as the host process.
            return null;
        }

        private void Accept()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    // Closed.
                    return;
                }
                ThreadPool.QueueUserWorkItem(Process, context);
            }
        }

        private static void Process(object state)
        {
            HttpListenerContext context = (HttpListenerContext)state;
            try
            {
                HttpRuntime.ProcessRequest(new ListenerWorkerRequest(context));
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                context.Response.StatusCode = 500;
                context.Response.Close();
            }
        }
    }
}
