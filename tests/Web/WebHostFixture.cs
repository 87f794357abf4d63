/*
 * Starts the web application from the nearest "web" folder holding Web.config above the test
 * output directory, on a loopback port that the operating system reported free, and shares that
 * one server with every test in the "web" collection. Post sends a JSON body with optional
 * operator and branch headers and blocks until the reply arrives. Dispose stops the server and
 * then the client.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using EVMETOR.ESHOP5.Web;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.Web
{
    /// <summary>The program as its start serves it: web/ under the application host, on a free port of 127.0.0.1.</summary>
    public sealed class WebHostFixture : IDisposable
    {
        private readonly Host.Server _server;
        private readonly HttpClient _client = new HttpClient();
        public string BaseUrl { get; }

        public WebHostFixture()
        {
            // Binding to port 0 makes the operating system choose a free port; the listener is
            // stopped at once so that Host.Start can bind that port itself.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // Climbs one directory per pass, trimming a trailing slash first so GetDirectoryName
            // goes up a level instead of only dropping the slash.
            string webDir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(webDir, "web", "Web.config"))) webDir = Path.GetDirectoryName(webDir.TrimEnd('/'));
            webDir = Path.Combine(webDir, "web");
            _server = Host.Start(webDir, port);
            BaseUrl = "http://127.0.0.1:" + port + "/";
        }

        /// <summary>POSTs a JSON body to api/module/service/method as the given operator and login branch; returns the status and the answer.</summary>
        public HttpStatusCode Post(string path, string json, out string answer, string operId = null, string branchNo = null)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, BaseUrl + path) { Content = new StringContent(json, Encoding.UTF8, "application/json") };
            if (operId != null) request.Headers.Add("X-Oper-Id", operId);
            if (branchNo != null) request.Headers.Add("X-Branch-No", branchNo);
            // Blocks on the async calls, so each Post returns only after the whole answer body has
            // been read.
            var resp = _client.SendAsync(request).Result;
            answer = resp.Content.ReadAsStringAsync().Result;
            return resp.StatusCode;
        }

        public void Dispose()
        {
            _server.Dispose();
            _client.Dispose();
        }
    }

    /// <summary>
    /// Test classes marked [Collection("web")] get this single fixture, so one server is started
    /// for all of them and disposed after the last one.
    /// </summary>
    [CollectionDefinition("web")]
    public class WebCollection : ICollectionFixture<WebHostFixture> { }
}
