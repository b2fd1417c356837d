/*
 * Stand-in for Google's OAuth2 sign-in and token endpoint, for runs on this machine only: an
 * HttpListener on 127.0.0.1. Authorize plays the user who signs in and consents in the browser: it
 * checks the authorization URL's client_id and returns the redirect URL carrying a new code. The
 * token endpoint (POST /token) checks client id, secret, code and redirect_uri (grant
 * authorization_code) or the refresh token (grant refresh_token) and issues random tokens.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Web;

namespace GoogleOAuth
{
	public sealed class TokenEndpoint : IDisposable
	{
		private readonly string m_sClientID, m_sClientSecret;
		private readonly HttpListener m_listener = new HttpListener();
		private readonly Dictionary<string, string> m_codes = new Dictionary<string, string>();
		private readonly HashSet<string> m_refreshTokens = new HashSet<string>();
		private readonly HashSet<string> m_accessTokens = new HashSet<string>();

		public string BaseURL { get; }
		public string AuthURL { get { return BaseURL + "auth"; } }
		public string TokenURL { get { return BaseURL + "token"; } }
		public int AccessTokensIssued { get { lock (m_accessTokens) return m_accessTokens.Count; } }

		public TokenEndpoint(string clientID, string clientSecret)
		{
			m_sClientID = clientID;
			m_sClientSecret = clientSecret;
			TcpListener free = new TcpListener(IPAddress.Loopback, 0);
			free.Start();
			int port = ((IPEndPoint)free.LocalEndpoint).Port;
			free.Stop();
			BaseURL = "http://127.0.0.1:" + port + "/";
			m_listener.Prefixes.Add(BaseURL);
			m_listener.Start();
			m_listener.BeginGetContext(OnRequest, null);
		}

		/// <summary>The user signs in and consents: the redirect URL with a code, or with error=... for a wrong client.</summary>
		public string Authorize(string authorizationURL)
		{
			NameValueCollection query = HttpUtility.ParseQueryString(new Uri(authorizationURL).Query);
			string redirect = query["redirect_uri"];
			if (query["client_id"] != m_sClientID || query["response_type"] != "code" || string.IsNullOrEmpty(redirect))
				return redirect + "?error=invalid_client";
			string code = NewToken();
			lock (m_codes) m_codes[code] = redirect;
			return redirect + "?code=" + Uri.EscapeDataString(code) + "&scope=" + Uri.EscapeDataString(query["scope"] ?? "");
		}

		public bool IsValidAccessToken(string token)
		{
			lock (m_accessTokens) return m_accessTokens.Contains(token);
		}

		private static string NewToken()
		{
			return Convert.ToBase64String(Guid.NewGuid().ToByteArray()).TrimEnd('=').Replace('+', '-').Replace('/', '_');
		}

		private void OnRequest(IAsyncResult ar)
		{
			HttpListenerContext context;
			try { context = m_listener.EndGetContext(ar); m_listener.BeginGetContext(OnRequest, null); }
			catch (Exception) { return; }
			int status = 200;
			string json;
			string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
			NameValueCollection form = HttpUtility.ParseQueryString(body);
			if (context.Request.HttpMethod != "POST" || context.Request.Url.AbsolutePath != "/token")
			{ status = 404; json = "{\"error\":\"not_found\"}"; }
			else if (form["client_id"] != m_sClientID || form["client_secret"] != m_sClientSecret)
			{ status = 401; json = "{\"error\":\"invalid_client\"}"; }
			else json = Grant(form, ref status);
			byte[] data = Encoding.UTF8.GetBytes(json);
			context.Response.StatusCode = status;
			context.Response.ContentType = "application/json; charset=utf-8";
			context.Response.OutputStream.Write(data, 0, data.Length);
			context.Response.Close();
		}

		private string Grant(NameValueCollection form, ref int status)
		{
			string refresh = null;
			if (form["grant_type"] == "authorization_code")
			{
				string redirect;
				lock (m_codes)
				{
					if (form["code"] == null || !m_codes.TryGetValue(form["code"], out redirect) || redirect != form["redirect_uri"])
					{ status = 400; return "{\"error\":\"invalid_grant\"}"; }
					m_codes.Remove(form["code"]);
				}
				refresh = NewToken();
				lock (m_refreshTokens) m_refreshTokens.Add(refresh);
			}
			else if (form["grant_type"] == "refresh_token")
			{
				lock (m_refreshTokens)
					if (form["refresh_token"] == null || !m_refreshTokens.Contains(form["refresh_token"]))
					{ status = 400; return "{\"error\":\"invalid_grant\"}"; }
			}
			else { status = 400; return "{\"error\":\"unsupported_grant_type\"}"; }
			string access = NewToken();
			lock (m_accessTokens) m_accessTokens.Add(access);
			return "{\"access_token\":\"" + access + "\",\"token_type\":\"Bearer\",\"expires_in\":3599"
				+ (refresh == null ? "" : ",\"refresh_token\":\"" + refresh + "\"") + "}";
		}

		public void Dispose()
		{
			m_listener.Close();
		}
	}
}
