/*
 * Stand-in for the vendor's update web service (Checker.asmx, SOAP 1.1, namespace
 * http://bravebex.biz/auto-updater/). It listens on 127.0.0.1 and answers GetServerProducts: for
 * each product the client sends (Id, CLSID) it looks the product up in a versions file and returns
 * the version on the server, the licence (upgrade) date and the ignore-notifications flag. Products
 * missing from the file are left out of the answer. The file is read again for every request.
 *
 * Versions file, one product per line, fields separated by blanks, '#' starts a comment:
 *   <id> <major.minor.build> <upgrade date yyyy-MM-dd, or -> <ignore notifications true|false> [<CLSID>]
 * A line with a CLSID applies only to the client that sends that CLSID and wins over the line
 * without one.
 *
 * Usage: UpdateServer.exe <versions file> [<prefix, default http://127.0.0.1:51150/>]
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;

namespace UpdateServer
{
    public class Server : IDisposable
    {
        const string Ns = "http://bravebex.biz/auto-updater/";
        const string SoapNs = "http://schemas.xmlsoap.org/soap/envelope/";

        readonly HttpListener listener = new HttpListener();
        readonly string versionsFile;

        public Server(string prefix, string versionsFile)
        {
            this.versionsFile = versionsFile;
            listener.Prefixes.Add(prefix);
        }

        public void Start()
        {
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            listener.Close();
        }

        static void Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: UpdateServer.exe <versions file> [prefix]");
                Environment.Exit(2);
            }
            string prefix = args.Length > 1 ? args[1] : "http://127.0.0.1:51150/";
            using (var server = new Server(prefix, args[0]))
            {
                server.Start();
                Console.WriteLine("Update server listening on " + prefix);
                Thread.Sleep(Timeout.Infinite);
            }
        }

        void Serve()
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
                catch (Exception ex)
                {
                    try
                    {
                        Reply(context, 500, Fault(ex.Message));
                    }
                    catch (Exception)
                    {
                        // The client has gone: this request ends here, the next one is served.
                        context.Response.Abort();
                    }
                }
            }
        }

        void Handle(HttpListenerContext context)
        {
            string action = (context.Request.Headers["SOAPAction"] ?? "").Trim('"');
            if (context.Request.HttpMethod != "POST" || action != Ns + "GetServerProducts")
            {
                Reply(context, 500, Fault("Operation not served: " + action));
                return;
            }
            var request = new XmlDocument();
            request.Load(context.Request.InputStream);
            var names = new XmlNamespaceManager(request.NameTable);
            names.AddNamespace("c", Ns);

            List<string[]> rows = ReadVersions();
            var body = new StringBuilder();
            using (XmlWriter w = XmlWriter.Create(body, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                w.WriteStartElement("soap", "Envelope", SoapNs);
                w.WriteStartElement("soap", "Body", SoapNs);
                w.WriteStartElement("GetServerProductsResponse", Ns);
                w.WriteStartElement("GetServerProductsResult", Ns);
                w.WriteStartElement("InstalledProducts", Ns);
                foreach (XmlElement sent in request.SelectNodes("//c:GetServerProducts/c:products/c:ServerProductSend", names))
                {
                    string id = sent["Id", Ns]?.InnerText.Trim();
                    string clsid = sent["CLSID", Ns]?.InnerText.Trim() ?? "";
                    string[] row = Find(rows, id, clsid);
                    if (row == null)
                    {
                        continue;
                    }
                    var version = new Version(row[1]);
                    w.WriteStartElement("ServerProductInfo", Ns);
                    w.WriteElementString("Id", Ns, row[0]);
                    w.WriteElementString("IgnoreNofications", Ns, bool.Parse(row[3]) ? "true" : "false");
                    DateTime upgrade = row[2] == "-" ? DateTime.MinValue : DateTime.ParseExact(row[2], "yyyy-MM-dd", CultureInfo.InvariantCulture);
                    w.WriteElementString("UpgradeDate", Ns, upgrade.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture));
                    w.WriteStartElement("VersionOnServer", Ns);
                    w.WriteElementString("Major", Ns, version.Major.ToString(CultureInfo.InvariantCulture));
                    w.WriteElementString("Minor", Ns, version.Minor.ToString(CultureInfo.InvariantCulture));
                    w.WriteElementString("Build", Ns, version.Build.ToString(CultureInfo.InvariantCulture));
                    w.WriteEndElement();
                    w.WriteEndElement();
                }
                w.WriteEndDocument();
            }
            Reply(context, 200, body.ToString());
        }

        /// <summary>The row for this client's CLSID if there is one, else the row without a CLSID.</summary>
        static string[] Find(List<string[]> rows, string id, string clsid)
        {
            string[] general = null;
            foreach (string[] row in rows)
            {
                if (row[0] != id)
                {
                    continue;
                }
                if (row.Length > 4 && Guid.TryParse(row[4], out Guid own) && Guid.TryParse(clsid, out Guid sent) && own == sent)
                {
                    return row;
                }
                if (row.Length == 4 && general == null)
                {
                    general = row;
                }
            }
            return general;
        }

        List<string[]> ReadVersions()
        {
            var rows = new List<string[]>();
            foreach (string line in File.ReadAllLines(versionsFile))
            {
                string text = line.Split('#')[0].Trim();
                if (text.Length > 0)
                {
                    string[] row = text.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    if (row.Length < 4)
                    {
                        throw new FormatException("Bad versions line: " + line);
                    }
                    rows.Add(row);
                }
            }
            return rows;
        }

        static string Fault(string message)
        {
            return "<soap:Envelope xmlns:soap=\"" + SoapNs + "\"><soap:Body><soap:Fault><faultcode>soap:Server</faultcode><faultstring>"
                   + System.Security.SecurityElement.Escape(message) + "</faultstring></soap:Fault></soap:Body></soap:Envelope>";
        }

        static void Reply(HttpListenerContext context, int status, string xml)
        {
            byte[] data = Encoding.UTF8.GetBytes(xml);
            context.Response.StatusCode = status;
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.ContentLength64 = data.Length;
            context.Response.OutputStream.Write(data, 0, data.Length);
            context.Response.Close();
        }
    }
}
