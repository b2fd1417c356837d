/*
 * COM class for stored sign-in details. RegSave and RegLoad each take a registry path and a value
 * name, and IsRegSaved with the same pair returns whether details are stored there, so a caller
 * can test before loading. Clear takes no arguments.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
namespace CardDav4Team
{
	[Guid("3709483A-7955-4019-96E0-CE96BD2EECC6")]
	[ClassInterface(ClassInterfaceType.None)]
	public class DavAuthClass : IDavAuth, DavAuth
	{
		internal SessionClass m_session;
		internal string m_sUser;
		internal string m_sPassword;

		/// <summary>The account and its password, as the caller's sign-in window takes them.</summary>
		public virtual string UserName { get { return m_sUser; } set { m_sUser = value; } }
		public virtual string Password { get { return m_sPassword; } set { m_sPassword = value; } }

		[DispId(1)]
		public virtual void Clear()
		{
			m_sUser = null;
			m_sPassword = null;
		}

		[DispId(2)]
		public virtual void RegSave([In][MarshalAs(UnmanagedType.BStr)] string bsRegPath, [In][MarshalAs(UnmanagedType.BStr)] string bsRegName)
		{
			Settings.Save(m_session, bsRegPath, bsRegName, new[] { m_sUser ?? "", m_sPassword ?? "" });
		}

		[DispId(3)]
		public virtual void RegLoad([In][MarshalAs(UnmanagedType.BStr)] string bsRegPath, [In][MarshalAs(UnmanagedType.BStr)] string bsRegName)
		{
			string[] fields = Settings.Load(m_session, bsRegPath, bsRegName);
			Clear();
			if (fields == null || fields.Length < 2) return;
			m_sUser = fields[0];
			m_sPassword = fields[1];
		}

		[DispId(4)]
		public virtual bool IsRegSaved([In][MarshalAs(UnmanagedType.BStr)] string bsRegPath, [In][MarshalAs(UnmanagedType.BStr)] string bsRegName)
		{
			return Settings.Load(m_session, bsRegPath, bsRegName) != null;
		}
	}
}
