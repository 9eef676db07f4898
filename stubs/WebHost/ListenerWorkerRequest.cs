// Stand-in for a web server: one request as ASP.NET sees it. It reads the verb, path, query, headers
// and body from an HttpListenerContext, and gathers the status, headers and body ASP.NET writes,
// sending them when the request ends. As a Windows web server does, it takes a file's path in any
// case: a path that names a file of the site in another case is handed on in the site's case; and a
// request of a folder (a path ending in /) is handed on as one of the folder's Default.aspx if it has one.

using System;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using System.Web.Hosting;

namespace LormeVexServer.Stubs.WebHost
{
    /// <summary>
    /// Wraps one HttpListenerContext for HttpRuntime. The constructor reads the whole request body
    /// and settles the path once. The Get methods answer from the listener's request. The Send
    /// methods set the status and headers on the listener's response, while the body collects in a
    /// memory buffer that EndOfRequest writes out with its length before closing the response.
    /// </summary>
    internal class ListenerWorkerRequest : HttpWorkerRequest
    {
        private readonly HttpListenerContext _context;
        private readonly MemoryStream _body = new MemoryStream();
        private readonly byte[] _entity;
        private readonly string _path;

        public ListenerWorkerRequest(HttpListenerContext context)
        {
            _context = context;
            MemoryStream entity = new MemoryStream();
            if (context.Request.HasEntityBody)
            {
                context.Request.InputStream.CopyTo(entity);
            }
            _entity = entity.ToArray();
            _path = InSiteCase(Uri.UnescapeDataString(context.Request.Url.AbsolutePath));
        }

        public override string GetUriPath()
        {
            return _path;
        }

        public override string GetFilePath()
        {
            return GetUriPath();
        }

        public override string GetPathInfo()
        {
            return string.Empty;
        }

        public override string GetQueryString()
        {
            string query = _context.Request.Url.Query;
            return query.Length > 0 ? query.Substring(1) : string.Empty;
        }

        public override string GetRawUrl()
        {
            return _context.Request.RawUrl;
        }

        public override string GetHttpVerbName()
        {
            return _context.Request.HttpMethod;
        }

        public override string GetHttpVersion()
        {
            return "HTTP/" + _context.Request.ProtocolVersion;
        }

        public override string GetRemoteAddress()
        {
            return _context.Request.RemoteEndPoint.Address.ToString();
        }

        public override int GetRemotePort()
        {
            return _context.Request.RemoteEndPoint.Port;
        }

        public override string GetLocalAddress()
        {
            return _context.Request.LocalEndPoint.Address.ToString();
        }

        public override int GetLocalPort()
        {
            return _context.Request.LocalEndPoint.Port;
        }

        public override string GetServerName()
        {
            return _context.Request.Url.Host;
        }

        public override string GetAppPath()
        {
            return HttpRuntime.AppDomainAppVirtualPath;
        }

        public override string GetAppPathTranslated()
        {
            return HttpRuntime.AppDomainAppPath;
        }

        public override string GetFilePathTranslated()
        {
            return MapPath(GetFilePath());
        }

        public override string MapPath(string virtualPath)
        {
            string relative = virtualPath.Substring(GetAppPath().TrimEnd('/').Length).TrimStart('/');
            return Path.Combine(GetAppPathTranslated(), relative.Replace('/', Path.DirectorySeparatorChar));
        }

