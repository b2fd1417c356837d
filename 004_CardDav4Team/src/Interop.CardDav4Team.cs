namespace CardDav4Team
{
	using System;
	using System.Runtime.InteropServices;
	using System.Runtime.CompilerServices;
	
	[Guid("DF45E0BF-2631-43C9-8A25-191F9857018E")]
	[ComImport]
	[TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
	public interface ICardDavWriter
	{
		[DispId(11)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void WriteContactsEx([In] Array vCards, [In][Optional] Array vCardFilenames, [In][DefaultParameterValue(EDRMethod.drmNewest)][Optional][ComAliasName("CardDav4Team.EDRMethod")] EDRMethod eDR, [In][MarshalAs(UnmanagedType.BStr)][Optional] string iCloudGroup_UID, [In][MarshalAs(UnmanagedType.BStr)][Optional] string iCloudGroup_GroupName, [In][DefaultParameterValue(true)][Optional] bool iCloudGroup_CreateIfNotExists, [In][MarshalAs(UnmanagedType.Interface)][Optional] ICardDavWriterProgress pProgress);
	
		[DispId(12)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void Abort();
	}
	
	[Guid("99CB9F34-ED17-4830-9C85-6B21C5C132FC")]
	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[TypeLibType(TypeLibTypeFlags.FOleAutomation | TypeLibTypeFlags.FNonExtensible)]
	public interface ICardDavWriterProgress
	{
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		void OnUploadBegin();
	
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		void OnDRPreviewBegin(int cServerContacts);
	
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
	
	[ComVisible(false)]
	public delegate void ISessionEvents_OnTestEventHandler();
}
