using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace CardDav4Team
{
    [global::System.Runtime.InteropServices.ComImport]
    [global::System.Runtime.InteropServices.Guid("89D199BF-A39D-49DD-A351-2FF837D0E8B0")]
    [global::System.Runtime.InteropServices.ClassInterface(ClassInterfaceType.None)]
    [global::System.Runtime.InteropServices.ComSourceInterfaces("CardDav4Team.ISessionEvents\0\0")]
    [global::System.Runtime.InteropServices.TypeLibType(TypeLibTypeFlags.FCanCreate)]
    public class SessionClass : ISession, Session, ISessionEvents_Event
    {
        [global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispId(99)]
        public virtual extern void Test();

        [global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispId(11)]
        public virtual extern void Init([global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.MarshalAs(UnmanagedType.BStr)] string ProductCode, [global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.MarshalAs(UnmanagedType.BStr)] string LangID, [global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.MarshalAs(UnmanagedType.BStr)] string LangDir, [global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.MarshalAs(UnmanagedType.BStr)] string LangFileMask, [global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.MarshalAs(UnmanagedType.BStr)] string EncryptedKey, [global::System.Runtime.InteropServices.In] int EncryptKeySize, [global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.MarshalAs(UnmanagedType.BStr)] string HttpUserAgent, [global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.Optional][global::System.Runtime.InteropServices.MarshalAs(UnmanagedType.Struct)] object ProgID4Convert, [global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.Optional][global::System.Runtime.InteropServices.MarshalAs(UnmanagedType.Struct)] object SupEncFilename, [global::System.Runtime.InteropServices.In] bool bLog = true);

        [global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispId(12)]
        [return: global::System.Runtime.InteropServices.MarshalAs(UnmanagedType.Interface)]
        public virtual extern DavAuth CreateDavAuth();

        [global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispId(13)]
        [return: global::System.Runtime.InteropServices.MarshalAs(UnmanagedType.Interface)]
        public virtual extern GoogleOAuth2Token CreateDavAuthGoogle([global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.MarshalAs(UnmanagedType.BStr)] string ClientID, [global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.MarshalAs(UnmanagedType.BStr)] string ClientSecret);

        [global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispId(15)]
        public virtual extern bool ShowCloudLogin([global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.MarshalAs(UnmanagedType.Interface)] DavAuth Auth, [global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.Optional][global::System.Runtime.InteropServices.MarshalAs(UnmanagedType.Struct)] object hwndParent);

        [global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispId(16)]
        public virtual extern bool ShowGoogleLogin([global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.MarshalAs(UnmanagedType.Interface)] GoogleOAuth2Token Auth, [global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.Optional][global::System.Runtime.InteropServices.MarshalAs(UnmanagedType.Struct)] object hwndParent);

        [global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispId(17)]
        [return: global::System.Runtime.InteropServices.MarshalAs(UnmanagedType.Interface)]
        public virtual extern CardDav CreateCardDav([global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.MarshalAs(UnmanagedType.BStr)] string ServerURL, [global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.MarshalAs(UnmanagedType.Interface)] DavAuth Auth, [global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.MarshalAs(UnmanagedType.Interface)] IDavRequestProgress Progress4Requests);

        [global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispId(18)]
        [return: global::System.Runtime.InteropServices.MarshalAs(UnmanagedType.Interface)]
        public virtual extern CardDavReader CreateCardDavReader([global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.MarshalAs(UnmanagedType.BStr)] string ServerURL, [global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.MarshalAs(UnmanagedType.Interface)] DavAuth Auth);

        [global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispId(19)]
        [return: global::System.Runtime.InteropServices.MarshalAs(UnmanagedType.Interface)]
        public virtual extern CardDavWriter CreateCardDavWriter([global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.MarshalAs(UnmanagedType.BStr)] string ServerURL, [global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.MarshalAs(UnmanagedType.Interface)] DavAuth Auth);

        [global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispId(31)]
        public virtual extern int tools_CountCardsInResponseData([global::System.Runtime.InteropServices.In] IntPtr Data);

        [global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispId(32)]
        public virtual extern int tools_HResult2HttpStatusCode([global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.MarshalAs(UnmanagedType.Error)] int hr);
    }

    public enum __MIDL___MIDL_itf_CardDav4Team_0000_0000_0001
    {
        edaBasic,
        edaOAuth2
    }

    public enum __MIDL___MIDL_itf_CardDav4Team_0000_0000_0002
    {
        goasCardDAV = 1,
        goasCalDAV
    }

    public enum __MIDL___MIDL_itf_CardDav4Team_0000_0000_0003
    {
        goauOauth2Oob,
        goauLocalHost
    }

    public enum __MIDL___MIDL_itf_CardDav4Team_0000_0000_0004
    {
        acmDefault,
        acmPUT,
        acmPOST
    }

    public enum __MIDL___MIDL_itf_CardDav4Team_0000_0000_0005
    {
        ucrNo,
        ucrYes,
        ucrYesIfNone,
        ucrAuto
    }

    public enum __MIDL___MIDL_itf_CardDav4Team_0000_0000_0006
    {
        slL1 = 1,
        slInfinite = -1
    }

    public enum __MIDL___MIDL_itf_CardDav4Team_0000_0000_0007
    {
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
        cdrfDefault = 3
    }

    public enum __MIDL___MIDL_itf_CardDav4Team_0000_0000_0009
    {
        drmNone,
        drmNewest,
        drmKeepOriginal
    }

    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    [ComConversionLoss]
    public struct tagSAFEARRAY
    {
        public ushort cDims;

        public ushort fFeatures;

        public uint cbElements;

        public uint cLocks;

        public IntPtr pvData;

        [ComConversionLoss]
        public IntPtr rgsabound;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct tagSAFEARRAYBOUND
    {
        public uint cElements;

        public int lLbound;
    }
}
