/*
 * Stand-in for Google's CardDAV server, for runs on this machine only: an HttpListener on 127.0.0.1
 * in front of a CardDAV server (radicale). A request with an access token the TokenEndpoint stand-in
 * issued goes on to that server as one user (basic authentication); any other gets 401.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace GoogleOAuth
{
	public sealed class BearerProxy : IDisposable
	{
		private readonly HttpListener m_listener = new HttpListener();
		private readonly string m_sTarget, m_sBasic;
		private readonly TokenEndpoint m_google;
		public readonly string URL;

		/// <summary>Forwards to target as user ("name:password") the requests with an access token of google.</summary>
		public BearerProxy(string target, TokenEndpoint google, string user)
		{
			m_sTarget = target.TrimEnd('/');
			m_google = google;
			m_sBasic = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user));
			TcpListener free = new TcpListener(IPAddress.Loopback, 0);
			free.Start();
			URL = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
			free.Stop();
			m_listener.Prefixes.Add(URL);
			m_listener.Start();
			m_listener.BeginGetContext(OnRequest, null);
		}

		private void OnRequest(IAsyncResult ar)
		{
			HttpListenerContext context;
			try { context = m_listener.EndGetContext(ar); m_listener.BeginGetContext(OnRequest, null); }
			catch (Exception) { return; }
			string auth = context.Request.Headers["Authorization"] ?? "";
			if (!auth.StartsWith("Bearer ") || !m_google.IsValidAccessToken(auth.Substring(7)))
			{
				context.Response.StatusCode = 401;
				context.Response.Close();
				return;
			}
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(m_sTarget + context.Request.RawUrl);
			request.Method = context.Request.HttpMethod;
			request.AllowAutoRedirect = false;
			request.Host = context.Request.Url.Authority;
			request.Headers["Authorization"] = m_sBasic;
			foreach (string name in new[] { "Depth", "If-Match", "If-None-Match" })
				if (context.Request.Headers[name] != null) request.Headers[name] = context.Request.Headers[name];
			byte[] body;
			using (MemoryStream ms = new MemoryStream()) { context.Request.InputStream.CopyTo(ms); body = ms.ToArray(); }
			if (body.Length > 0 || context.Request.ContentType != null)
			{
				request.ContentType = context.Request.ContentType;
				using (Stream s = request.GetRequestStream()) s.Write(body, 0, body.Length);
			}
			HttpWebResponse response;
			try { response = (HttpWebResponse)request.GetResponse(); }
			catch (WebException e) when (e.Response != null) { response = (HttpWebResponse)e.Response; }
			using (response)
			{
				context.Response.StatusCode = (int)response.StatusCode;
				foreach (string name in new[] { "ETag", "Location", "Content-Type" })
					if (response.Headers[name] != null) context.Response.Headers[name] = response.Headers[name];
				using (MemoryStream ms = new MemoryStream()) { response.GetResponseStream().CopyTo(ms); context.Response.OutputStream.Write(ms.ToArray(), 0, (int)ms.Length); }
				context.Response.Close();
			}
		}

		public void Dispose()
		{
			m_listener.Close();
		}
	}
}
