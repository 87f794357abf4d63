/*
 * Serves an ASP.NET application in-process. Start creates an application domain over the folder,
 * gets back a cross-domain proxy to a Host living in it, and opens an HttpListener on 127.0.0.1. A
 * background thread accepts each connection and queues it to the thread pool. There Serve flattens
 * the request and calls Process inside the application's domain. Process wraps the request in a
 * WorkerRequest, runs it through HttpRuntime and blocks until the request ends, then hands status,
 * headers and the buffered body back for Serve to write to the listener response. Headers cross in
 * both directions as flat string arrays, with each name followed by its value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Web;
using System.Web.Hosting;

namespace EVMETOR.ESHOP5.Web
{
    /// <summary>
    /// Serves the ASP.NET application of this folder on 127.0.0.1 (Debian's xsp4 does not start on this Mono):
    /// an application host over the folder, and an HttpListener that hands each request into HttpRuntime.ProcessRequest.
    /// Usage: EVMETOR.ESHOP5.Web.exe [port] [application folder]
    /// </summary>
    public class Host : MarshalByRefObject
    {
        public static int Main(string[] args)
        {
            // The port defaults to 8080; a non-numeric first argument makes int.Parse throw.
            int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
            // With no folder argument this is the parent of the executable's folder: a
            // BaseDirectory of /srv/app/bin/ is trimmed to /srv/app/bin, whose directory is
            // /srv/app, the folder that holds bin/.
            string dir = args.Length > 1 ? args[1] : Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\'));
            using (var server = Start(dir, port))
            {
                Console.WriteLine("Serving {0} on http://127.0.0.1:{1}/", dir, port);
                // Keeps the process alive, since the listener thread is a background thread and
                // would not do so itself.
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }

        /// <summary>Starts the application of <paramref name="appDir"/> (the folder holding Web.config and bin/) on 127.0.0.1:port.</summary>
        public static Server Start(string appDir, int port)
        {
            appDir = Path.GetFullPath(appDir);
            // The returned object is a proxy to a Host created in the new application domain,
            // rooted at "/". Host derives from MarshalByRefObject so that calls on it cross into
            // that domain.
            var host = (Host)ApplicationHost.CreateApplicationHost(typeof(Host), "/", appDir);
            var listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
            listener.Start();
            var server = new Server(listener, host);
            new Thread(server.Loop) { IsBackground = true, Name = "http" }.Start();
            return server;
        }

        /// <summary>
        /// A null lease makes the remote Host live for as long as the domain does, so the proxy
        /// held by Server does not expire while idle.
        /// </summary>
        public override object InitializeLifetimeService() { return null; }

        /// <summary>Runs one request inside the application's domain; returns status, headers and body.</summary>
        public byte[] Process(string verb, string rawUrl, string[] headers, byte[] body, string remote, out int status, out string[] responseHeaders)
        {
            var wr = new WorkerRequest(verb, rawUrl, headers, body, remote);
            HttpRuntime.ProcessRequest(wr);
            // ProcessRequest can return before the request has finished. Waiting until
            // EndOfRequest sets Done ensures the status, headers and body are complete before they
            // are copied out.
            wr.Done.WaitOne();
            status = wr.Status;
            responseHeaders = wr.ResponseHeaders.ToArray();
            return wr.Body.ToArray();
        }

        public sealed class Server : IDisposable
        {
            private readonly HttpListener _listener;
            private readonly Host _host;

            internal Server(HttpListener listener, Host host) { _listener = listener; _host = host; }

            internal void Loop()
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext ctx;
                    // GetContext throws once Dispose closes the listener, and the loop then ends.
                    try { ctx = _listener.GetContext(); }
                    catch (Exception) { return; }
                    // Each request is served on a pool thread so that a slow request does not hold
                    // up accepting the next one. ctx is declared inside the loop, so each lambda
                    // captures its own context.
                    ThreadPool.QueueUserWorkItem(_ => Serve(ctx));
                }
            }

            private void Serve(HttpListenerContext ctx)
            {
                try
                {
                    var req = ctx.Request;
                    var headers = new List<string>();
                    // Each name goes in once, followed by its value, in the order the listener
                    // reports them.
                    foreach (string key in req.Headers.AllKeys)
                    {
                        headers.Add(key);
                        headers.Add(req.Headers[key]);
                    }
                    var body = new MemoryStream();
                    // The whole body is buffered in memory before it is passed across the domain
                    // boundary.
                    if (req.HasEntityBody) req.InputStream.CopyTo(body);
                    int status;
                    string[] respHeaders;
                    byte[] resp = _host.Process(req.HttpMethod, req.RawUrl, headers.ToArray(), body.ToArray(),
                        req.RemoteEndPoint.Address.ToString(), out status, out respHeaders);
                    ctx.Response.StatusCode = status;
                    for (int i = 0; i + 1 < respHeaders.Length; i += 2)
                    {
                        // Content-Length is dropped here because it is set from the actual body
                        // length below. Content-Type has to go through its property rather than
                        // AddHeader.
                        if (string.Equals(respHeaders[i], "Content-Length", StringComparison.OrdinalIgnoreCase)) continue;
                        if (string.Equals(respHeaders[i], "Content-Type", StringComparison.OrdinalIgnoreCase)) ctx.Response.ContentType = respHeaders[i + 1];
                        else ctx.Response.AddHeader(respHeaders[i], respHeaders[i + 1]);
                    }
                    ctx.Response.ContentLength64 = resp.Length;
                    ctx.Response.OutputStream.Write(resp, 0, resp.Length);
                }
                catch (Exception ex)
                {
                    // Once the output has started, changing the status can throw; the inner catch
                    // stops that from escaping the pool thread.
                    try
                    {
                        ctx.Response.StatusCode = 500;
                        var b = System.Text.Encoding.UTF8.GetBytes(ex.Message);
                        ctx.Response.OutputStream.Write(b, 0, b.Length);
                    }
                    catch (Exception) { }
                }
                finally
                {
                    // The response is always closed, on success or failure, so that the client
                    // receives the end of the reply.
                    try { ctx.Response.Close(); } catch (Exception) { }
                }
            }

            public void Dispose()
            {
                _listener.Close();
            }
        }

        /// <summary>The request as ASP.NET sees it: verb, path, query, headers and body; the answer is collected in memory.</summary>
        private sealed class WorkerRequest : HttpWorkerRequest
        {
            private readonly string _verb, _path, _query, _remote;
            private readonly string[] _headers;
            private readonly byte[] _body;
            internal readonly ManualResetEvent Done = new ManualResetEvent(false);
            internal readonly MemoryStream Body = new MemoryStream();
            internal readonly List<string> ResponseHeaders = new List<string>();
            /// <summary>
            /// Stays at 200 if the application never calls SendStatus.
            /// </summary>
            internal int Status = 200;

            internal WorkerRequest(string verb, string rawUrl, string[] headers, byte[] body, string remote)
            {
                _verb = verb;
                // Splits the URL at the first '?': "/a/b?x=1" gives path "/a/b" and query "x=1"; a
                // URL with no '?' gives an empty query.
                int q = rawUrl.IndexOf('?');
                _path = q < 0 ? rawUrl : rawUrl.Substring(0, q);
                _query = q < 0 ? "" : rawUrl.Substring(q + 1);
                _headers = headers;
                _body = body;
                _remote = remote;
            }

            private string Header(string name)
            {
                // Walks the name/value pairs, matching names case-insensitively; the first match
                // wins, and an absent header yields null.
                for (int i = 0; i + 1 < _headers.Length; i += 2)
                    if (string.Equals(_headers[i], name, StringComparison.OrdinalIgnoreCase)) return _headers[i + 1];
                return null;
            }

            public override string GetUriPath() { return _path; }
            public override string GetQueryString() { return _query; }
            public override string GetRawUrl() { return _query.Length == 0 ? _path : _path + "?" + _query; }
            public override string GetHttpVerbName() { return _verb; }
            public override string GetHttpVersion() { return "HTTP/1.1"; }
            public override string GetRemoteAddress() { return _remote; }
            public override int GetRemotePort() { return 0; }
            public override string GetLocalAddress() { return "127.0.0.1"; }
            /// <summary>
            /// Reports port 80 whatever port the listener was started on.
            /// </summary>
            public override int GetLocalPort() { return 80; }
            public override string GetServerName() { return "127.0.0.1"; }
            public override string GetFilePath() { return _path; }
            /// <summary>
            /// An empty PathInfo means the whole path is treated as the file path.
            /// </summary>
            public override string GetPathInfo() { return ""; }
            public override string GetAppPath() { return HttpRuntime.AppDomainAppVirtualPath; }
            public override string GetAppPathTranslated() { return HttpRuntime.AppDomainAppPath; }
            public override string GetFilePathTranslated() { return MapPath(_path); }

            public override string MapPath(string virtualPath)
            {
                string app = HttpRuntime.AppDomainAppPath;
                // "~/x/y" becomes "x/y" under the application root. The leading '/' and '~' are
                // stripped so that Path.Combine does not treat the path as rooted and drop the
                // application folder.
                string rel = (virtualPath ?? "").TrimStart('/', '~').Replace('/', Path.DirectorySeparatorChar);
                return Path.Combine(app, rel);
            }

            public override string GetKnownRequestHeader(int index)
            {
                return Header(GetKnownRequestHeaderName(index));
            }

            public override string GetUnknownRequestHeader(string name) { return Header(name); }

            public override string[][] GetUnknownRequestHeaders()
            {
                var list = new List<string[]>();
                for (int i = 0; i + 1 < _headers.Length; i += 2)
                    if (GetKnownRequestHeaderIndex(_headers[i]) < 0) list.Add(new[] { _headers[i], _headers[i + 1] });
                return list.ToArray();
            }

            public override byte[] GetPreloadedEntityBody() { return _body; }
            public override int GetPreloadedEntityBodyLength() { return _body.Length; }
            public override int GetTotalEntityBodyLength() { return _body.Length; }
            /// <summary>
            /// The whole body is reported as preloaded, so ReadEntityBody returning 0 simply means
            /// there is nothing more to read.
            /// </summary>
            public override bool IsEntireEntityBodyIsPreloaded() { return true; }
            public override int ReadEntityBody(byte[] buffer, int size) { return 0; }

            public override void SendStatus(int statusCode, string statusDescription) { Status = statusCode; }
            public override void SendKnownResponseHeader(int index, string value)
            {
                ResponseHeaders.Add(GetKnownResponseHeaderName(index));
                ResponseHeaders.Add(value);
            }
            public override void SendUnknownResponseHeader(string name, string value)
            {
                ResponseHeaders.Add(name);
                ResponseHeaders.Add(value);
            }
            public override void SendResponseFromMemory(byte[] data, int length) { Body.Write(data, 0, length); }
            public override void SendResponseFromFile(string filename, long offset, long length)
            {
                using (var f = File.OpenRead(filename))
                {
                    f.Seek(offset, SeekOrigin.Begin);
                    // A negative length means "to the end of the file": for a 1000-byte file at
                    // offset 200, the buffer holds 800 bytes. Only the n bytes actually read are
                    // written.
                    var buf = new byte[length < 0 ? f.Length - offset : length];
                    int n = f.Read(buf, 0, buf.Length);
                    Body.Write(buf, 0, n);
                }
            }
            public override void SendResponseFromFile(IntPtr handle, long offset, long length)
            {
                // Passing false leaves the handle open when the stream is disposed, because the
                // caller owns it.
                using (var f = new FileStream(new Microsoft.Win32.SafeHandles.SafeFileHandle(handle, false), FileAccess.Read))
                {
                    f.Seek(offset, SeekOrigin.Begin);
                    var buf = new byte[length < 0 ? f.Length - offset : length];
                    int n = f.Read(buf, 0, buf.Length);
                    Body.Write(buf, 0, n);
                }
            }
            /// <summary>
            /// Nothing is sent early; the body stays in memory until Process copies it out.
            /// </summary>
            public override void FlushResponse(bool finalFlush) { }
            /// <summary>
            /// Releases Process, which is waiting on Done.
            /// </summary>
            public override void EndOfRequest() { Done.Set(); }
        }
    }
}
