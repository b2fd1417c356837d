/*
 * HTTP and WebDAV transport behind the CardDAV objects: it sends one request at a time with the
 * session's user agent and the Basic or Bearer authorization of the DavAuth object, follows
 * redirects, calls the caller's wait callback while the response is pending and turns failures
 * into the COM HRESULTs the callers read: 0x8019xxxx carries an HTTP status, 0x800704D3 an abort.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Threading;
using System.Xml;

namespace CardDav4Team
{
	internal sealed class DavClient
	{
		internal const string NsDav = "DAV:";
		internal const string NsCard = "urn:ietf:params:xml:ns:carddav";
		internal const string XmlHead = "<?xml version=\"1.0\" encoding=\"utf-8\"?>";
		internal const string NsDecl = " xmlns:d=\"DAV:\" xmlns:c=\"urn:ietf:params:xml:ns:carddav\" xmlns:D=\"DAV:\" xmlns:C=\"urn:ietf:params:xml:ns:carddav\"";
		internal const int E_CANNOT_CONNECT = unchecked((int)0x80072EFD);

		internal readonly SessionClass Session;
		internal readonly string ServerURL;
		internal IDavAuth Auth;
		internal IDavRequestProgress RequestProgress;
		/// <summary>Called while a response is awaited; the progress callbacks' OnWaitResponse.</summary>
		internal Action OnWait;
		private volatile bool m_bAbort;
		private volatile HttpWebRequest m_request;

		internal DavClient(SessionClass session, string serverURL, IDavAuth auth)
		{
			Session = session;
			ServerURL = serverURL;
			Auth = auth;
		}

		internal sealed class Response
		{
			public int Status;
			public string Url;
			public WebHeaderCollection Headers;
			public byte[] Body;
			public string Text { get { return Encoding.UTF8.GetString(Body); } }
		}

		/// <summary>One entry of a 207 multistatus: href, status and the properties found (status 2xx).</summary>
		internal sealed class Item
		{
			public string Href;
			public int Status = 200;
			public readonly Dictionary<string, XmlElement> Props = new Dictionary<string, XmlElement>();
			public XmlElement Prop(string ns, string name)
			{
				XmlElement el;
				return Props.TryGetValue(ns + name, out el) ? el : null;
			}
			public string PropText(string ns, string name)
			{
				XmlElement el = Prop(ns, name);
				return el == null ? null : el.InnerText;
			}
			public string PropHref(string ns, string name)
			{
				XmlElement el = Prop(ns, name);
				XmlNodeList hrefs = el == null ? null : el.GetElementsByTagName("href", NsDav);
				return hrefs == null || hrefs.Count == 0 ? null : hrefs[0].InnerText.Trim();
			}
		}

		internal void Abort()
		{
			m_bAbort = true;
			HttpWebRequest request = m_request;
			if (request != null) request.Abort();
		}

		internal void ResetAbort()
		{
			m_bAbort = false;
		}

		internal static COMException Aborted()
		{
			return new COMException("The request was aborted.", (int)ECardDavErrors.errRequestAborted);
		}

		internal static COMException HttpError(int status, string text)
		{
			return new COMException("HTTP " + status + " " + text, unchecked((int)0x80190000) | status);
		}

		internal static bool IsFatal(COMException ex)
		{
			return ex.ErrorCode == (int)ECardDavErrors.errRequestAborted || ex.ErrorCode == (int)ECardDavErrors.errStatusDenied
				|| ex.ErrorCode == (int)ECardDavErrors.errStatusForbidden || ex.ErrorCode == E_CANNOT_CONNECT;
		}

		private void Wait(HttpWebRequest request)
		{
			if (OnWait != null) OnWait();
			if (RequestProgress != null) RequestProgress.OnWait();
			if (m_bAbort)
			{
				m_bAbort = false;
				request.Abort();
				throw Aborted();
			}
		}

		private string Authorization()
		{
			GoogleOAuth2TokenClass token = Auth as GoogleOAuth2TokenClass;
			if (token != null) return string.IsNullOrEmpty(token.m_sAccessToken) ? null : "Bearer " + token.m_sAccessToken;
			DavAuthClass basic = Auth as DavAuthClass;
			if (basic != null && !string.IsNullOrEmpty(basic.m_sUser))
				return "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(basic.m_sUser + ":" + basic.m_sPassword));
			return null;
		}

		/// <summary>Sends a request and returns the response whatever its status; redirects are followed.</summary>
		internal Response Send(string method, string url, byte[] data = null, string contentType = null, string depth = null, string header = null, string headerValue = null)
		{
			for (int cRedirects = 0; ; cRedirects++)
			{
				HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
				request.Method = method;
				request.AllowAutoRedirect = false;
				request.ServicePoint.Expect100Continue = false;
				if (Session != null && !string.IsNullOrEmpty(Session.m_sUserAgent)) request.UserAgent = Session.m_sUserAgent;
				string sAuth = Authorization();
				if (sAuth != null) request.Headers[HttpRequestHeader.Authorization] = sAuth;
				if (depth != null) request.Headers["Depth"] = depth;
				if (header != null) request.Headers[header] = headerValue;
				Response response = new Response { Url = url };
				// the wait below blocks this thread: completions must not be posted to its (UI) synchronization context
				SynchronizationContext context = SynchronizationContext.Current;
				SynchronizationContext.SetSynchronizationContext(null);
				try
				{
					m_request = request;
					Wait(request);
					if (data != null)
					{
						request.ContentType = contentType;
						request.ContentLength = data.Length;
						using (Stream stream = request.GetRequestStream()) stream.Write(data, 0, data.Length);
					}
					IAsyncResult ar = request.BeginGetResponse(null, null);
					while (!ar.AsyncWaitHandle.WaitOne(100)) Wait(request);
					Wait(request);
					HttpWebResponse webResponse;
					try
					{
						webResponse = (HttpWebResponse)request.EndGetResponse(ar);
					}
					catch (WebException ex) when (ex.Response is HttpWebResponse)
					{
						webResponse = (HttpWebResponse)ex.Response;
					}
					using (webResponse)
					using (Stream stream = webResponse.GetResponseStream())
					using (MemoryStream body = new MemoryStream())
					{
						response.Status = (int)webResponse.StatusCode;
						response.Headers = webResponse.Headers;
						if (RequestProgress != null) RequestProgress.OnResponseStart(response.Status, webResponse.ContentType);
						stream.CopyTo(body);
						response.Body = body.ToArray();
					}
				}
				catch (WebException ex)
				{
					if (m_bAbort) { m_bAbort = false; throw Aborted(); }
					if (RequestProgress != null) RequestProgress.OnError(E_CANNOT_CONNECT, ex.Message);
					throw new COMException(ex.Message, E_CANNOT_CONNECT);
				}
				finally
				{
					m_request = null;
					SynchronizationContext.SetSynchronizationContext(context);
				}
				if (RequestProgress != null)
				{
					IntPtr pData = SessionClass.ToSafeArray(response.Body);
					try { RequestProgress.OnResponseDataAvailable(pData); }
					finally { Marshal.FreeHGlobal(pData); }
					RequestProgress.OnResponseFinished();
				}
				string location = response.Headers["Location"];
				if (response.Status >= 300 && response.Status < 400 && response.Status != 304 && !string.IsNullOrEmpty(location) && cRedirects < 5)
				{
					url = new Uri(new Uri(url), location).AbsoluteUri;
					continue;
				}
				return response;
			}
		}

		/// <summary>Sends a request and throws the HTTP status as an HRESULT unless it is 2xx.</summary>
		internal Response Check(string method, string url, byte[] data = null, string contentType = null, string depth = null, string header = null, string headerValue = null)
		{
			Response response = Send(method, url, data, contentType, depth, header, headerValue);
			if (response.Status < 200 || response.Status >= 300) throw Fail(response);
			return response;
		}

		internal COMException Fail(Response response)
		{
			COMException ex = HttpError(response.Status, response.Url);
			if (RequestProgress != null) RequestProgress.OnError(ex.ErrorCode, ex.Message);
			return ex;
		}

		/// <summary>Sends a WebDAV XML request (PROPFIND, REPORT) and parses the multistatus answer.</summary>
		internal List<Item> Xml(string method, string url, string depth, string body, out Response response)
		{
			response = Check(method, url, Encoding.UTF8.GetBytes(XmlHead + body), "application/xml; charset=utf-8", depth);
			return Parse(response.Body);
		}

		internal List<Item> Xml(string method, string url, string depth, string body)
		{
			Response response;
			return Xml(method, url, depth, body, out response);
		}

		internal static string Propfind(string props)
		{
			return "<d:propfind" + NsDecl + "><d:prop>" + props + "</d:prop></d:propfind>";
		}

		internal static string Escape(string text)
		{
			return SecurityElement.Escape(text ?? "");
		}

		internal static int ParseStatus(string status)
		{
			string[] parts = (status ?? "").Trim().Split(' ');
			int code;
			return parts.Length > 1 && int.TryParse(parts[1], out code) ? code : 0;
		}

		internal static List<Item> Parse(byte[] body)
		{
			List<Item> items = new List<Item>();
			if (body == null || body.Length == 0) return items;
			XmlDocument doc = new XmlDocument { XmlResolver = null };
			using (MemoryStream stream = new MemoryStream(body)) doc.Load(stream);
			foreach (XmlElement response in doc.GetElementsByTagName("response", NsDav))
			{
				Item item = new Item();
				foreach (XmlNode node in response.ChildNodes)
				{
					XmlElement el = node as XmlElement;
					if (el == null || el.NamespaceURI != NsDav) continue;
					if (el.LocalName == "href") item.Href = el.InnerText.Trim();
					else if (el.LocalName == "status") item.Status = ParseStatus(el.InnerText);
					else if (el.LocalName == "propstat")
					{
						XmlNodeList status = el.GetElementsByTagName("status", NsDav);
						int code = status.Count > 0 ? ParseStatus(status[0].InnerText) : 200;
						if (code < 200 || code >= 300) continue;
						foreach (XmlNode prop in el.GetElementsByTagName("prop", NsDav))
							foreach (XmlNode value in prop.ChildNodes)
								if (value is XmlElement) item.Props[value.NamespaceURI + value.LocalName] = (XmlElement)value;
					}
				}
				items.Add(item);
			}
			return items;
		}

		internal static string Absolute(string baseUrl, string href)
		{
			return new Uri(new Uri(baseUrl), href).AbsoluteUri;
		}

		internal static bool SameUrl(string a, string b)
		{
			return Uri.UnescapeDataString(a).TrimEnd('/') == Uri.UnescapeDataString(b).TrimEnd('/');
		}
	}
}
