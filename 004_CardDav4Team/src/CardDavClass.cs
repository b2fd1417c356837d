/*
 * Managed entry point to the CardDAV operations; each member sends its WebDAV requests through the
 * session's DavClient, and any failure comes back as a COM exception whose HRESULT carries the HTTP
 * status or the abort. The outputs feed the inputs along the parameter names.
 * QueryPrincipalURLs gives a principal URL, QueryAddressBookHomeSetURL turns that into a home-set
 * URL, and QueryAddressBooks lists the address books under it. QueryItems, QueryContacts and the
 * add, modify and delete calls then work on an address book URL or a contact URL. QuerySyncToken
 * and QueryChangedItems support fetching only changes since a stored token.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using System.Xml;
namespace CardDav4Team
{
	[Guid("79ECCFBF-941D-4C51-B2CE-3CCC0EACE9AE")]
	[ClassInterface(ClassInterfaceType.None)]
	public class CardDavClass : ICardDav, CardDav
	{
		internal DavClient m_dav;

		private static string AddressData(Array arProps)
		{
			if (arProps == null || arProps.Length == 0) return "<c:address-data/>";
			StringBuilder sb = new StringBuilder("<c:address-data>");
			foreach (object prop in arProps) sb.Append("<c:prop name=\"").Append(DavClient.Escape(prop.ToString())).Append("\"/>");
			return sb.Append("</c:address-data>").ToString();
		}

		private static CardDavContactsClass Contacts(string baseURL, List<DavClient.Item> items)
		{
			CardDavContactsClass contacts = new CardDavContactsClass();
			foreach (DavClient.Item item in items)
			{
				string card = item.PropText(DavClient.NsCard, "address-data");
				if (card != null)
					contacts.m_items.Add(new CardDavContactClass { m_sURL = DavClient.Absolute(baseURL, item.Href), m_sETag = item.PropText(DavClient.NsDav, "getetag"), m_arVCard = Encoding.UTF8.GetBytes(card) });
			}
			return contacts;
		}

		private static string SyncTokenOf(byte[] body)
		{
			XmlDocument doc = new XmlDocument { XmlResolver = null };
			using (MemoryStream stream = new MemoryStream(body)) doc.Load(stream);
			foreach (XmlNode node in doc.DocumentElement.ChildNodes)
				if (node.LocalName == "sync-token" && node.NamespaceURI == DavClient.NsDav) return node.InnerText.Trim();
			return null;
		}

		/// <summary>REPORT addressbook-multiget in batches of 50; progress gets the contacts and bytes so far.</summary>
		internal CardDavContactsClass Multiget(string abURL, Array arHrefs, Array arProps, Action<int, int> progress)
		{
			CardDavContactsClass result = new CardDavContactsClass();
			string[] hrefs = arHrefs.Cast<object>().Select(href => new Uri(new Uri(abURL), href.ToString()).AbsolutePath).ToArray();
			int cBytes = 0;
			for (int i = 0; i < hrefs.Length; i += 50)
			{
				StringBuilder body = new StringBuilder("<c:addressbook-multiget" + DavClient.NsDecl + "><d:prop><d:getetag/>" + AddressData(arProps) + "</d:prop>");
				foreach (string href in hrefs.Skip(i).Take(50)) body.Append("<d:href>").Append(DavClient.Escape(href)).Append("</d:href>");
				DavClient.Response response;
				List<DavClient.Item> items = m_dav.Xml("REPORT", abURL, "1", body.Append("</c:addressbook-multiget>").ToString(), out response);
				cBytes += response.Body.Length;
				result.m_items.AddRange(Contacts(response.Url, items).m_items);
				if (progress != null) progress(result.m_items.Count, cBytes);
			}
			return result;
		}

		/// <summary>The address books at the server URL: the URL itself when it is one, else those of the user's home set.</summary>
		internal List<string> FindAddressBooks()
		{
			DavClient.Response response;
			List<DavClient.Item> items = m_dav.Xml("PROPFIND", m_dav.ServerURL, "0", DavClient.Propfind("<d:resourcetype/>"), out response);
			XmlElement type = items.Count == 0 ? null : items[0].Prop(DavClient.NsDav, "resourcetype");
			if (type != null && type.GetElementsByTagName("addressbook", DavClient.NsCard).Count > 0) return new List<string> { response.Url };
			string principal, current, redirected, home;
			QueryPrincipalURLs(out principal, out current, out redirected, true, m_dav.ServerURL);
			QueryAddressBookHomeSetURL(principal, out home, true);
			return ((CardDavAddressBooksClass)QueryAddressBooks(home)).m_items.ConvertAll(book => book.m_sURL);
		}

		private void MultiQueryTest(CardDavAddressBook AddressBook, string Filename, int MaxRequests, out int StatsAdded, out int StatsAddErrors, bool bModifyTest, out int StatsModified, out int StatsModifyErrors, bool bDeleteTest, out int StatsDeleted, out int StatsDeleteErrors)
		{
			StatsAdded = StatsAddErrors = StatsModified = StatsModifyErrors = StatsDeleted = StatsDeleteErrors = 0;
			List<CardDavContact> added = new List<CardDavContact>();
			foreach (string card in VCardText.Split(VCardText.Decode(File.ReadAllBytes(Filename))).Take(MaxRequests))
			{
				try { added.Add(QueryAddContact(AddressBook, Encoding.UTF8.GetBytes(card))); StatsAdded++; }
				catch (COMException ex) when (!DavClient.IsFatal(ex)) { StatsAddErrors++; }
			}
			foreach (CardDavContact contact in added)
			{
				if (bModifyTest)
				{
					try { QueryModifyContact(contact, EUpdateContactREV.ucrYes, true); StatsModified++; }
					catch (COMException ex) when (!DavClient.IsFatal(ex)) { StatsModifyErrors++; }
				}
				if (bDeleteTest)
				{
					try { QueryDeleteContact(contact.URL); StatsDeleted++; }
					catch (COMException ex) when (!DavClient.IsFatal(ex)) { StatsDeleteErrors++; }
				}
			}
		}

		[DispId(21)]
		public virtual void AbortQuery()
		{
			m_dav.Abort();
		}

		/// <summary>
		/// Returns three URLs through out strings. MakeAbsolute defaults to true, and QueryUrl is
		/// marshalled as a VARIANT and may be omitted.
		/// </summary>
		[DispId(22)]
		public virtual void QueryPrincipalURLs([MarshalAs(UnmanagedType.BStr)] out string PrincipalURL, [MarshalAs(UnmanagedType.BStr)] out string CurrentUserPrincipalURL, [MarshalAs(UnmanagedType.BStr)] out string RedirectedURL, [Optional][DefaultParameterValue(true)][In] bool MakeAbsolute, [Optional][In][MarshalAs(UnmanagedType.Struct)] object QueryUrl)
		{
			string url = QueryUrl as string;
			if (string.IsNullOrEmpty(url)) url = m_dav.ServerURL;
			string body = DavClient.Propfind("<d:current-user-principal/><d:principal-URL/>");
			DavClient.Response response = null;
			string requested = url;
			if (new Uri(url).AbsolutePath == "/")
			{
				// RFC 6764: the server root redirects /.well-known/carddav to the CardDAV context
				requested = DavClient.Absolute(url, "/.well-known/carddav");
				response = m_dav.Send("PROPFIND", requested, Encoding.UTF8.GetBytes(DavClient.XmlHead + body), "application/xml; charset=utf-8", "0");
				if (response.Status == 401 || response.Status == 403) throw m_dav.Fail(response);
				if (response.Status != 207) response = null;
			}
			if (response == null)
			{
				requested = url;
				response = m_dav.Check("PROPFIND", url, Encoding.UTF8.GetBytes(DavClient.XmlHead + body), "application/xml; charset=utf-8", "0");
			}
			RedirectedURL = response.Url == requested ? "" : response.Url;
			List<DavClient.Item> items = DavClient.Parse(response.Body);
			CurrentUserPrincipalURL = items.Count == 0 ? null : items[0].PropHref(DavClient.NsDav, "current-user-principal");
			PrincipalURL = items.Count == 0 ? null : items[0].PropHref(DavClient.NsDav, "principal-URL") ?? CurrentUserPrincipalURL;
			if (string.IsNullOrEmpty(PrincipalURL)) throw new COMException("current-user-principal", (int)ECardDavErrors.errPropNotFound);
			if (MakeAbsolute)
			{
				PrincipalURL = DavClient.Absolute(response.Url, PrincipalURL);
				if (CurrentUserPrincipalURL != null) CurrentUserPrincipalURL = DavClient.Absolute(response.Url, CurrentUserPrincipalURL);
			}
		}

		[DispId(23)]
		public virtual void QueryOptions([In][MarshalAs(UnmanagedType.BStr)] string URL, [MarshalAs(UnmanagedType.BStr)] out string Allow, [MarshalAs(UnmanagedType.BStr)] out string DAV)
		{
			DavClient.Response response = m_dav.Check("OPTIONS", URL);
			Allow = response.Headers["Allow"];
			DAV = response.Headers["DAV"];
		}

		/// <summary>
		/// Takes a principal URL such as the one from QueryPrincipalURLs and returns the
		/// ABHomeSetURL that QueryAddressBooks expects; MakeAbsolute defaults to true here as well.
		/// </summary>
		[DispId(24)]
		public virtual void QueryAddressBookHomeSetURL([In][MarshalAs(UnmanagedType.BStr)] string PrincipalURL, [MarshalAs(UnmanagedType.BStr)] out string ABHomeSetURL, [In] bool MakeAbsolute = true)
		{
			DavClient.Response response;
			List<DavClient.Item> items = m_dav.Xml("PROPFIND", PrincipalURL, "0", DavClient.Propfind("<c:addressbook-home-set/>"), out response);
			ABHomeSetURL = items.Count == 0 ? null : items[0].PropHref(DavClient.NsCard, "addressbook-home-set");
			if (string.IsNullOrEmpty(ABHomeSetURL)) throw new COMException("addressbook-home-set", (int)ECardDavErrors.errPropNotFound);
			if (MakeAbsolute) ABHomeSetURL = DavClient.Absolute(response.Url, ABHomeSetURL);
		}

		[DispId(25)]
		[return: MarshalAs(UnmanagedType.Interface)]
		public virtual CardDavAddressBooks QueryAddressBooks([In][MarshalAs(UnmanagedType.BStr)] string ABHomeSetURL)
		{
			DavClient.Response response;
			List<DavClient.Item> items = m_dav.Xml("PROPFIND", ABHomeSetURL, "1", DavClient.Propfind("<d:resourcetype/><d:displayname/><c:addressbook-description/>"), out response);
			CardDavAddressBooksClass books = new CardDavAddressBooksClass();
			foreach (DavClient.Item item in items)
			{
				XmlElement type = item.Prop(DavClient.NsDav, "resourcetype");
				if (type == null || type.GetElementsByTagName("addressbook", DavClient.NsCard).Count == 0) continue;
				string url = DavClient.Absolute(response.Url, item.Href);
				string name = item.PropText(DavClient.NsDav, "displayname");
				books.m_items.Add(new CardDavAddressBookClass { m_sURL = url, m_sDisplayName = string.IsNullOrEmpty(name) ? Uri.UnescapeDataString(new Uri(url).Segments.Last().TrimEnd('/')) : name, m_sDescription = item.PropText(DavClient.NsCard, "addressbook-description") });
			}
			return books;
		}

		/// <summary>
		/// Flag value 64 is TypeLibFuncFlags.FHidden, so type library browsers hide this method,
		/// but C# code can still call it.
		/// </summary>
		[DispId(26)]
		[TypeLibFunc(64)]
		public virtual void QueryAddAddressBook([In][MarshalAs(UnmanagedType.BStr)] string ABURL, [In][MarshalAs(UnmanagedType.BStr)] string DisplayName, [In][MarshalAs(UnmanagedType.BStr)] string Description)
		{
			string body = "<d:mkcol" + DavClient.NsDecl + "><d:set><d:prop><d:resourcetype><d:collection/><c:addressbook/></d:resourcetype><d:displayname>" + DavClient.Escape(DisplayName)
				+ "</d:displayname><c:addressbook-description>" + DavClient.Escape(Description) + "</c:addressbook-description></d:prop></d:set></d:mkcol>";
			m_dav.Check("MKCOL", ABURL, Encoding.UTF8.GetBytes(DavClient.XmlHead + body), "application/xml; charset=utf-8");
		}

		[DispId(27)]
		[return: MarshalAs(UnmanagedType.Interface)]
		public virtual CardDavItems QueryItems([In][MarshalAs(UnmanagedType.BStr)] string AddressBookURL)
		{
			DavClient.Response response;
			List<DavClient.Item> items = m_dav.Xml("PROPFIND", AddressBookURL, "1", DavClient.Propfind("<d:resourcetype/><d:getetag/><d:getcontenttype/>"), out response);
			CardDavItemsClass result = new CardDavItemsClass();
			foreach (DavClient.Item item in items)
			{
				XmlElement type = item.Prop(DavClient.NsDav, "resourcetype");
				if (type != null && type.GetElementsByTagName("collection", DavClient.NsDav).Count > 0) continue;
				string url = DavClient.Absolute(response.Url, item.Href);
				if (DavClient.SameUrl(url, response.Url)) continue;
				result.m_items.Add(new CardDavItemClass { m_sURL = url, m_sETag = item.PropText(DavClient.NsDav, "getetag") });
			}
			return result;
		}

		/// <summary>
		/// bAppendZeroAtEnd defaults to true; QueryContactVCardAsText takes the same contact URL
		/// and returns a string instead of an array.
		/// </summary>
		[DispId(28)]
		public virtual Array QueryContactVCardAsBinary([In][MarshalAs(UnmanagedType.BStr)] string bsContactURL, [In] bool bAppendZeroAtEnd = true)
		{
			byte[] data = m_dav.Check("GET", bsContactURL).Body;
			if (bAppendZeroAtEnd) Array.Resize(ref data, data.Length + 1);
			return data;
		}

		[DispId(29)]
		[return: MarshalAs(UnmanagedType.BStr)]
		public virtual string QueryContactVCardAsText([In][MarshalAs(UnmanagedType.BStr)] string bsContactURL)
		{
			return m_dav.Check("GET", bsContactURL).Text;
		}

		/// <summary>
		/// arHrefs selects which contacts to fetch, in the same form as the array GetHrefArray
		/// returns on CardDavItems; arProps may be omitted.
		/// </summary>
		[DispId(30)]
		[return: MarshalAs(UnmanagedType.Interface)]
		public virtual CardDavContacts QueryContacts([In][MarshalAs(UnmanagedType.BStr)] string bsAddressBookURL, [In] Array arHrefs, [Optional][In] Array arProps)
		{
			return Multiget(bsAddressBookURL, arHrefs, arProps, null);
		}

		/// <summary>
		/// Works on a contact object rather than a URL and returns a bool. CropICloudPhoto defaults
		/// to true, which matches the crop bit set in ECardDavReaderFlags.cdrfDefault.
		/// </summary>
		[DispId(31)]
		public virtual bool QueryContactPhoto([MarshalAs(UnmanagedType.Interface)][In] CardDavContact Contact, [In] bool CropICloudPhoto = true)
		{
			CardDavContactClass contact = (CardDavContactClass)Contact;
			string card = contact.Text;
			string photo = VCardText.Get(card, "PHOTO");
			if (photo == null || !(photo.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || photo.StartsWith("https://", StringComparison.OrdinalIgnoreCase))) return false;
			DavClient.Response response = m_dav.Check("GET", DavClient.Absolute(contact.m_sURL, photo));
			string type = (response.Headers["Content-Type"] ?? "image/jpeg").Split(';')[0].Trim();
			type = type.StartsWith("image/", StringComparison.OrdinalIgnoreCase) ? type.Substring(6).ToUpperInvariant() : "JPEG";
			contact.Text = VCardText.Set(card, "PHOTO", VCardText.Fold("PHOTO;ENCODING=b;TYPE=" + type + ":" + Convert.ToBase64String(response.Body)));
			return true;
		}

		/// <summary>
		/// The filter is passed as one XML string; vCardProps is optional, like arProps in
		/// QueryContacts.
		/// </summary>
		[DispId(32)]
		[return: MarshalAs(UnmanagedType.Interface)]
		public virtual CardDavContacts QueryFindContacts([In][MarshalAs(UnmanagedType.BStr)] string AddressBookURL, [In][MarshalAs(UnmanagedType.BStr)] string FilterXML, [Optional][In] Array vCardProps)
		{
			string body = "<c:addressbook-query" + DavClient.NsDecl + "><d:prop><d:getetag/>" + AddressData(vCardProps) + "</d:prop>" + FilterXML + "</c:addressbook-query>";
			DavClient.Response response;
			List<DavClient.Item> items = m_dav.Xml("REPORT", AddressBookURL, "1", body, out response);
			return Contacts(response.Url, items);
		}

		[DispId(33)]
		public virtual void QueryDeleteContact([In][MarshalAs(UnmanagedType.BStr)] string bsContactURL)
		{
			m_dav.Check("DELETE", bsContactURL);
		}

		/// <summary>
		/// The address book is passed as an object, not a URL. eMethod defaults to acmDefault (0)
		/// and PUT_bIfNoneMatchHeader to true, and the call returns a CardDavContact.
		/// </summary>
		[DispId(34)]
		[return: MarshalAs(UnmanagedType.Interface)]
		public virtual CardDavContact QueryAddContact([MarshalAs(UnmanagedType.Interface)][In] CardDavAddressBook AddressBook, [In] Array vCard, [In][ComAliasName("CardDav4Team.EAddContactMethod")] EAddContactMethod eMethod = EAddContactMethod.acmDefault, [In] bool PUT_bIfNoneMatchHeader = true)
		{
			string card = VCardText.Decode((byte[])vCard);
			string uid = VCardText.EnsureUid(ref card);
			string abURL = ((CardDavAddressBookClass)AddressBook).m_sURL;
			byte[] data = Encoding.UTF8.GetBytes(card);
			DavClient.Response response;
			string url;
			if (eMethod == EAddContactMethod.acmPOST)
			{
				response = m_dav.Check("POST", abURL, data, "text/vcard; charset=utf-8");
				url = DavClient.Absolute(response.Url, response.Headers["Location"] ?? "");
			}
			else
			{
				url = DavClient.Absolute(abURL.TrimEnd('/') + "/", VCardText.ResourceName(uid));
				response = m_dav.Check("PUT", url, data, "text/vcard; charset=utf-8", null, PUT_bIfNoneMatchHeader ? "If-None-Match" : null, "*");
			}
			return new CardDavContactClass { m_sURL = url, m_sETag = response.Headers["ETag"], m_arVCard = data };
		}

		[DispId(35)]
		public virtual void QueryModifyContact([MarshalAs(UnmanagedType.Interface)][In] CardDavContact Contact, [In][ComAliasName("CardDav4Team.EUpdateContactREV")] EUpdateContactREV eUpdateREV, [In] bool bMatchETag)
		{
			CardDavContactClass contact = (CardDavContactClass)Contact;
			string sNewETag;
			QueryModifyContact2(contact.m_sURL, contact.m_arVCard, eUpdateREV, bMatchETag ? contact.m_sETag : null, out sNewETag);
			contact.m_sETag = sNewETag;
			contact.Text = VCardText.UpdateRev(contact.Text, eUpdateREV);
		}

		/// <summary>
		/// Unlike QueryModifyContact, which takes a contact object and a bool ETag check, this
		/// variant takes the contact URL, the vCard array and an ETag string, and returns the new
		/// ETag through pbsNewETag.
		/// </summary>
		[DispId(36)]
		public virtual void QueryModifyContact2([In][MarshalAs(UnmanagedType.BStr)] string bsContactURL, [In] Array vCard, [In][ComAliasName("CardDav4Team.EUpdateContactREV")] EUpdateContactREV eUpdateREV, [In][MarshalAs(UnmanagedType.BStr)] string bsMatchETag, [MarshalAs(UnmanagedType.BStr)] out string pbsNewETag)
		{
			string card = VCardText.UpdateRev(VCardText.Decode((byte[])vCard), eUpdateREV);
			DavClient.Response response = m_dav.Check("PUT", bsContactURL, Encoding.UTF8.GetBytes(card), "text/vcard; charset=utf-8", null, string.IsNullOrEmpty(bsMatchETag) ? null : "If-Match", bsMatchETag);
			pbsNewETag = response.Headers["ETag"];
		}

		/// <summary>
		/// Takes a sync token, for example from QuerySyncToken or the SyncTokenLast of an earlier
		/// call. It returns the changed items, the deleted items and the token to pass next time;
		/// ESyncLevel defaults to slL1 (1) and LimitResults to 0.
		/// </summary>
		[DispId(37)]
		public virtual void QueryChangedItems([In][MarshalAs(UnmanagedType.BStr)] string ABURL, [In][MarshalAs(UnmanagedType.BStr)] string SyncToken, [MarshalAs(UnmanagedType.BStr)] out string SyncTokenLast, [MarshalAs(UnmanagedType.Interface)] out CardDavItems ChangedItems, [MarshalAs(UnmanagedType.Interface)] out CardDavItems DeletedItems, [In][ComAliasName("CardDav4Team.ESyncLevel")] ESyncLevel ESyncLevel = ESyncLevel.slL1, [In] int LimitResults = 0)
		{
			string body = "<d:sync-collection" + DavClient.NsDecl + "><d:sync-token>" + DavClient.Escape(SyncToken) + "</d:sync-token><d:sync-level>"
				+ (ESyncLevel == ESyncLevel.slInfinite ? "infinite" : "1") + "</d:sync-level>" + (LimitResults > 0 ? "<d:limit><d:nresults>" + LimitResults + "</d:nresults></d:limit>" : "")
				+ "<d:prop><d:getetag/></d:prop></d:sync-collection>";
			DavClient.Response response;
			List<DavClient.Item> items = m_dav.Xml("REPORT", ABURL, null, body, out response);
			CardDavItemsClass changed = new CardDavItemsClass(), deleted = new CardDavItemsClass();
			foreach (DavClient.Item item in items)
				(item.Status == 404 ? deleted : changed).m_items.Add(new CardDavItemClass { m_sURL = DavClient.Absolute(response.Url, item.Href), m_sETag = item.PropText(DavClient.NsDav, "getetag") });
			SyncTokenLast = SyncTokenOf(response.Body);
			ChangedItems = changed;
			DeletedItems = deleted;
		}

		[DispId(38)]
		[return: MarshalAs(UnmanagedType.BStr)]
		public virtual string QuerySyncToken([In][MarshalAs(UnmanagedType.BStr)] string ABURL)
		{
			List<DavClient.Item> items = m_dav.Xml("PROPFIND", ABURL, "0", DavClient.Propfind("<d:sync-token/>"));
			string token = items.Count == 0 ? null : items[0].PropText(DavClient.NsDav, "sync-token");
			if (string.IsNullOrEmpty(token)) throw new COMException("sync-token", (int)ECardDavErrors.errPropNotFound);
			return token;
		}

		/// <summary>
		/// This test method and MultiQueryiCloudTest share one signature. They take an address
		/// book, a file name and MaxRequests, and report added, modified and deleted counts with
		/// their error counts through out ints; bModifyTest and bDeleteTest are inputs.
		/// </summary>
		[DispId(39)]
		public virtual void MultiQueryGoogleTest([In][MarshalAs(UnmanagedType.Interface)] CardDavAddressBook AddressBook, [In][MarshalAs(UnmanagedType.BStr)] string Filename, [In] int MaxRequests, out int StatsAdded, out int StatsAddErrors, [In] bool bModifyTest, out int StatsModified, out int StatsModifyErrors, [In] bool bDeleteTest, out int StatsDeleted, out int StatsDeleteErrors)
		{
			MultiQueryTest(AddressBook, Filename, MaxRequests, out StatsAdded, out StatsAddErrors, bModifyTest, out StatsModified, out StatsModifyErrors, bDeleteTest, out StatsDeleted, out StatsDeleteErrors);
		}

		[DispId(40)]
		public virtual void MultiQueryiCloudTest([In][MarshalAs(UnmanagedType.Interface)] CardDavAddressBook AddressBook, [In][MarshalAs(UnmanagedType.BStr)] string Filename, [In] int MaxRequests, out int StatsAdded, out int StatsAddErrors, [In] bool bModifyTest, out int StatsModified, out int StatsModifyErrors, [In] bool bDeleteTest, out int StatsDeleted, out int StatsDeleteErrors)
		{
			MultiQueryTest(AddressBook, Filename, MaxRequests, out StatsAdded, out StatsAddErrors, bModifyTest, out StatsModified, out StatsModifyErrors, bDeleteTest, out StatsDeleted, out StatsDeleteErrors);
		}
	}
}