        private static string InSiteCase(string path)
        {
            string appPath = HttpRuntime.AppDomainAppVirtualPath.TrimEnd('/');
            if (!path.StartsWith(appPath + "/", StringComparison.OrdinalIgnoreCase))
            {
                return path;
            }
            string physical = HttpRuntime.AppDomainAppPath;
            string[] segments = path.Substring(appPath.Length + 1).Split('/');
            if (segments[segments.Length - 1].Length == 0)
            {
                // A request of a folder is one of its default document where it has one.
                segments[segments.Length - 1] = "Default.aspx";
            }
            for (int i = 0; i < segments.Length && Directory.Exists(physical); i++)
            {
                string exact = Path.Combine(physical, segments[i]);
                if (!File.Exists(exact) && !Directory.Exists(exact))
                {
                    foreach (string entry in Directory.GetFileSystemEntries(physical))
                    {
                        if (string.Equals(Path.GetFileName(entry), segments[i], StringComparison.OrdinalIgnoreCase))
                        {
                            segments[i] = Path.GetFileName(entry);
                            break;
                        }
                    }
                }
                physical = Path.Combine(physical, segments[i]);
            }
            // A path with no file behind it, such as a folder that has no Default.aspx, is handed
            // on exactly as it came, without the Default.aspx added.
            return File.Exists(physical) ? appPath + "/" + string.Join("/", segments) : path;
        }

        public override string GetKnownRequestHeader(int index)
        {
            return _context.Request.Headers[GetKnownRequestHeaderName(index)];
        }

        public override string GetUnknownRequestHeader(string name)
        {
            return _context.Request.Headers[name];
        }

        public override string[][] GetUnknownRequestHeaders()
        {
            var headers = new System.Collections.Generic.List<string[]>();
            foreach (string name in _context.Request.Headers.AllKeys)
            {
                if (GetKnownRequestHeaderIndex(name) < 0)
                {
                    headers.Add(new[] { name, _context.Request.Headers[name] });
                }
            }
            return headers.ToArray();
        }

        public override byte[] GetPreloadedEntityBody()
        {
            return _entity;
        }

        public override bool IsEntireEntityBodyIsPreloaded()
        {
            return true;
        }

        public override int ReadEntityBody(byte[] buffer, int size)
        {
            return 0;
        }

        public override void SendStatus(int statusCode, string statusDescription)
        {
            _context.Response.StatusCode = statusCode;
            _context.Response.StatusDescription = statusDescription;
        }

        public override void SendKnownResponseHeader(int index, string value)
        {
            SendUnknownResponseHeader(GetKnownResponseHeaderName(index), value);
        }

        public override void SendUnknownResponseHeader(string name, string value)
        {
            switch (name.ToLowerInvariant())
            {
                case "content-length":
                case "transfer-encoding":
                case "connection":
                case "keep-alive":
                    // The listener writes these itself.
                    return;
                case "content-type":
                    _context.Response.ContentType = value;
                    return;
                case "location":
                    _context.Response.RedirectLocation = value;
                    return;
                default:
                    _context.Response.Headers.Add(name, value);
                    return;
            }
        }

        public override void SendResponseFromMemory(byte[] data, int length)
        {
            _body.Write(data, 0, length);
        }

        public override void SendResponseFromFile(string filename, long offset, long length)
        {
            using (FileStream file = File.OpenRead(filename))
            {
                Copy(file, offset, length);
            }
        }

        public override void SendResponseFromFile(IntPtr handle, long offset, long length)
        {
            using (FileStream file = new FileStream(new Microsoft.Win32.SafeHandles.SafeFileHandle(handle, false), FileAccess.Read))
            {
                Copy(file, offset, length);
            }
        }

        private void Copy(FileStream file, long offset, long length)
        {
            file.Seek(offset, SeekOrigin.Begin);
            byte[] buffer = new byte[length];
            int read = file.Read(buffer, 0, buffer.Length);
            _body.Write(buffer, 0, read);
        }

        /// <summary>
        /// Nothing is sent here: all output waits in the buffer until EndOfRequest, unlike a real
        /// web server, which sends flushed output to the client at once.
        /// </summary>
        public override void FlushResponse(bool finalFlush)
        {
        }

        public override void EndOfRequest()
        {
            try
            {
                _context.Response.ContentLength64 = _body.Length;
                _body.Position = 0;
                _body.CopyTo(_context.Response.OutputStream);
                _context.Response.Close();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
            }
        }
    }
}
