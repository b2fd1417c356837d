/*
 * Managed entry point to the component's CardDAV operations; every member is an extern COM call
 * identified by its dispatch ID, so the work is done by the component and any failure it reports
 * comes back as a COM exception. The outputs feed the inputs along the parameter names.
 * QueryPrincipalURLs gives a principal URL, QueryAddressBookHomeSetURL turns that into a home-set
 * URL, and QueryAddressBooks lists the address books under it. QueryItems, QueryContacts and the
 * add, modify and delete calls then work on an address book URL or a contact URL. QuerySyncToken
 * and QueryChangedItems support fetching only changes since a stored token.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
namespace CardDav4Team
{
	[ComImport]
	[Guid("79ECCFBF-941D-4C51-B2CE-3CCC0EACE9AE")]
	[ClassInterface(ClassInterfaceType.None)]
	public class CardDavClass : ICardDav, CardDav
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(21)]
		public virtual extern void AbortQuery();

		/// <summary>
		/// Returns three URLs through out strings. MakeAbsolute defaults to true, and QueryUrl is
		/// marshalled as a VARIANT and may be omitted.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(22)]
		public virtual extern void QueryPrincipalURLs([MarshalAs(UnmanagedType.BStr)] out string PrincipalURL, [MarshalAs(UnmanagedType.BStr)] out string CurrentUserPrincipalURL, [MarshalAs(UnmanagedType.BStr)] out string RedirectedURL, [Optional][DefaultParameterValue(true)][In] bool MakeAbsolute, [Optional][In][MarshalAs(UnmanagedType.Struct)] object QueryUrl);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(23)]
		public virtual extern void QueryOptions([In][MarshalAs(UnmanagedType.BStr)] string URL, [MarshalAs(UnmanagedType.BStr)] out string Allow, [MarshalAs(UnmanagedType.BStr)] out string DAV);

		/// <summary>
		/// Takes a principal URL such as the one from QueryPrincipalURLs and returns the
		/// ABHomeSetURL that QueryAddressBooks expects; MakeAbsolute defaults to true here as well.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(24)]
		public virtual extern void QueryAddressBookHomeSetURL([In][MarshalAs(UnmanagedType.BStr)] string PrincipalURL, [MarshalAs(UnmanagedType.BStr)] out string ABHomeSetURL, [In] bool MakeAbsolute = true);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(25)]
		[return: MarshalAs(UnmanagedType.Interface)]
		public virtual extern CardDavAddressBooks QueryAddressBooks([In][MarshalAs(UnmanagedType.BStr)] string ABHomeSetURL);

		/// <summary>
		/// Flag value 64 is TypeLibFuncFlags.FHidden, so type library browsers hide this method,
		/// but C# code can still call it.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(26)]
		[TypeLibFunc(64)]
		public virtual extern void QueryAddAddressBook([In][MarshalAs(UnmanagedType.BStr)] string ABURL, [In][MarshalAs(UnmanagedType.BStr)] string DisplayName, [In][MarshalAs(UnmanagedType.BStr)] string Description);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(27)]
		[return: MarshalAs(UnmanagedType.Interface)]
		public virtual extern CardDavItems QueryItems([In][MarshalAs(UnmanagedType.BStr)] string AddressBookURL);

		/// <summary>
		/// bAppendZeroAtEnd defaults to true; QueryContactVCardAsText takes the same contact URL
		/// and returns a string instead of an array.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(28)]
		public virtual extern Array QueryContactVCardAsBinary([In][MarshalAs(UnmanagedType.BStr)] string bsContactURL, [In] bool bAppendZeroAtEnd = true);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(29)]
		[return: MarshalAs(UnmanagedType.BStr)]
		public virtual extern string QueryContactVCardAsText([In][MarshalAs(UnmanagedType.BStr)] string bsContactURL);

		/// <summary>
		/// arHrefs selects which contacts to fetch, in the same form as the array GetHrefArray
		/// returns on CardDavItems; arProps may be omitted.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(30)]
		[return: MarshalAs(UnmanagedType.Interface)]
		public virtual extern CardDavContacts QueryContacts([In][MarshalAs(UnmanagedType.BStr)] string bsAddressBookURL, [In] Array arHrefs, [Optional][In] Array arProps);

		/// <summary>
		/// Works on a contact object rather than a URL and returns a bool. CropICloudPhoto defaults
		/// to true, which matches the crop bit set in ECardDavReaderFlags.cdrfDefault.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(31)]
		public virtual extern bool QueryContactPhoto([MarshalAs(UnmanagedType.Interface)][In] CardDavContact Contact, [In] bool CropICloudPhoto = true);

		/// <summary>
		/// The filter is passed as one XML string; vCardProps is optional, like arProps in
		/// QueryContacts.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(32)]
		[return: MarshalAs(UnmanagedType.Interface)]
		public virtual extern CardDavContacts QueryFindContacts([In][MarshalAs(UnmanagedType.BStr)] string AddressBookURL, [In][MarshalAs(UnmanagedType.BStr)] string FilterXML, [Optional][In] Array vCardProps);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(33)]
		public virtual extern void QueryDeleteContact([In][MarshalAs(UnmanagedType.BStr)] string bsContactURL);

		/// <summary>
		/// The address book is passed as an object, not a URL. eMethod defaults to acmDefault (0)
		/// and PUT_bIfNoneMatchHeader to true, and the call returns a CardDavContact.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(34)]
		[return: MarshalAs(UnmanagedType.Interface)]
		public virtual extern CardDavContact QueryAddContact([MarshalAs(UnmanagedType.Interface)][In] CardDavAddressBook AddressBook, [In] Array vCard, [In][ComAliasName("CardDav4Team.EAddContactMethod")] EAddContactMethod eMethod = EAddContactMethod.acmDefault, [In] bool PUT_bIfNoneMatchHeader = true);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(35)]
		public virtual extern void QueryModifyContact([MarshalAs(UnmanagedType.Interface)][In] CardDavContact Contact, [In][ComAliasName("CardDav4Team.EUpdateContactREV")] EUpdateContactREV eUpdateREV, [In] bool bMatchETag);

		/// <summary>
		/// Unlike QueryModifyContact, which takes a contact object and a bool ETag check, this
		/// variant takes the contact URL, the vCard array and an ETag string, and returns the new
		/// ETag through pbsNewETag.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(36)]
		public virtual extern void QueryModifyContact2([In][MarshalAs(UnmanagedType.BStr)] string bsContactURL, [In] Array vCard, [In][ComAliasName("CardDav4Team.EUpdateContactREV")] EUpdateContactREV eUpdateREV, [In][MarshalAs(UnmanagedType.BStr)] string bsMatchETag, [MarshalAs(UnmanagedType.BStr)] out string pbsNewETag);

		/// <summary>
		/// Takes a sync token, for example from QuerySyncToken or the SyncTokenLast of an earlier
		/// call. It returns the changed items, the deleted items and the token to pass next time;
		/// ESyncLevel defaults to slL1 (1) and LimitResults to 0.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(37)]
		public virtual extern void QueryChangedItems([In][MarshalAs(UnmanagedType.BStr)] string ABURL, [In][MarshalAs(UnmanagedType.BStr)] string SyncToken, [MarshalAs(UnmanagedType.BStr)] out string SyncTokenLast, [MarshalAs(UnmanagedType.Interface)] out CardDavItems ChangedItems, [MarshalAs(UnmanagedType.Interface)] out CardDavItems DeletedItems, [In][ComAliasName("CardDav4Team.ESyncLevel")] ESyncLevel ESyncLevel = ESyncLevel.slL1, [In] int LimitResults = 0);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(38)]
		[return: MarshalAs(UnmanagedType.BStr)]
		public virtual extern string QuerySyncToken([In][MarshalAs(UnmanagedType.BStr)] string ABURL);

		/// <summary>
		/// This test method and MultiQueryiCloudTest share one signature. They take an address
		/// book, a file name and MaxRequests, and report added, modified and deleted counts with
		/// their error counts through out ints; bModifyTest and bDeleteTest are inputs.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(39)]
		public virtual extern void MultiQueryGoogleTest([In][MarshalAs(UnmanagedType.Interface)] CardDavAddressBook AddressBook, [In][MarshalAs(UnmanagedType.BStr)] string Filename, [In] int MaxRequests, out int StatsAdded, out int StatsAddErrors, [In] bool bModifyTest, out int StatsModified, out int StatsModifyErrors, [In] bool bDeleteTest, out int StatsDeleted, out int StatsDeleteErrors);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(40)]
		public virtual extern void MultiQueryiCloudTest([In][MarshalAs(UnmanagedType.Interface)] CardDavAddressBook AddressBook, [In][MarshalAs(UnmanagedType.BStr)] string Filename, [In] int MaxRequests, out int StatsAdded, out int StatsAddErrors, [In] bool bModifyTest, out int StatsModified, out int StatsModifyErrors, [In] bool bDeleteTest, out int StatsDeleted, out int StatsDeleteErrors);
	}
}
