/*
 * COM interop declarations for a CardDAV library, together with a managed SessionClass that
 * implements the session surface. Callers first create a session and call Init, which stores
 * product, key and user-agent settings in fields. The session then builds auth objects and reader,
 * writer and general CardDAV wrappers. Each wrapper gets its own DavClient, which receives the
 * session itself, the server URL and the auth object. Progress sinks are plain COM interfaces that
 * the caller implements. Response bodies cross the boundary as pointers to one-dimensional byte
 * SAFEARRAYs, which ToSafeArray builds and tools_CountCardsInResponseData reads back.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace CardDav4Team
{
	using System;
	using System.Runtime.InteropServices;
	using System.Runtime.CompilerServices;
	
	/// <summary>
	/// Dual writer interface. For a ComImport interface the vtable order is the declaration order,
	/// so members must not be reordered even though they carry explicit DispIds.
	/// </summary>
	[Guid("DF45E0BF-2631-43C9-8A25-191F9857018E")]
	[ComImport]
	[TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
	public interface ICardDavWriter
	{
		/// <summary>
		/// Only vCards is required. If omitted, eDR defaults to drmNewest and
		/// iCloudGroup_CreateIfNotExists defaults to true, while the group strings and pProgress
		/// arrive empty. pProgress is passed as a raw interface pointer and receives the
		/// ICardDavWriterProgress callbacks.
		/// </summary>
		[DispId(11)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void WriteContactsEx([In] Array vCards, [In][Optional] Array vCardFilenames, [In][DefaultParameterValue(EDRMethod.drmNewest)][Optional][ComAliasName("CardDav4Team.EDRMethod")] EDRMethod eDR, [In][MarshalAs(UnmanagedType.BStr)][Optional] string iCloudGroup_UID, [In][MarshalAs(UnmanagedType.BStr)][Optional] string iCloudGroup_GroupName, [In][DefaultParameterValue(true)][Optional] bool iCloudGroup_CreateIfNotExists, [In][MarshalAs(UnmanagedType.Interface)][Optional] ICardDavWriterProgress pProgress);
	
		/// <summary>
		/// DispId 12 follows WriteContactsEx, so late-bound callers must use these numbers exactly.
		/// </summary>
		[DispId(12)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void Abort();
	}
	
	/// <summary>
	/// Callback sink the caller implements; it derives from IUnknown only and is not dispatchable.
	/// PreserveSig keeps every signature exactly as declared, so no HRESULT is checked or turned
	/// into an exception on these calls.
	/// </summary>
	[Guid("99CB9F34-ED17-4830-9C85-6B21C5C132FC")]
	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[TypeLibType(TypeLibTypeFlags.FOleAutomation | TypeLibTypeFlags.FNonExtensible)]
	public interface ICardDavWriterProgress
	{
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		void OnUploadBegin();
	
		/// <summary>
		/// cServerContacts is a count passed in by the library.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		void OnDRPreviewBegin(int cServerContacts);
	
		/// <summary>
		/// Carries running totals of contacts and bytes downloaded so far; the parameter spelling
		/// is part of the declared signature.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		void OnDRPreviewProgress(int cDowloadedServerContacts, int cDowloadedBytes);
	
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		void OnDRPreviewEnd(int cDowloadedServerContacts);
	
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		void OnDRLocalBegin(int cServerContacts, int cUploadingBeforeDR);
	
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		void OnDRLocalProgress(int iCur, int cMax);
	
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		void OnDRLocalEnd(int cUploadingAfterDR);
	
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		void OnContactsUploadBegin(int cContacts);
	
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		void OnContactsUploadProgress(int iContact, [MarshalAs(UnmanagedType.Error)] int hrContact);
	
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		void OnUploadEnd(int cItems, int cAdded, int cOverwrited, int cSkipped, int cErrors);
	
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		void OnWaitResponse();
	}
	
	/// <summary>
	/// Dual credentials interface with DispIds 1 to 4. IGoogleOAuth2Token repeats these same slots
	/// first.
	/// </summary>
	[Guid("EE9DFD03-83DF-4DB5-B926-6E519C732B22")]
	[ComImport]
	[TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
	public interface IDavAuth
	{
		[DispId(1)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void Clear();
	
		[DispId(2)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void RegSave([In][MarshalAs(UnmanagedType.BStr)] string bsRegPath, [In][MarshalAs(UnmanagedType.BStr)] string bsRegName);
	
		[DispId(3)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void RegLoad([In][MarshalAs(UnmanagedType.BStr)] string bsRegPath, [In][MarshalAs(UnmanagedType.BStr)] string bsRegName);
	
		[DispId(4)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		bool IsRegSaved([In][MarshalAs(UnmanagedType.BStr)] string bsRegPath, [In][MarshalAs(UnmanagedType.BStr)] string bsRegName);
	}
	
	/// <summary>
	/// Per-request callback sink built on IUnknown. ComConversionLoss marks that a parameter could
	/// not be fully described in the type library, which is the raw IntPtr data pointer here.
	/// </summary>
	[Guid("113D21AC-F149-467E-8AEE-857E92AD9448")]
	[ComImport]
	[ComConversionLoss]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[TypeLibType(TypeLibTypeFlags.FOleAutomation | TypeLibTypeFlags.FNonExtensible)]
	public interface IDavRequestProgress
	{
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		void OnWait();
	
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		void OnResponseStart([In] int Status, [In][MarshalAs(UnmanagedType.BStr)] string ContentType);
	
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		void OnResponseDataAvailable([In] IntPtr Data);
	
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		void OnResponseFinished();
	
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		void OnError([In] int ErrorNumber, [In][MarshalAs(UnmanagedType.BStr)] string ErrorDescription);
	}
	
	/// <summary>
	/// The four IDavAuth members are redeclared with new and the same DispIds so they occupy the
	/// first vtable slots. The token members follow in declaration order 20, 26, 21, 27, 28, 22,
	/// 23, 24, 25, and that order is what the binary layout depends on.
	/// </summary>
	[Guid("CF9F6358-1339-478D-A1F3-3F5A96FB2508")]
	[ComImport]
	[TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
	public interface IGoogleOAuth2Token : IDavAuth
	{
		[DispId(1)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		new void Clear();
	
		[DispId(2)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		new void RegSave([In][MarshalAs(UnmanagedType.BStr)] string bsRegPath, [In][MarshalAs(UnmanagedType.BStr)] string bsRegName);
	
		[DispId(3)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		new void RegLoad([In][MarshalAs(UnmanagedType.BStr)] string bsRegPath, [In][MarshalAs(UnmanagedType.BStr)] string bsRegName);
	
		[DispId(4)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		new bool IsRegSaved([In][MarshalAs(UnmanagedType.BStr)] string bsRegPath, [In][MarshalAs(UnmanagedType.BStr)] string bsRegName);
	
		[DispId(20)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string GetRequestURL([In][ComAliasName("CardDav4Team.EGoogleOAuth2Scope")] EGoogleOAuth2Scope eScope, [In][ComAliasName("CardDav4Team.EGoogleOAuth2RedirectURI")] EGoogleOAuth2RedirectURI eUri);
	
		[DispId(26)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string GetRequestURL2([In][ComAliasName("CardDav4Team.EGoogleOAuth2Scope")] EGoogleOAuth2Scope eScope, [In][MarshalAs(UnmanagedType.BStr)] string bsUri);
	
		[DispId(21)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void QueryCreate([In][MarshalAs(UnmanagedType.BStr)] string bsAuthCode, [In][ComAliasName("CardDav4Team.EGoogleOAuth2RedirectURI")] EGoogleOAuth2RedirectURI eUri, [In][MarshalAs(UnmanagedType.Interface)] IDavRequestProgress pProgress);
	
		[DispId(27)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void QueryCreateEx([In][MarshalAs(UnmanagedType.BStr)] string bsAuthCode, [In][MarshalAs(UnmanagedType.BStr)] string bsUri, [In][MarshalAs(UnmanagedType.Interface)] IDavRequestProgress pProgress);
	
		[DispId(28)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void QueryDisplayInfoFromCardDAV([In][MarshalAs(UnmanagedType.Interface)] IDavRequestProgress pProgress);
	
		[DispId(22)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void QueryRefresh([In][MarshalAs(UnmanagedType.Interface)] IDavRequestProgress pProgress);
	
		[DispId(23)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void AbortQuery();
	
		[DispId(24)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Interface)]
		GoogleOAuth2Token Clone();
	
		[DispId(25)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		bool IsEmpty();
	}
	
	/// <summary>
	/// Dual, non-extensible factory interface that SessionClass implements. ComConversionLoss
	/// covers the IntPtr parameter of tools_CountCardsInResponseData.
	/// </summary>
	[Guid("991B1A1C-12E2-499C-AE07-09464375A250")]
	[ComImport]
	[ComConversionLoss]
	[TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDual)]
	public interface ISession
	{
		[DispId(99)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void Test();
	
		[DispId(11)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void Init([In][MarshalAs(UnmanagedType.BStr)] string ProductCode, [In][MarshalAs(UnmanagedType.BStr)] string LangID, [In][MarshalAs(UnmanagedType.BStr)] string LangDir, [In][MarshalAs(UnmanagedType.BStr)] string LangFileMask, [In][MarshalAs(UnmanagedType.BStr)] string EncryptedKey, [In] int EncryptKeySize, [In][MarshalAs(UnmanagedType.BStr)] string HttpUserAgent, [In][MarshalAs(UnmanagedType.Struct)][Optional] object ProgID4Convert, [In][MarshalAs(UnmanagedType.Struct)][Optional] object SupEncFilename, [In] bool bLog = true);
	
		[DispId(12)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Interface)]
		DavAuth CreateDavAuth();
	
		[DispId(13)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Interface)]
		GoogleOAuth2Token CreateDavAuthGoogle([In][MarshalAs(UnmanagedType.BStr)] string ClientID, [In][MarshalAs(UnmanagedType.BStr)] string ClientSecret);
	
		[DispId(15)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		bool ShowCloudLogin([In][MarshalAs(UnmanagedType.Interface)] DavAuth Auth, [In][MarshalAs(UnmanagedType.Struct)][Optional] object hwndParent);
	
		[DispId(16)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		bool ShowGoogleLogin([In][MarshalAs(UnmanagedType.Interface)] GoogleOAuth2Token Auth, [In][MarshalAs(UnmanagedType.Struct)][Optional] object hwndParent);
	
		[DispId(17)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Interface)]
		CardDav CreateCardDav([In][MarshalAs(UnmanagedType.BStr)] string ServerURL, [In][MarshalAs(UnmanagedType.Interface)] DavAuth Auth, [In][MarshalAs(UnmanagedType.Interface)] IDavRequestProgress Progress4Requests);
	
		[DispId(18)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Interface)]
		CardDavReader CreateCardDavReader([In][MarshalAs(UnmanagedType.BStr)] string ServerURL, [In][MarshalAs(UnmanagedType.Interface)] DavAuth Auth);
	
		[DispId(19)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Interface)]
		CardDavWriter CreateCardDavWriter([In][MarshalAs(UnmanagedType.BStr)] string ServerURL, [In][MarshalAs(UnmanagedType.Interface)] DavAuth Auth);
	
		[DispId(31)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		int tools_CountCardsInResponseData([In] IntPtr Data);
	
		[DispId(32)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		int tools_HResult2HttpStatusCode([In][MarshalAs(UnmanagedType.Error)] int hr);
	}
	
	/// <summary>
	/// Outgoing dispinterface for session events; DispId 4097 is what sinks are called with.
	/// </summary>
	[Guid("29E0791F-D170-4CF7-9419-6C6D5F9E45AC")]
	[ComImport]
	[TypeLibType(TypeLibTypeFlags.FDispatchable)]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface ISessionEvents
	{
		[DispId(4097)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void OnTest();
	}
	
	/// <summary>
	/// ComVisible(false) keeps this managed delegate out of the COM type library.
	/// </summary>
	[ComVisible(false)]
	public delegate void ISessionEvents_OnTestEventHandler();

	/// <summary>
	/// Managed event view of ISessionEvents that .NET callers subscribe to.
	/// </summary>
	public interface ISessionEvents_Event
	{
		event ISessionEvents_OnTestEventHandler OnTest;
	}

	/// <summary>
	/// Coclass interface combining the session methods and its events; SessionClass implements it.
	/// </summary>
	public interface Session : ISession, ISessionEvents_Event
	{
	}

	public interface DavAuth : IDavAuth
	{
	}

	/// <summary>
	/// Adds the managed-only DisplayInfo property on top of the token and auth interfaces.
	/// </summary>
	public interface GoogleOAuth2Token : IGoogleOAuth2Token, DavAuth
	{
		/// <summary>Account shown to the user; QueryDisplayInfoFromCardDAV sets it from the server.</summary>
		string DisplayInfo { get; set; }
	}

	public interface CardDav : ICardDav
	{
	}

	public interface CardDavReader : ICardDavReader
	{
	}

	public interface CardDavWriter : ICardDavWriter
	{
	}

	public interface CardDavItem : ICardDavItem
	{
		/// <summary>
		/// URL and ETag are read-only here.
		/// </summary>
		string URL { get; }
		string ETag { get; }
	}

	public interface CardDavContact : ICardDavContact, CardDavItem
	{
		/// <summary>The vCard as UTF-8 bytes; QueryModifyContact sends it.</summary>
		Array VCard { get; set; }
	}

	public interface CardDavItems : ICardDavItems
	{
	}

	public interface CardDavContacts : ICardDavContacts
	{
	}

	public interface CardDavAddressBook : ICardDavAddressBook
	{
		string URL { get; }
		string DisplayName { get; }
	}

	/// <summary>
	/// Indexed collection: Count plus an int indexer returning CardDavAddressBook, and enumerable
	/// through IEnumerable.
	/// </summary>
	public interface CardDavAddressBooks : System.Collections.IEnumerable
	{
		int Count { get; }
		CardDavAddressBook this[int index] { get; }
	}
}


namespace CardDav4Team
{
    /// <summary>
    /// ClassInterface None exposes only the listed interfaces. The ComSourceInterfaces string is a
    /// null-separated list of source interfaces, ended by an extra null.
    /// </summary>
    [global::System.Runtime.InteropServices.Guid("89D199BF-A39D-49DD-A351-2FF837D0E8B0")]
    [global::System.Runtime.InteropServices.ClassInterface(ClassInterfaceType.None)]
    [global::System.Runtime.InteropServices.ComSourceInterfaces("CardDav4Team.ISessionEvents\0\0")]
    [global::System.Runtime.InteropServices.TypeLibType(TypeLibTypeFlags.FCanCreate)]
    public class SessionClass : ISession, Session, ISessionEvents_Event
    {
        /// <summary>
        /// In this class only Init assigns these four fields, so they stay null or 0 until Init
        /// runs.
        /// </summary>
        internal string m_sProductCode;
        internal string m_sKey;
        internal int m_cKeySize;
        internal string m_sUserAgent;

        /// <summary>
        /// Raised only by Test.
        /// </summary>
        public event ISessionEvents_OnTestEventHandler OnTest;

        /// <summary>Response data as the one-dimensional byte SAFEARRAY that OnResponseDataAvailable hands on; free it with Marshal.FreeHGlobal.</summary>
        internal static IntPtr ToSafeArray(byte[] data)
        {
            // The header is the SAFEARRAY struct plus one bound; data follows it in the same
            // block. On 64-bit that is 32 plus 8 bytes, so 100 bytes of data need a 140-byte
            // allocation with pvData at offset 40.
            int cbHead = Marshal.SizeOf(typeof(tagSAFEARRAY)) + Marshal.SizeOf(typeof(tagSAFEARRAYBOUND));
            IntPtr p = Marshal.AllocHGlobal(cbHead + data.Length);
            // One dimension of 1-byte elements. fFeatures, cLocks and lLbound stay 0. fDeleteOld
            // is false because the block is freshly allocated and holds nothing to release.
            Marshal.StructureToPtr(new tagSAFEARRAY { cDims = 1, cbElements = 1, pvData = p + cbHead }, p, false);
            // The bound is written at the rgsabound field's offset, where a native SAFEARRAY keeps
            // its first bound inline, so native readers and tools_CountCardsInResponseData find it
            // there.
            Marshal.StructureToPtr(new tagSAFEARRAYBOUND { cElements = (uint)data.Length }, p + (int)Marshal.OffsetOf(typeof(tagSAFEARRAY), "rgsabound"), false);
            // A single allocation holds both header and data, so one FreeHGlobal on the returned
            // pointer releases both. An empty array still allocates the header, with cElements set
            // to 0.
            Marshal.Copy(data, 0, p + cbHead, data.Length);
            return p;
        }

        [global::System.Runtime.InteropServices.DispId(99)]
        public virtual void Test()
        {
            // The event is copied to a local before the null check, so an unsubscribe between the
            // check and the call cannot leave a null delegate to invoke.
            ISessionEvents_OnTestEventHandler handler = OnTest;
            if (handler != null) handler();
        }

        [global::System.Runtime.InteropServices.DispId(11)]
        public virtual void Init([global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.MarshalAs(UnmanagedType.BStr)] string ProductCode, [global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.MarshalAs(UnmanagedType.BStr)] string LangID, [global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.MarshalAs(UnmanagedType.BStr)] string LangDir, [global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.MarshalAs(UnmanagedType.BStr)] string LangFileMask, [global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.MarshalAs(UnmanagedType.BStr)] string EncryptedKey, [global::System.Runtime.InteropServices.In] int EncryptKeySize, [global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.MarshalAs(UnmanagedType.BStr)] string HttpUserAgent, [global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.Optional][global::System.Runtime.InteropServices.MarshalAs(UnmanagedType.Struct)] object ProgID4Convert, [global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.Optional][global::System.Runtime.InteropServices.MarshalAs(UnmanagedType.Struct)] object SupEncFilename, [global::System.Runtime.InteropServices.In] bool bLog = true)
        {
            // Stores only product code, key, key size and user agent. Each DavClient receives this
            // session object, so it can reach these fields.
            m_sProductCode = ProductCode;
            m_sKey = EncryptedKey;
            m_cKeySize = EncryptKeySize;
            m_sUserAgent = HttpUserAgent;
        }

        [global::System.Runtime.InteropServices.DispId(12)]
        [return: global::System.Runtime.InteropServices.MarshalAs(UnmanagedType.Interface)]
        public virtual DavAuth CreateDavAuth()
        {
            // The back-reference lets the auth object reach this session's settings.
            return new DavAuthClass { m_session = this };
        }

        [global::System.Runtime.InteropServices.DispId(13)]
        [return: global::System.Runtime.InteropServices.MarshalAs(UnmanagedType.Interface)]
        public virtual GoogleOAuth2Token CreateDavAuthGoogle([global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.MarshalAs(UnmanagedType.BStr)] string ClientID, [global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.MarshalAs(UnmanagedType.BStr)] string ClientSecret)
        {
            // Client ID and secret are kept on the token created here, and each call returns a new
            // token.
            return new GoogleOAuth2TokenClass { m_session = this, m_sClientID = ClientID, m_sClientSecret = ClientSecret };
        }

        [global::System.Runtime.InteropServices.DispId(15)]
        public virtual bool ShowCloudLogin([global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.MarshalAs(UnmanagedType.Interface)] DavAuth Auth, [global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.Optional][global::System.Runtime.InteropServices.MarshalAs(UnmanagedType.Struct)] object hwndParent)
        {
            // The cast requires an object created by CreateDavAuth; any other DavAuth
            // implementation throws InvalidCastException here.
            DavAuthClass auth = (DavAuthClass)Auth;
            using (CloudLoginForm form = new CloudLoginForm())
            {
                // A null user name is shown as an empty box.
                form.txtUser.Text = auth.m_sUser ?? "";
                // Cancel or close returns false and leaves the stored credentials unchanged.
                if (form.ShowDialog(CloudLoginForm.Owner(hwndParent)) != System.Windows.Forms.DialogResult.OK) return false;
                // The user name is trimmed but the password is kept exactly as typed, since spaces
                // may be part of it.
                auth.m_sUser = form.txtUser.Text.Trim();
                auth.m_sPassword = form.txtPassword.Text;
                return true;
            }
        }

        [global::System.Runtime.InteropServices.DispId(16)]
        public virtual bool ShowGoogleLogin([global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.MarshalAs(UnmanagedType.Interface)] GoogleOAuth2Token Auth, [global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.Optional][global::System.Runtime.InteropServices.MarshalAs(UnmanagedType.Struct)] object hwndParent)
        {
            // Requires a token created by CreateDavAuthGoogle because of the cast; the result of
            // CloudLoginForm.GoogleLogin is passed straight back.
            return CloudLoginForm.GoogleLogin((GoogleOAuth2TokenClass)Auth);
        }

        [global::System.Runtime.InteropServices.DispId(17)]
        [return: global::System.Runtime.InteropServices.MarshalAs(UnmanagedType.Interface)]
        public virtual CardDav CreateCardDav([global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.MarshalAs(UnmanagedType.BStr)] string ServerURL, [global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.MarshalAs(UnmanagedType.Interface)] DavAuth Auth, [global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.MarshalAs(UnmanagedType.Interface)] IDavRequestProgress Progress4Requests)
        {
            // Each wrapper owns a new DavClient; only this one gets the request progress sink.
            return new CardDavClass { m_dav = new DavClient(this, ServerURL, Auth) { RequestProgress = Progress4Requests } };
        }

        [global::System.Runtime.InteropServices.DispId(18)]
        [return: global::System.Runtime.InteropServices.MarshalAs(UnmanagedType.Interface)]
        public virtual CardDavReader CreateCardDavReader([global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.MarshalAs(UnmanagedType.BStr)] string ServerURL, [global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.MarshalAs(UnmanagedType.Interface)] DavAuth Auth)
        {
            // Reader clients are created without a progress sink.
            return new CardDavReaderClass { m_dav = new DavClient(this, ServerURL, Auth) };
        }

        [global::System.Runtime.InteropServices.DispId(19)]
        [return: global::System.Runtime.InteropServices.MarshalAs(UnmanagedType.Interface)]
        public virtual CardDavWriter CreateCardDavWriter([global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.MarshalAs(UnmanagedType.BStr)] string ServerURL, [global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.MarshalAs(UnmanagedType.Interface)] DavAuth Auth)
        {
            return new CardDavWriterClass { m_dav = new DavClient(this, ServerURL, Auth) };
        }

        [global::System.Runtime.InteropServices.DispId(31)]
        public virtual int tools_CountCardsInResponseData([global::System.Runtime.InteropServices.In] IntPtr Data)
        {
            // A zero pointer yields 0 before any memory is read.
            if (Data == IntPtr.Zero) return 0;
            tagSAFEARRAY sa = (tagSAFEARRAY)Marshal.PtrToStructure(Data, typeof(tagSAFEARRAY));
            // Reads the bound from the same offset ToSafeArray writes it to. Only the first
            // dimension is used, and its lower bound is ignored.
            tagSAFEARRAYBOUND bound = (tagSAFEARRAYBOUND)Marshal.PtrToStructure(Data + (int)Marshal.OffsetOf(typeof(tagSAFEARRAY), "rgsabound"), typeof(tagSAFEARRAYBOUND));
            // Byte length is the element count times the element size; a ToSafeArray buffer of 100
            // bytes gives 100 times 1.
            byte[] data = new byte[bound.cElements * sa.cbElements];
            Marshal.Copy(sa.pvData, data, 0, data.Length);
            // The bytes are decoded to text and split into cards, and the number of pieces is the
            // result.
            return VCardText.Split(VCardText.Decode(data)).Count;
        }

        [global::System.Runtime.InteropServices.DispId(32)]
        public virtual int tools_HResult2HttpStatusCode([global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.MarshalAs(UnmanagedType.Error)] int hr)
        {
            // If the top 16 bits are 0x8019, meaning a failure HRESULT in the HTTP facility, the
            // low 16 bits are returned as the status code. For example, 0x80190194 gives 0x194,
            // which is 404, while 0x80070005 fails the mask and gives 0.
            return (hr & unchecked((int)0xFFFF0000)) == unchecked((int)0x80190000) ? hr & 0xFFFF : 0;
        }
    }

    public enum __MIDL___MIDL_itf_CardDav4Team_0000_0000_0001
    {
        /// <summary>
        /// edaBasic is 0 and edaOAuth2 is 1.
        /// </summary>
        edaBasic,
        edaOAuth2
    }

    public enum __MIDL___MIDL_itf_CardDav4Team_0000_0000_0002
    {
        /// <summary>
        /// Numbering starts at 1, so 0 is not one of these scopes; goasCalDAV is 2.
        /// </summary>
        goasCardDAV = 1,
        goasCalDAV
    }

    public enum __MIDL___MIDL_itf_CardDav4Team_0000_0000_0003
    {
        /// <summary>
        /// goauOauth2Oob is 0 and goauLocalHost is 1.
        /// </summary>
        goauOauth2Oob,
        goauLocalHost
    }

    public enum __MIDL___MIDL_itf_CardDav4Team_0000_0000_0004
    {
        /// <summary>
        /// acmDefault is 0, followed by acmPUT at 1 and acmPOST at 2.
        /// </summary>
        acmDefault,
        acmPUT,
        acmPOST
    }

    public enum __MIDL___MIDL_itf_CardDav4Team_0000_0000_0005
    {
        /// <summary>
        /// The four values are 0 to 3 in the order listed.
        /// </summary>
        ucrNo,
        ucrYes,
        ucrYesIfNone,
        ucrAuto
    }

    public enum __MIDL___MIDL_itf_CardDav4Team_0000_0000_0006
    {
        /// <summary>
        /// slInfinite is -1, so this is the only one of these enums with a negative value.
        /// </summary>
        slL1 = 1,
        slInfinite = -1
    }

    public enum __MIDL___MIDL_itf_CardDav4Team_0000_0000_0007
    {
        /// <summary>
        /// Each value is a negative int, so it is an HRESULT with the failure bit set.
        /// errStatusDenied and errStatusForbidden both carry the 0x8019 high word that
        /// tools_HResult2HttpStatusCode maps.
        /// </summary>
        errRequestAborted = -2147023661,
        errPropNotFound = -2147023728,
        errStatusDenied = -2145844847,
        errStatusForbidden = -2145844845
    }

    public enum __MIDL___MIDL_itf_CardDav4Team_0000_0000_0008
    {
        cdrfNone,
        cdrfDownloadUriPhotos,
        cdrfCropICloudPhotos,
        /// <summary>
        /// cdrfDefault is 3, which is cdrfDownloadUriPhotos (1) combined with cdrfCropICloudPhotos
        /// (2).
        /// </summary>
        cdrfDefault = 3
    }

    public enum __MIDL___MIDL_itf_CardDav4Team_0000_0000_0009
    {
        /// <summary>
        /// drmNewest is 1 and is the default for WriteContactsEx's eDR.
        /// </summary>
        drmNone,
        drmNewest,
        drmKeepOriginal
    }

    /// <summary>
    /// Managed mirror of the SAFEARRAY header. On 64-bit it is 32 bytes with pvData at offset 16
    /// and rgsabound at offset 24; on 32-bit it is 20 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    [ComConversionLoss]
    public struct tagSAFEARRAY
    {
        public ushort cDims;

        public ushort fFeatures;

        public uint cbElements;

        public uint cLocks;

        public IntPtr pvData;

        /// <summary>
        /// Native code keeps the first bound inline at this position, but the field is declared as
        /// a pointer, hence ComConversionLoss. The code above reads and writes the bound by its
        /// offset and never through this field.
        /// </summary>
        [ComConversionLoss]
        public IntPtr rgsabound;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct tagSAFEARRAYBOUND
    {
        /// <summary>
        /// Element count for one dimension; ToSafeArray sets it to the byte length.
        /// </summary>
        public uint cElements;

        /// <summary>
        /// Lower index bound, left at 0 by ToSafeArray.
        /// </summary>
        public int lLbound;
    }
}
