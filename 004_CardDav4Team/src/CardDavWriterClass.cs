/*
 * COM class that writes vCards in bulk through WriteContactsEx. Only vCards is required. File
 * names, eDR (default drmNewest), the iCloud group UID and name, iCloudGroup_CreateIfNotExists
 * (default true) and a progress callback may all be omitted. Abort takes no arguments.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
namespace CardDav4Team
{
	[Guid("DFD88CCE-0C49-478B-A896-18D3A9BC329B")]
	[ClassInterface(ClassInterfaceType.None)]
	public class CardDavWriterClass : ICardDavWriter, CardDavWriter
	{
		internal DavClient m_dav;

		/// <summary>Adds the uploaded contacts to the iCloud group vCard (X-ADDRESSBOOKSERVER-MEMBER), creating the group if asked.</summary>
		private void WriteGroup(string book, List<CardDavContactClass> server, List<string> uids, string groupUID, string groupName, bool bCreate)
		{
			CardDavContactClass group = server.Find(contact => VCardText.IsGroup(contact.Text)
				&& (string.IsNullOrEmpty(groupUID) ? VCardText.Get(contact.Text, "FN") == groupName : VCardText.Get(contact.Text, "UID") == groupUID));
			if (group == null && !bCreate) return;
			string uid = string.IsNullOrEmpty(groupUID) ? Guid.NewGuid().ToString() : groupUID, name = groupName ?? uid;
			string card = group != null ? VCardText.EnsureCrLf(group.Text)
				: "BEGIN:VCARD\r\nVERSION:3.0\r\nUID:" + uid + "\r\nN:" + name + "\r\nFN:" + name + "\r\nX-ADDRESSBOOKSERVER-KIND:group\r\nEND:VCARD\r\n";
			int end = card.LastIndexOf("END:VCARD", StringComparison.OrdinalIgnoreCase);
			StringBuilder members = new StringBuilder();
			foreach (string member in uids)
				if (card.IndexOf("urn:uuid:" + member, StringComparison.OrdinalIgnoreCase) < 0) members.Append("X-ADDRESSBOOKSERVER-MEMBER:urn:uuid:").Append(member).Append("\r\n");
			card = card.Substring(0, end) + members + card.Substring(end);
			if (group != null) m_dav.Check("PUT", group.m_sURL, Encoding.UTF8.GetBytes(card), "text/vcard; charset=utf-8", null, string.IsNullOrEmpty(group.m_sETag) ? null : "If-Match", group.m_sETag);
			else m_dav.Check("PUT", book + VCardText.ResourceName(uid), Encoding.UTF8.GetBytes(card), "text/vcard; charset=utf-8", null, "If-None-Match", "*");
		}

		[DispId(11)]
		public virtual void WriteContactsEx([In] Array vCards, [Optional][In] Array vCardFilenames, [Optional][In][DefaultParameterValue(EDRMethod.drmNewest)][ComAliasName("CardDav4Team.EDRMethod")] EDRMethod eDR, [Optional][In][MarshalAs(UnmanagedType.BStr)] string iCloudGroup_UID, [Optional][In][MarshalAs(UnmanagedType.BStr)] string iCloudGroup_GroupName, [Optional][In][DefaultParameterValue(true)] bool iCloudGroup_CreateIfNotExists, [Optional][In][MarshalAs(UnmanagedType.Interface)] ICardDavWriterProgress pProgress)
		{
			m_dav.ResetAbort();
			m_dav.OnWait = pProgress == null ? null : new Action(pProgress.OnWaitResponse);
			CardDavClass dav = new CardDavClass { m_dav = m_dav };
			bool bDR = eDR != EDRMethod.drmNone, bGroup = !string.IsNullOrEmpty(iCloudGroup_UID) || !string.IsNullOrEmpty(iCloudGroup_GroupName);
			if (pProgress != null) pProgress.OnUploadBegin();
			List<string> cards = VCardText.Split(VCardText.Decode((byte[])vCards)).ConvertAll(VCardText.EnsureCrLf);
			List<string> books = dav.FindAddressBooks();
			if (books.Count == 0) throw new COMException("addressbook", (int)ECardDavErrors.errPropNotFound);
			string book = books[0].TrimEnd('/') + "/";
			List<CardDavContactClass> server = new List<CardDavContactClass>();
			if (bDR || bGroup)
			{
				Array hrefs = dav.QueryItems(book).GetHrefArray();
				if (bDR && pProgress != null) pProgress.OnDRPreviewBegin(hrefs.Length);
				server = dav.Multiget(book, hrefs, null, (cContacts, cBytes) =>
				{
					if (bDR && pProgress != null) pProgress.OnDRPreviewProgress(cContacts, cBytes);
				}).m_items;
				if (bDR && pProgress != null) pProgress.OnDRPreviewEnd(server.Count);
			}
			// duplicate resolution: a card with the UID or the names of a server contact is skipped, or overwrites it when newer (drmNewest)
			CardDavContactClass[] overwrite = new CardDavContactClass[cards.Count];
			List<int> upload = new List<int>();
			if (bDR)
			{
				List<CardDavContactClass> serverContacts = server.FindAll(contact => !VCardText.IsGroup(contact.Text));
				if (pProgress != null) pProgress.OnDRLocalBegin(serverContacts.Count, cards.Count);
				for (int i = 0; i < cards.Count; i++)
				{
					if (pProgress != null) pProgress.OnDRLocalProgress(i, cards.Count);
					string uid = VCardText.Get(cards[i], "UID"), key = VCardText.Key(cards[i]);
					CardDavContactClass match = serverContacts.Find(contact => !string.IsNullOrEmpty(uid) && VCardText.Get(contact.Text, "UID") == uid)
						?? serverContacts.Find(contact => VCardText.Key(contact.Text) == key);
					DateTime? rev = VCardText.Rev(cards[i]), revServer = match == null ? null : VCardText.Rev(match.Text);
					if (match != null && eDR == EDRMethod.drmNewest && rev.HasValue && (!revServer.HasValue || rev.Value > revServer.Value)) overwrite[i] = match;
					if (match == null || overwrite[i] != null) upload.Add(i);
				}
				if (pProgress != null) pProgress.OnDRLocalEnd(upload.Count);
			}
			else
			{
				for (int i = 0; i < cards.Count; i++) upload.Add(i);
			}
			if (pProgress != null) pProgress.OnContactsUploadBegin(upload.Count);
			int cAdded = 0, cOverwritten = 0, cErrors = 0;
			List<string> uids = new List<string>();
			for (int k = 0; k < upload.Count; k++)
			{
				int i = upload[k], hr = 0;
				string card = cards[i];
				try
				{
					if (overwrite[i] != null)
					{
						string uid = VCardText.Get(overwrite[i].Text, "UID");
						if (!string.IsNullOrEmpty(uid)) card = VCardText.Set(card, "UID", "UID:" + uid);
						m_dav.Check("PUT", overwrite[i].m_sURL, Encoding.UTF8.GetBytes(card), "text/vcard; charset=utf-8", null, string.IsNullOrEmpty(overwrite[i].m_sETag) ? null : "If-Match", overwrite[i].m_sETag);
						uids.Add(VCardText.EnsureUid(ref card));
						cOverwritten++;
					}
					else
					{
						string uid = VCardText.EnsureUid(ref card);
						string name = vCardFilenames != null && i < vCardFilenames.Length ? vCardFilenames.GetValue(i) as string : null;
						DavClient.Response response = m_dav.Send("PUT", book + VCardText.ResourceName(string.IsNullOrEmpty(name) ? uid : System.IO.Path.GetFileName(name)), Encoding.UTF8.GetBytes(card), "text/vcard; charset=utf-8", null, "If-None-Match", "*");
						if (response.Status == 412 || response.Status == 409)
						{
							// the name or UID is taken by another contact: the card goes up as a new one
							uid = Guid.NewGuid().ToString();
							card = VCardText.Set(card, "UID", "UID:" + uid);
							response = m_dav.Send("PUT", book + VCardText.ResourceName(uid), Encoding.UTF8.GetBytes(card), "text/vcard; charset=utf-8", null, "If-None-Match", "*");
						}
						if (response.Status < 200 || response.Status >= 300) throw m_dav.Fail(response);
						uids.Add(uid);
						cAdded++;
					}
				}
				catch (COMException ex) when (!DavClient.IsFatal(ex))
				{
					hr = ex.ErrorCode;
					cErrors++;
				}
				if (pProgress != null) pProgress.OnContactsUploadProgress(k, hr);
			}
			if (bGroup) WriteGroup(book, server, uids, iCloudGroup_UID, iCloudGroup_GroupName, iCloudGroup_CreateIfNotExists);
			if (pProgress != null) pProgress.OnUploadEnd(cards.Count, cAdded, cOverwritten, cards.Count - upload.Count, cErrors);
		}

		[DispId(12)]
		public virtual void Abort()
		{
			m_dav.Abort();
		}
	}
}
