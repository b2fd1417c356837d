/*
 * Stand-in for the vendor's message service and its download host, run in-process on 127.0.0.1
 * at a free port, or at a prefix given. It serves one folder:
 *   messages.json  - a JSON array of messages as the service sends them (Id, ProductId, Title,
 *                    Link, IsPublished, PublishDate, Date, ExpirationDate); a Link that names a
 *                    subfolder of the folder is answered with this server's address of its zip;
 *   <subfolder>/   - the content of one message (HTML page, info.xml, images).
 * POST /messages/lfu takes {RowVersion, Products[{Guid, ProductId, Version, Language}]} and answers
 * {RowVersion, Messages}: the messages for the products asked for that come after RowVersion, the
 * row version of a message being its position in messages.json (from 1). GET /files/<name>.zip
 * answers the subfolder zipped. A folder it cannot read gives 500.
 *
 * Usage: NotificationsServer.exe <folder> [<prefix, default http://127.0.0.1:51151/>]
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Ionic.Zip;
using Newtonsoft.Json.Linq;

namespace NotificationsServer
{
    public class MessageService : IDisposable
    {
        private readonly string folder;
        private readonly HttpListener listener = new HttpListener();
        private readonly Thread thread;

        public MessageService(string folder, string prefix = null)
        {
            this.folder = folder;
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            BaseUrl = prefix ?? $"http://127.0.0.1:{port}/";
            listener.Prefixes.Add(BaseUrl);
            listener.Start();
            thread = new Thread(Serve) { IsBackground = true };
            thread.Start();
        }

        public string BaseUrl { get; }

        /// <summary>Address of the message service, as the client posts to it.</summary>
        public string MessagesUrl => BaseUrl + "messages/lfu";

        static void Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: NotificationsServer.exe <folder> [prefix]");
                Environment.Exit(2);
            }
            using (var service = new MessageService(args[0], args.Length > 1 ? args[1] : "http://127.0.0.1:51151/"))
            {
                Console.WriteLine("Message service listening on " + service.MessagesUrl);
                Thread.Sleep(Timeout.Infinite);
            }
        }

        /// <summary>True for the name of a subfolder of the folder; an empty or path-like name names none.</summary>
        private bool IsMessageFolder(string name)
        {
            return !string.IsNullOrEmpty(name) && name.IndexOfAny(new[] { '/', '\\' }) < 0 && name.Trim('.').Length > 0
                   && Directory.Exists(Path.Combine(folder, name));
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    Handle(context);
                }
                catch (Exception e)
                {
                    try
                    {
                        Send(context.Response, 500, "text/plain", Encoding.UTF8.GetBytes(e.Message));
                    }
                    catch (Exception)
                    {
                        // The client has gone: this request ends here, the next one is served.
                        context.Response.Abort();
                    }
                }
            }
        }

        private void Handle(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath;
            if (context.Request.HttpMethod == "POST" && path == "/messages/lfu")
            {
                string body;
                using (var reader = new StreamReader(context.Request.InputStream))
                {
                    body = reader.ReadToEnd();
                }
                Send(context.Response, 200, "application/json", Encoding.UTF8.GetBytes(Answer(JObject.Parse(body)).ToString()));
                return;
            }
            string name = Path.GetFileNameWithoutExtension(path);
            string dir = Path.Combine(folder, name);
            if (context.Request.HttpMethod == "GET" && path == "/files/" + name + ".zip" && IsMessageFolder(name))
            {
                using (var zip = new ZipFile())
                using (var data = new MemoryStream())
                {
                    zip.AddDirectory(dir);
                    zip.Save(data);
                    Send(context.Response, 200, "application/zip", data.ToArray());
                }
                return;
            }
            Send(context.Response, 404, "text/plain", Encoding.UTF8.GetBytes("Not found"));
        }

        private JObject Answer(JObject request)
        {
            JArray all = JArray.Parse(File.ReadAllText(Path.Combine(folder, "messages.json")));
            int rowVersion = (int?)request["RowVersion"] ?? 0;
            var productIds = new HashSet<int>();
            foreach (JToken product in (JArray)request["Products"] ?? new JArray())
            {
                productIds.Add((int)product["ProductId"]);
            }
            var messages = new JArray();
            for (int i = rowVersion; i < all.Count; i++)
            {
                var message = (JObject)all[i].DeepClone();
                if (!productIds.Contains((int)message["ProductId"]))
                {
                    continue;
                }
                string link = (string)message["Link"];
                if (IsMessageFolder(link))
                {
                    message["Link"] = BaseUrl + "files/" + link + ".zip";
                }
                messages.Add(message);
            }
            return new JObject { ["RowVersion"] = all.Count, ["Messages"] = messages };
        }

        private static void Send(HttpListenerResponse response, int status, string contentType, byte[] data)
        {
            response.StatusCode = status;
            response.ContentType = contentType;
            response.ContentLength64 = data.Length;
            response.OutputStream.Write(data, 0, data.Length);
            response.Close();
        }

        public void Dispose()
        {
            listener.Close();
            thread.Join(2000);
        }
    }
}
