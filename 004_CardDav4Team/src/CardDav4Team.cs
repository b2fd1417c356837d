/*
 * Declares the COM contracts of a CardDAV address-book component and implements the Google OAuth2
 * token object in managed code. The interfaces only describe calls: methods, marshaling and
 * dispatch ids. GoogleOAuth2TokenClass carries the actual logic. GetRequestURL/GetRequestURL2
 * build the authorization URL, and QueryCreate/QueryCreateEx exchange the returned code for
 * tokens. QueryRefresh renews the access token, RegSave/RegLoad persist the tokens through
 * Settings, and QueryDisplayInfoFromCardDAV uses the token as the auth of a PROPFIND. The class
 * reads the session and client credentials from internal fields it never assigns itself, so they
 * must be filled before any query runs, and every query records its client in m_dav so AbortQuery
 * can reach it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Web.Script.Serialization;

namespace CardDav4Team
{
    // --- Interfaces ---

    [ComImport]
    [Guid("D47DA049-C4F4-4D9A-BDA8-9549C2030519")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [TypeLibType(4160 /* TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual */)]
    public interface ICardDavReader
    {
        /// <summary>
        /// These interfaces are dual, so late-bound callers reach members by DispId and early-bound
        /// callers by vtable position; renumbering or reordering members breaks existing callers of
        /// either kind. ReadContactsEx hands back two collections through out parameters instead of
        /// a return value.
        /// </summary>
        [DispId(11)]
        void ReadContactsEx(
            [MarshalAs(UnmanagedType.Interface)] out CardDavContacts ppContacts,
            [MarshalAs(UnmanagedType.Interface)] out CardDavContacts ppICloudGroups,
            [In, MarshalAs(UnmanagedType.Interface), Optional] ICardDavReaderProgress Progress,
            [In, Optional, DefaultParameterValue(ECardDavReaderFlags.cdrfDefault), ComAliasName("CardDav4Team.ECardDavReaderFlags")] ECardDavReaderFlags eFlags,
            [In, Optional] Array arProps);

        /// <summary>
        /// Same optional progress callback, flags and property array as ReadContactsEx, but only
        /// the contacts collection comes back, as the return value.
        /// </summary>
        [DispId(12)]
        [return: MarshalAs(UnmanagedType.Interface)]
        CardDavContacts ReadContacts(
            [In, MarshalAs(UnmanagedType.Interface), Optional] ICardDavReaderProgress Progress,
            [In, Optional, DefaultParameterValue(ECardDavReaderFlags.cdrfDefault), ComAliasName("CardDav4Team.ECardDavReaderFlags")] ECardDavReaderFlags eFlags,
            [In, Optional] Array arProps);

        [DispId(13)]
        [return: MarshalAs(UnmanagedType.Interface)]
        CardDavContacts ReadICloudGroups(
            [In, MarshalAs(UnmanagedType.Interface), Optional] ICardDavReaderProgress Progress);

        /// <summary>
        /// Takes no arguments and returns nothing, so a caller gets no result from it beyond a
        /// possible failure HRESULT.
        /// </summary>
        [DispId(14)]
        void Abort();
    }

    [ComImport]
    [Guid("DB16FEC1-B303-4F67-921B-788CA986DFF4")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [TypeLibType(4160 /* TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual */)]
    public interface ICardDav
    {
        /// <summary>
        /// ICardDav's dispatch ids run from 21 to 40 in declaration order, apart from the reader's
        /// own 11–14 block.
        /// </summary>
        [DispId(21)]
        void AbortQuery();

        /// <summary>
        /// Three URLs come back as BSTR out parameters; QueryUrl is an object marshaled as a
        /// VARIANT, so a caller may leave it out.
        /// </summary>
        [DispId(22)]
        void QueryPrincipalURLs(
            [MarshalAs(UnmanagedType.BStr)] out string PrincipalURL,
            [MarshalAs(UnmanagedType.BStr)] out string CurrentUserPrincipalURL,
            [MarshalAs(UnmanagedType.BStr)] out string RedirectedURL,
            [In, Optional, DefaultParameterValue(true)] bool MakeAbsolute,
            [In, Optional, MarshalAs(UnmanagedType.Struct)] object QueryUrl);

        [DispId(23)]
        void QueryOptions(
            [In, MarshalAs(UnmanagedType.BStr)] string URL,
            [MarshalAs(UnmanagedType.BStr)] out string Allow,
            [MarshalAs(UnmanagedType.BStr)] out string DAV);

        /// <summary>
        /// MakeAbsolute uses a C# default value, so managed callers may omit it while COM sees the
        /// parameter as present.
        /// </summary>
        [DispId(24)]
        void QueryAddressBookHomeSetURL(
            [In, MarshalAs(UnmanagedType.BStr)] string PrincipalURL,
            [MarshalAs(UnmanagedType.BStr)] out string ABHomeSetURL,
            [In] bool MakeAbsolute = true);

        [DispId(25)]
        [return: MarshalAs(UnmanagedType.Interface)]
        CardDavAddressBooks QueryAddressBooks(
            [In, MarshalAs(UnmanagedType.BStr)] string ABHomeSetURL);

        [DispId(26)]
        [TypeLibFunc(64 /* TypeLibFuncFlags.FHidden */)]
        void QueryAddAddressBook(
            [In, MarshalAs(UnmanagedType.BStr)] string ABURL,
            [In, MarshalAs(UnmanagedType.BStr)] string DisplayName,
            [In, MarshalAs(UnmanagedType.BStr)] string Description);

        [DispId(27)]
        [return: MarshalAs(UnmanagedType.Interface)]
        CardDavItems QueryItems(
            [In, MarshalAs(UnmanagedType.BStr)] string AddressBookURL);

        /// <summary>
        /// The vCard comes back as a SAFEARRAY; the flag decides whether a trailing zero is
        /// appended.
        /// </summary>
        [DispId(28)]
        Array QueryContactVCardAsBinary(
            [In, MarshalAs(UnmanagedType.BStr)] string bsContactURL,
            [In] bool bAppendZeroAtEnd = true);

        [DispId(29)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string QueryContactVCardAsText(
            [In, MarshalAs(UnmanagedType.BStr)] string bsContactURL);

        /// <summary>
        /// arHrefs is required while arProps is optional, both marshaled as SAFEARRAYs.
        /// </summary>
        [DispId(30)]
        [return: MarshalAs(UnmanagedType.Interface)]
        CardDavContacts QueryContacts(
            [In, MarshalAs(UnmanagedType.BStr)] string bsAddressBookURL,
            [In] Array arHrefs,
            [In, Optional] Array arProps);

        [DispId(31)]
        bool QueryContactPhoto(
            [In, MarshalAs(UnmanagedType.Interface)] CardDavContact Contact,
            [In] bool CropICloudPhoto = true);

        [DispId(32)]
        [return: MarshalAs(UnmanagedType.Interface)]
        CardDavContacts QueryFindContacts(
            [In, MarshalAs(UnmanagedType.BStr)] string AddressBookURL,
            [In, MarshalAs(UnmanagedType.BStr)] string FilterXML,
            [In, Optional] Array vCardProps);

        [DispId(33)]
        void QueryDeleteContact(
            [In, MarshalAs(UnmanagedType.BStr)] string bsContactURL);

        /// <summary>
        /// The vCard is passed as a SAFEARRAY, the add method and the PUT header flag take
        /// defaults, and the created contact is the return value.
        /// </summary>
        [DispId(34)]
        [return: MarshalAs(UnmanagedType.Interface)]
        CardDavContact QueryAddContact(
            [In, MarshalAs(UnmanagedType.Interface)] CardDavAddressBook AddressBook,
            [In] Array vCard,
            [In, ComAliasName("CardDav4Team.EAddContactMethod")] EAddContactMethod eMethod = EAddContactMethod.acmDefault,
            [In] bool PUT_bIfNoneMatchHeader = true);

        [DispId(35)]
        void QueryModifyContact(
            [In, MarshalAs(UnmanagedType.Interface)] CardDavContact Contact,
            [In, ComAliasName("CardDav4Team.EUpdateContactREV")] EUpdateContactREV eUpdateREV,
            [In] bool bMatchETag);

        /// <summary>
        /// Unlike QueryModifyContact, this form takes a URL and raw vCard instead of a contact
        /// object, receives the ETag to match as a string and returns the new ETag through
        /// pbsNewETag.
        /// </summary>
        [DispId(36)]
        void QueryModifyContact2(
            [In, MarshalAs(UnmanagedType.BStr)] string bsContactURL,
            [In] Array vCard,
            [In, ComAliasName("CardDav4Team.EUpdateContactREV")] EUpdateContactREV eUpdateREV,
            [In, MarshalAs(UnmanagedType.BStr)] string bsMatchETag,
            [MarshalAs(UnmanagedType.BStr)] out string pbsNewETag);

        /// <summary>
        /// Takes the previous sync token and returns the latest one plus separate changed and
        /// deleted collections, with the sync level and result limit defaulted.
        /// </summary>
        [DispId(37)]
        void QueryChangedItems(
            [In, MarshalAs(UnmanagedType.BStr)] string ABURL,
            [In, MarshalAs(UnmanagedType.BStr)] string SyncToken,
            [MarshalAs(UnmanagedType.BStr)] out string SyncTokenLast,
            [MarshalAs(UnmanagedType.Interface)] out CardDavItems ChangedItems,
            [MarshalAs(UnmanagedType.Interface)] out CardDavItems DeletedItems,
            [In, ComAliasName("CardDav4Team.ESyncLevel")] ESyncLevel ESyncLevel = CardDav4Team.ESyncLevel.slL1,
            [In] int LimitResults = 0);

        [DispId(38)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string QuerySyncToken(
            [In, MarshalAs(UnmanagedType.BStr)] string ABURL);

        /// <summary>
        /// Every statistic is an int out parameter; the two bool inputs choose whether the modify
        /// and delete counters are filled.
        /// </summary>
        [DispId(39)]
        void MultiQueryGoogleTest(
            [In, MarshalAs(UnmanagedType.Interface)] CardDavAddressBook AddressBook,
            [In, MarshalAs(UnmanagedType.BStr)] string Filename,
            [In] int MaxRequests,
            out int StatsAdded,
            out int StatsAddErrors,
            [In] bool bModifyTest,
            out int StatsModified,
            out int StatsModifyErrors,
            [In] bool bDeleteTest,
            out int StatsDeleted,
            out int StatsDeleteErrors);

        [DispId(40)]
        void MultiQueryiCloudTest(
            [In, MarshalAs(UnmanagedType.Interface)] CardDavAddressBook AddressBook,
            [In, MarshalAs(UnmanagedType.BStr)] string Filename,
            [In] int MaxRequests,
            out int StatsAdded,
            out int StatsAddErrors,
            [In] bool bModifyTest,
            out int StatsModified,
            out int StatsModifyErrors,
            [In] bool bDeleteTest,
            out int StatsDeleted,
            out int StatsDeleteErrors);
    }

    [ComImport]
    [Guid("8087114A-06A8-4316-89C1-120DA45BA1D5")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [TypeLibType(4160 /* TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual */)]
    public interface ICardDavItem
    {
        [DispId(11)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetNameExtFromURL(
            [In] bool EnsureExt = true);
    }

    /// <summary>
    /// A ComImport interface that derives from another must redeclare the base members first and in
    /// the same order, because .NET does not merge the base vtable; that is why GetNameExtFromURL
    /// repeats here with the same DispId.
    /// </summary>
    [ComImport]
    [Guid("B32D153C-4A34-467E-A7D3-0C0717F68A04")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [TypeLibType(4160 /* TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual */)]
    public interface ICardDavContact : ICardDavItem
    {
        [DispId(11)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetNameExtFromURL(
            [In] bool EnsureExt = true);

        /// <summary>
        /// The code page defaults to 65001 when the caller does not pass one.
        /// </summary>
        [DispId(31)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetVCardAsText(
            [In] int nCodePage = 65001);
    }

    [ComImport]
    [Guid("8838ECBC-D728-46CF-97D8-E2FB53868177")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [TypeLibType(4160 /* TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual */)]
    public interface ICardDavItems
    {
        [DispId(11)]
        Array GetHrefArray();
    }

    [ComImport]
    [Guid("A9F8ECDB-0829-4877-ADB8-1145CCCFB342")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [TypeLibType(4160 /* TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual */)]
    public interface ICardDavContacts
    {
        [DispId(11)]
        Array GetHrefArray();

        /// <summary>
        /// Both flags default to true, so a bare call appends the trailing zero and asks for CR LF
        /// line ends.
        /// </summary>
        [DispId(12)]
        Array GetVCardsAsBinary(
            [In] bool AppendZeroAtEnd = true,
            [In] bool bEnsureCrLf = true);

        [DispId(13)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetVCardsAsText(
            [In] int nCodePage = 65001,
            [In] bool bEnsureCrLf = true);
    }

    [ComImport]
    [Guid("9775B461-F280-416C-AD54-F888B4A8E82B")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [TypeLibType(4160 /* TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual */)]
    public interface ICardDavAddressBook
    {
        [DispId(10)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string ToString(
            [In] bool bMultiLine);
    }

    // ICardDavReaderProgress: callback interface implemented by the caller
    [ComImport]
    [Guid("EB3F94CE-730B-4837-A9DC-EBD2425C9C17")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [TypeLibType(384 /* TypeLibTypeFlags.FOleAutomation | TypeLibTypeFlags.FNonExtensible */)]
    public interface ICardDavReaderProgress
    {
        /// <summary>
        /// The interface is IUnknown-based and every method is PreserveSig with a void return, so
        /// each vtable slot returns nothing, not an HRESULT, and a callback cannot report failure
        /// back to the reader.
        /// </summary>
        [PreserveSig]
        void OnDownloadBegin();

        [PreserveSig]
        void OnContactsDownloadBegin(int cContacts);

        [PreserveSig]
        void OnContactsDownloadProgress(int cDownloadedContacts, int cDowloadedBytes);

        [PreserveSig]
        void OnContactsDownloadEnd(int cDownloadedContacts);

        [PreserveSig]
        void OnPhotosDownloadStart(int cPhotos);

        [PreserveSig]
        void OnPhotoDownloadStart(int iPhoto);

        [PreserveSig]
        void OnPhotoDownloadProgress(int iPhoto, int cbBytes);

        /// <summary>
        /// hr arrives as a raw HRESULT in an int, describing how the download of photo iPhoto
        /// ended.
        /// </summary>
        [PreserveSig]
        void OnPhotoDownloadEnd(int iPhoto, [MarshalAs(UnmanagedType.Error)] int hr);

        [PreserveSig]
        void OnPhotosDownloadEnd(int cPhotos, int cErrors);

        [PreserveSig]
        void OnDownloadEnd();

        [PreserveSig]
        void OnWaitResponse();
    }

    // GoogleOAuth2Token: CoClass declaration
    [Guid("1F23D986-2052-4D35-AC44-94FC82C91C0A")]
    [ClassInterface(ClassInterfaceType.None)]
    public class GoogleOAuth2TokenClass : IGoogleOAuth2Token, GoogleOAuth2Token
    {
        /// <summary>
        /// These five internal fields are read by the methods below but never assigned by this
        /// class, apart from the two token fields.
        /// </summary>
        internal SessionClass m_session;
        internal string m_sClientID;
        internal string m_sClientSecret;
        internal string m_sAccessToken;
        internal string m_sRefreshToken;
        /// <summary>
        /// The client of the latest query, kept only so AbortQuery can cancel a request that is
        /// still running.
        /// </summary>
        private DavClient m_dav;

        /// <summary>
        /// Free-text description persisted with the tokens; QueryDisplayInfoFromCardDAV fills it
        /// from the principal URL.
        /// </summary>
        public virtual string DisplayInfo { get; set; }

        private static string RedirectURI(EGoogleOAuth2RedirectURI eUri)
        {
            // Only goauOauth2Oob selects the out-of-band redirect; any other enum value falls back
            // to the localhost redirect.
            return eUri == EGoogleOAuth2RedirectURI.goauOauth2Oob ? "urn:ietf:wg:oauth:2.0:oob" : "http://localhost";
        }

        private DavClient Client(string url, IDavRequestProgress pProgress, IDavAuth auth)
        {
            // Each call replaces m_dav, so AbortQuery always targets the most recently created
            // client.
            return m_dav = new DavClient(m_session, url, auth) { RequestProgress = pProgress };
        }

        /// <summary>POSTs a grant to the token endpoint and keeps the tokens it answers with.</summary>
        private void QueryToken(string grant, IDavRequestProgress pProgress)
        {
            // The token endpoint is called with no auth object, since the client credentials
            // travel in the form body.
            DavClient dav = Client(Settings.Get(Settings.GoogleTokenURL), pProgress, null);
            // grant already holds its own escaped key=value pairs; the client id and secret are
            // appended after it, with null turned into an empty value.
            string form = grant + "&client_id=" + Uri.EscapeDataString(m_sClientID ?? "") + "&client_secret=" + Uri.EscapeDataString(m_sClientSecret ?? "");
            DavClient.Response response = dav.Check("POST", dav.ServerURL, Encoding.UTF8.GetBytes(form), "application/x-www-form-urlencoded");
            // The response body must be a JSON object, because it is deserialized straight into a
            // dictionary.
            Dictionary<string, object> json = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(response.Text);
            object value;
            // A missing, empty or non-string access_token raises a COMException carrying
            // errPropNotFound, and the stored tokens stay as they were.
            if (!json.TryGetValue("access_token", out value) || string.IsNullOrEmpty(value as string))
                throw new COMException("access_token", (int)ECardDavErrors.errPropNotFound);
            m_sAccessToken = (string)value;
            // The refresh token is only replaced when the answer holds a non-empty one, so a
            // refresh reply without it keeps the earlier refresh token.
            if (json.TryGetValue("refresh_token", out value) && !string.IsNullOrEmpty(value as string)) m_sRefreshToken = (string)value;
        }

        [DispId(1)]
        public virtual void Clear()
        {
            // Client id, secret and session are kept; only the token data and display text are
            // reset.
            m_sAccessToken = m_sRefreshToken = null;
            DisplayInfo = null;
        }

        [DispId(2)]
        public virtual void RegSave([In, MarshalAs(UnmanagedType.BStr)] string bsRegPath, [In, MarshalAs(UnmanagedType.BStr)] string bsRegName)
        {
            // Nulls are written as empty strings so the entry always has exactly three fields in a
            // fixed order.
            Settings.Save(m_session, bsRegPath, bsRegName, new[] { m_sAccessToken ?? "", m_sRefreshToken ?? "", DisplayInfo ?? "" });
        }

        [DispId(3)]
        public virtual void RegLoad([In, MarshalAs(UnmanagedType.BStr)] string bsRegPath, [In, MarshalAs(UnmanagedType.BStr)] string bsRegName)
        {
            string[] fields = Settings.Load(m_session, bsRegPath, bsRegName);
            // Clearing first means a missing or short entry leaves the object empty, never holding
            // half-old values.
            Clear();
            if (fields == null || fields.Length < 3) return;
            m_sAccessToken = fields[0];
            m_sRefreshToken = fields[1];
            // Values saved as empty strings load back as empty, not null; IsEmpty treats both
            // alike.
            DisplayInfo = fields[2];
        }

        [DispId(4)]
        public virtual bool IsRegSaved([In, MarshalAs(UnmanagedType.BStr)] string bsRegPath, [In, MarshalAs(UnmanagedType.BStr)] string bsRegName)
        {
            // Reports only whether Settings.Load returned a non-null array, without checking the
            // field count RegLoad relies on.
            return Settings.Load(m_session, bsRegPath, bsRegName) != null;
        }

        [DispId(20)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual string GetRequestURL(
            [In, ComAliasName("CardDav4Team.EGoogleOAuth2Scope")] EGoogleOAuth2Scope eScope,
            [In, ComAliasName("CardDav4Team.EGoogleOAuth2RedirectURI")] EGoogleOAuth2RedirectURI eUri)
        {
            // Maps the enum to a redirect string and reuses GetRequestURL2, so both forms build
            // the same URL.
            return GetRequestURL2(eScope, RedirectURI(eUri));
        }

        [DispId(26)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual string GetRequestURL2(
            [In, ComAliasName("CardDav4Team.EGoogleOAuth2Scope")] EGoogleOAuth2Scope eScope,
            [In, MarshalAs(UnmanagedType.BStr)] string bsUri)
        {
            // Each flag bit adds one scope; with CardDAV and email bits set, two scopes are joined
            // by a single space, which EscapeDataString turns into %20.
            List<string> scopes = new List<string>();
            if ((eScope & EGoogleOAuth2Scope.goasCardDAV) != 0) scopes.Add("https://www.googleapis.com/auth/carddav");
            if ((eScope & EGoogleOAuth2Scope.goasCalDAV) != 0) scopes.Add("https://www.googleapis.com/auth/calendar");
            if ((eScope & EGoogleOAuth2Scope.scope_userinfo_email) != 0) scopes.Add("https://www.googleapis.com/auth/userinfo.email");
            // access_type=offline asks the endpoint for a refresh token, and prompt=consent
            // repeats the consent step so one is issued again.
            return Settings.Get(Settings.GoogleAuthURL) + "?response_type=code&access_type=offline&prompt=consent"
                + "&client_id=" + Uri.EscapeDataString(m_sClientID ?? "") + "&redirect_uri=" + Uri.EscapeDataString(bsUri ?? "")
                + "&scope=" + Uri.EscapeDataString(string.Join(" ", scopes));
        }

        [DispId(21)]
        public virtual void QueryCreate(
            [In, MarshalAs(UnmanagedType.BStr)] string bsAuthCode,
            [In, ComAliasName("CardDav4Team.EGoogleOAuth2RedirectURI")] EGoogleOAuth2RedirectURI eUri,
            [In, MarshalAs(UnmanagedType.Interface)] IDavRequestProgress pProgress)
        {
            // The redirect must be the same value used in GetRequestURL, since the OAuth2 token
            // request has to repeat the redirect_uri of the authorization request.
            QueryCreateEx(bsAuthCode, RedirectURI(eUri), pProgress);
        }

        [DispId(27)]
        public virtual void QueryCreateEx(
            [In, MarshalAs(UnmanagedType.BStr)] string bsAuthCode,
            [In, MarshalAs(UnmanagedType.BStr)] string bsUri,
            [In, MarshalAs(UnmanagedType.Interface)] IDavRequestProgress pProgress)
        {
            // The old tokens are discarded before the exchange, so a failed exchange leaves the
            // object empty.
            Clear();
            QueryToken("grant_type=authorization_code&code=" + Uri.EscapeDataString(bsAuthCode ?? "") + "&redirect_uri=" + Uri.EscapeDataString(bsUri ?? ""), pProgress);
        }

        [DispId(28)]
        public virtual void QueryDisplayInfoFromCardDAV(
            [In, MarshalAs(UnmanagedType.Interface)] IDavRequestProgress pProgress)
        {
            // This token object itself is handed to the client as its auth.
            DavClient dav = Client(Settings.Get(Settings.GoogleCardDavURL), pProgress, this);
            DavClient.Response response;
            // Depth "0" limits the PROPFIND to the server URL itself, so only the first returned
            // item is consulted.
            List<DavClient.Item> items = dav.Xml("PROPFIND", dav.ServerURL, "0", DavClient.Propfind("<d:current-user-principal/>"), out response);
            string principal = items.Count == 0 ? null : items[0].PropHref(DavClient.NsDav, "current-user-principal");
            if (string.IsNullOrEmpty(principal)) throw new COMException("current-user-principal", (int)ECardDavErrors.errPropNotFound);
            // A trailing slash is trimmed before splitting, so "/a/b/name%20x/" yields the last
            // segment "name%20x", unescaped to "name x".
            string[] segments = principal.TrimEnd('/').Split('/');
            DisplayInfo = Uri.UnescapeDataString(segments[segments.Length - 1]);
        }

        [DispId(22)]
        public virtual void QueryRefresh(
            [In, MarshalAs(UnmanagedType.Interface)] IDavRequestProgress pProgress)
        {
            // Unlike QueryCreateEx this does not clear first, so a failed refresh keeps the
            // current tokens; a missing refresh token is sent as an empty value.
            QueryToken("grant_type=refresh_token&refresh_token=" + Uri.EscapeDataString(m_sRefreshToken ?? ""), pProgress);
        }

        [DispId(23)]
        public virtual void AbortQuery()
        {
            // The field is read once so the null check and the Abort call act on the same client
            // even if another query replaces m_dav meanwhile.
            DavClient dav = m_dav;
            if (dav != null) dav.Abort();
        }

        [DispId(24)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual GoogleOAuth2Token Clone()
        {
            // A shallow copy: strings are shared as-is, and the copy starts with the same session
            // and last-client references, though later queries on either object update only its
            // own m_dav.
            return (GoogleOAuth2Token)MemberwiseClone();
        }

        [DispId(25)]
        public virtual bool IsEmpty()
        {
            // True only when both tokens are null or empty; client id, secret and DisplayInfo do
            // not count.
            return string.IsNullOrEmpty(m_sAccessToken) && string.IsNullOrEmpty(m_sRefreshToken);
        }
    }

}
