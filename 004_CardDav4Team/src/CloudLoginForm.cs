/*
 * Sign-in windows of the session: ShowCloudLogin asks for the account and its (app-specific)
 * password; ShowGoogleLogin opens the browser at Google's consent page and takes the code that
 * comes back to a loopback listener.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;

namespace CardDav4Team
{
	internal sealed class CloudLoginForm : Form
	{
		internal readonly TextBox txtUser = new TextBox { Name = "txtUser", Location = new Point(120, 12), Width = 220 };
		internal readonly TextBox txtPassword = new TextBox { Name = "txtPassword", Location = new Point(120, 42), Width = 220, UseSystemPasswordChar = true };

		internal CloudLoginForm()
		{
			Name = "CloudLoginForm";
			Text = "Sign in";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = MinimizeBox = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(356, 112);
			Button ok = new Button { Name = "btnOK", Text = "OK", DialogResult = DialogResult.OK, Location = new Point(184, 76) };
			Button cancel = new Button { Name = "btnCancel", Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(265, 76) };
			Controls.AddRange(new Control[] { new Label { Text = "Account:", Location = new Point(12, 15), AutoSize = true }, txtUser,
				new Label { Text = "Password:", Location = new Point(12, 45), AutoSize = true }, txtPassword, ok, cancel });
			AcceptButton = ok;
			CancelButton = cancel;
		}

		/// <summary>The window of an hwndParent argument (IntPtr or integer handle), or null.</summary>
		internal static IWin32Window Owner(object hwndParent)
		{
			if (hwndParent == null || hwndParent is System.Reflection.Missing) return null;
			IntPtr handle = hwndParent is IntPtr ? (IntPtr)hwndParent : new IntPtr(Convert.ToInt64(hwndParent));
			return handle == IntPtr.Zero ? null : Control.FromHandle(handle);
		}

		/// <summary>Google sign-in in the browser: the code sent to http://127.0.0.1:port/ is exchanged for tokens.</summary>
		internal static bool GoogleLogin(GoogleOAuth2TokenClass token)
		{
			TcpListener free = new TcpListener(IPAddress.Loopback, 0);
			free.Start();
			int port = ((IPEndPoint)free.LocalEndpoint).Port;
			free.Stop();
			string redirect = "http://127.0.0.1:" + port + "/";
			using (HttpListener listener = new HttpListener())
			{
				listener.Prefixes.Add(redirect);
				listener.Start();
				Process.Start(token.GetRequestURL2(EGoogleOAuth2Scope.goasCardDAV, redirect));
				IAsyncResult ar = listener.BeginGetContext(null, null);
				if (!ar.AsyncWaitHandle.WaitOne(TimeSpan.FromMinutes(5))) return false;
				HttpListenerContext context = listener.EndGetContext(ar);
				string code = context.Request.QueryString["code"];
				byte[] page = Encoding.UTF8.GetBytes("<html><body>" + (string.IsNullOrEmpty(code) ? "Sign-in failed." : "Signed in. You can close this window.") + "</body></html>");
				context.Response.ContentType = "text/html; charset=utf-8";
				context.Response.OutputStream.Write(page, 0, page.Length);
				context.Response.Close();
				if (string.IsNullOrEmpty(code)) return false;
				token.QueryCreateEx(code, redirect, null);
				return true;
			}
		}
	}
}
