/*
 * COM class that reads contacts in bulk. ReadContactsEx returns contacts and iCloud groups
 * together through two out parameters, while ReadContacts and ReadICloudGroups each return one set
 * on its own. Progress callbacks and property lists are optional. eFlags defaults to cdrfDefault
 * (3), which is cdrfDownloadUriPhotos (1) plus cdrfCropICloudPhotos (2).
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
namespace CardDav4Team
{
	[ClassInterface(ClassInterfaceType.None)]
	[Guid("1ED2C05B-7D13-448A-A186-D1B2D50D107C")]
	public class CardDavReaderClass : ICardDavReader, CardDavReader
	{
		internal DavClient m_dav;

		[DispId(11)]
		public virtual void ReadContactsEx([MarshalAs(UnmanagedType.Interface)] out CardDavContacts ppContacts, [MarshalAs(UnmanagedType.Interface)] out CardDavContacts ppICloudGroups, [Optional][In][MarshalAs(UnmanagedType.Interface)] ICardDavReaderProgress Progress, [Optional][In][DefaultParameterValue(ECardDavReaderFlags.cdrfDefault)][ComAliasName("CardDav4Team.ECardDavReaderFlags")] ECardDavReaderFlags eFlags, [Optional][In] Array arProps)
		{
			m_dav.ResetAbort();
			m_dav.OnWait = Progress == null ? null : new Action(Progress.OnWaitResponse);
			CardDavClass dav = new CardDavClass { m_dav = m_dav };
			if (Progress != null) Progress.OnDownloadBegin();
			List<KeyValuePair<string, Array>> books = new List<KeyValuePair<string, Array>>();
			int cItems = 0;
			foreach (string book in dav.FindAddressBooks())
			{
				Array hrefs = dav.QueryItems(book).GetHrefArray();
				books.Add(new KeyValuePair<string, Array>(book, hrefs));
				cItems += hrefs.Length;
			}
			if (Progress != null) Progress.OnContactsDownloadBegin(cItems);
			CardDavContactsClass contacts = new CardDavContactsClass(), groups = new CardDavContactsClass();
			int cDone = 0, cBytesDone = 0;
			foreach (KeyValuePair<string, Array> book in books)
			{
				CardDavContactsClass read = dav.Multiget(book.Key, book.Value, arProps, (cContacts, cBytes) =>
				{
					if (Progress != null) Progress.OnContactsDownloadProgress(cDone + cContacts, cBytesDone + cBytes);
				});
				cDone += read.m_items.Count;
				foreach (CardDavContactClass contact in read.m_items)
				{
					cBytesDone += contact.m_arVCard.Length;
					(VCardText.IsGroup(contact.Text) ? groups : contacts).m_items.Add(contact);
				}
			}
			if (Progress != null) Progress.OnContactsDownloadEnd(contacts.m_items.Count);
			if ((eFlags & ECardDavReaderFlags.cdrfDownloadUriPhotos) != 0)
			{
				List<CardDavContactClass> withPhoto = contacts.m_items.FindAll(contact => (VCardText.Get(contact.Text, "PHOTO") ?? "").StartsWith("http", StringComparison.OrdinalIgnoreCase));
				int cErrors = 0;
				if (Progress != null) Progress.OnPhotosDownloadStart(withPhoto.Count);
				for (int i = 0; i < withPhoto.Count; i++)
				{
					int hr = 0;
					if (Progress != null) Progress.OnPhotoDownloadStart(i);
					try
					{
						int cb = withPhoto[i].m_arVCard.Length;
						dav.QueryContactPhoto(withPhoto[i], (eFlags & ECardDavReaderFlags.cdrfCropICloudPhotos) != 0);
						if (Progress != null) Progress.OnPhotoDownloadProgress(i, withPhoto[i].m_arVCard.Length - cb);
					}
					catch (COMException ex) when (!DavClient.IsFatal(ex))
					{
						hr = ex.ErrorCode;
						cErrors++;
					}
					if (Progress != null) Progress.OnPhotoDownloadEnd(i, hr);
				}
				if (Progress != null) Progress.OnPhotosDownloadEnd(withPhoto.Count, cErrors);
			}
			if (Progress != null) Progress.OnDownloadEnd();
			ppContacts = contacts;
			ppICloudGroups = groups;
		}

		[DispId(12)]
		[return: MarshalAs(UnmanagedType.Interface)]
		public virtual CardDavContacts ReadContacts([Optional][In][MarshalAs(UnmanagedType.Interface)] ICardDavReaderProgress Progress, [Optional][In][DefaultParameterValue(ECardDavReaderFlags.cdrfDefault)][ComAliasName("CardDav4Team.ECardDavReaderFlags")] ECardDavReaderFlags eFlags, [Optional][In] Array arProps)
		{
			CardDavContacts contacts, groups;
			ReadContactsEx(out contacts, out groups, Progress, eFlags, arProps);
			return contacts;
		}

		[DispId(13)]
		[return: MarshalAs(UnmanagedType.Interface)]
		public virtual CardDavContacts ReadICloudGroups([Optional][In][MarshalAs(UnmanagedType.Interface)] ICardDavReaderProgress Progress)
		{
			CardDavContacts contacts, groups;
			ReadContactsEx(out contacts, out groups, Progress, ECardDavReaderFlags.cdrfNone, null);
			return groups;
		}

		/// <summary>
		/// Takes no arguments and aborts this reader's own running request, separate from the
		/// writer's Abort.
		/// </summary>
		[DispId(14)]
		public virtual void Abort()
		{
			m_dav.Abort();
		}
	}
}
