// Stand-ins for the outside servers the program calls, each on 127.0.0.1:
//   licence server (软加密2.0)  :15150  POST /check/lsv2           always refuses
//   SMS gateways               :18091  /jxt /jn /ssdj /kyt        records each message
//   WeChat micro-store API     :18092  /OperAtion/{C|T}?operation= keeps the award data
// Arguments: [--licence-port N] [--sms-port N] [--store-port N] [--des-key KEY]
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace OutsideServers
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            var options = new Dictionary<string, string>
            {
                ["--licence-port"] = "15150",
                ["--sms-port"] = "18091",
                ["--store-port"] = "18092",
                ["--des-key"] = "YOUR_DES_KEY"
            };
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (!options.ContainsKey(args[i]))
                    throw new ArgumentException("unknown option " + args[i]);
                options[args[i]] = args[i + 1];
            }

            var servers = new Dictionary<int, Func<HttpListenerContext, string, Reply>>
            {
                [int.Parse(options["--licence-port"])] = LicenceServer.Handle,
                [int.Parse(options["--sms-port"])] = new SmsGateway().Handle,
                [int.Parse(options["--store-port"])] = new MicroStore(options["--des-key"]).Handle
            };
            var tasks = new List<Task>();
            foreach (var server in servers)
            {
                var listener = new HttpListener();
                listener.Prefixes.Add("http://127.0.0.1:" + server.Key + "/");
                listener.Start();
                Console.WriteLine("listening on 127.0.0.1:" + server.Key);
                tasks.Add(Serve(listener, server.Value));
            }
            Task.WaitAll(tasks.ToArray());
        }

        private static async Task Serve(HttpListener listener, Func<HttpListenerContext, string, Reply> handle)
        {
            while (true)
            {
                HttpListenerContext context = await listener.GetContextAsync();
                Reply reply;
                try
                {
                    // The body is always read, so a kept-alive connection stays in step.
                    string body;
                    using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                        body = reader.ReadToEnd();
                    reply = handle(context, body);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                    reply = new Reply(500, "text/plain", ex.Message);
                }
                Console.WriteLine("{0} {1} {2} -> {3}", DateTime.Now.ToString("HH:mm:ss"), context.Request.HttpMethod, context.Request.RawUrl, reply.Status);
                byte[] bytes = reply.Encoding.GetBytes(reply.Body);
                context.Response.StatusCode = reply.Status;
                // Chunked, not Content-Length: Mono's HttpWebRequest frees its connection (two per
                // host) only at the end of a chunked body, and the program leaves some answers unclosed.
                context.Response.SendChunked = true;
                context.Response.KeepAlive = false;
                context.Response.ContentType = reply.ContentType + "; charset=" + reply.Encoding.WebName;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }
    }

    public class Reply
    {
        public Reply(int status, string contentType, string body, Encoding encoding = null)
        {
            Status = status;
            ContentType = contentType;
            Body = body;
            Encoding = encoding ?? Encoding.UTF8;
        }

        public int Status { get; }
        public string ContentType { get; }
        public string Body { get; }
        public Encoding Encoding { get; }
    }
}
