/*
 * The Outlook contact engine: exports the contacts of an Outlook folder (Redemption) as vCards and
 * imports vCards into a folder, with duplicate resolution against the contacts already there.
 * The fields travel through CardConverter4Team's CardContact.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using CardConverter4Team;
using Redemption;

namespace CardRdo4Team
{
	public class CardRdo
	{
		const string PICTURE = "ContactPicture.";
		readonly CardConverter m_converter = new CardConverter();

		static string ListSeparator { get { return CultureInfo.CurrentCulture.TextInfo.ListSeparator; } }

		public int CountContacts(RDOFolder folder)
		{
			int c = 0;
			foreach (RDOMail item in folder.Items)
				if (item is RDOContactItem) c++;
			return c;
		}

		/// <summary>
		/// The folder's contacts as one buffer of vCards, null when none. With cMaxContacts >= 0 the contacts past
		/// that many are skipped; items that are no contacts are skipped too.
		/// </summary>
		public byte[] ExportFolder(RDOFolder folder, int cMaxContacts, double version, int codepage, object isoName,
			out int cExported, out int cSkipped, out int cErrors, ICardRdoProgress progress)
		{
			cExported = cSkipped = cErrors = 0;
			List<RDOMail> items = new List<RDOMail>(folder.Items);
			MemoryStream ms = new MemoryStream();
			for (int i = 0; i < items.Count; i++)
			{
				if (progress != null && progress.IsCardRdoCancelled()) break;
				RDOContactItem contact = items[i] as RDOContactItem;
				if (contact == null || (cMaxContacts >= 0 && cExported >= cMaxContacts))
					cSkipped++;
				else
				{
					try
					{
						byte[] card = (byte[])ToCard(contact).GenerateCard(version, codepage, isoName);
						ms.Write(card, 0, card.Length);
						cExported++;
					}
					catch (Exception)
					{
						cErrors++;
					}
				}
				if (progress != null) progress.OnCardRdoProgress(i + 1, items.Count, cExported, cSkipped, cErrors);
			}
			return ms.Length == 0 ? null : ms.ToArray();
		}

		/// <summary>
		/// Imports vCards into the folder. Unless eCR is TransferAll, a card that matches a contact of the folder
		/// (names and organisation) is skipped as a duplicate; with KeepNewest a newer card replaces that contact
		/// (the old item is deleted, a new one made). Skipped counts the duplicates. False when the cards can't be read.
		/// </summary>
		public bool ImportFolder(RDOFolder folder, byte[] cards, EConflictResolution eCR,
			out int cImported, out int cSkipped, out int cSkippedDups, out int cErrors, ICardRdoProgress progress)
		{
			cImported = cSkipped = cSkippedDups = cErrors = 0;
			Cards incoming = m_converter.LoadMemory(cards, 0, null);
			if (incoming == null)
				return false;

			Dictionary<string, RDOMail> existing = new Dictionary<string, RDOMail>();
			List<string> ids = new List<string>();
			MemoryStream ms = new MemoryStream();
			if (eCR != EConflictResolution.TransferAll)
			{
				foreach (RDOMail item in folder.Items)
				{
					RDOContactItem contact = item as RDOContactItem;
					if (contact == null) continue;
					byte[] card = (byte[])ToCard(contact).GenerateCard(3.0, 65001, null);
					ms.Write(card, 0, card.Length);
					existing.Add(item.EntryID, item);
					ids.Add(item.EntryID);
				}
			}
			Cards toImport, toOverwrite;
			m_converter.DR(incoming, existing.Count == 0 ? null : ms.ToArray(), ids.ToArray(),
				(EDRMethod)eCR, out toImport, out toOverwrite, out cSkippedDups, null);
			cSkipped = cSkippedDups;

			int cTotal = toImport.Count + toOverwrite.Count;
			for (int i = 0; i < cTotal; i++)
			{
				if (progress != null && progress.IsCardRdoCancelled()) break;
				try
				{
					CardContact card = i < toImport.Count ? toImport.get_ItemContact(i) : toOverwrite.get_ItemContact(i - toImport.Count);
					RDOContactItem item = (RDOContactItem)folder.Items.Add(RDOContactItem.Class);
					FromCard(card, item);
					item.Save();
					RDOMail old;
					if (i >= toImport.Count && existing.TryGetValue(toOverwrite.get_Tag(i - toImport.Count) ?? string.Empty, out old))
						old.Delete();
					cImported++;
				}
				catch (Exception)
				{
					cErrors++;
				}
				if (progress != null) progress.OnCardRdoProgress(cSkipped + i + 1, cSkipped + cTotal, cImported, cSkipped, cErrors);
			}
			return true;
		}

		CardContact ToCard(RDOContactItem it)
		{
			CardContact c = m_converter.CreateCardContact();
			c.FormattedName = it.FullName;
			c.FirstName = it.FirstName;
			c.MiddleName = it.MiddleName;
			c.LastName = it.LastName;
			c.Title = it.Title;
			c.Suffix = it.Suffix;
			c.NickName = it.NickName;
			c.CompanyName = it.CompanyName;
			c.Department = it.Department;
			c.JobTitle = it.JobTitle;
			c.Profession = it.Profession;
			c.Body = it.Body;
			c.Categories = it.Categories;
			c.Gender = (EContactGender)it.Gender;
			c.Sensitivity = (EContactSensitivity)it.Sensitivity;

			string[] phones =
			{
				it.BusinessTelephoneNumber, it.Business2TelephoneNumber, it.BusinessFaxNumber, it.HomeTelephoneNumber, it.Home2TelephoneNumber,
				it.HomeFaxNumber, it.MobileTelephoneNumber, it.CarTelephoneNumber, it.PagerNumber, it.ISDNNumber, it.PrimaryTelephoneNumber,
				it.OtherTelephoneNumber, it.OtherFaxNumber, it.AssistantTelephoneNumber, it.CompanyMainTelephoneNumber, it.CallbackTelephoneNumber,
				it.RadioTelephoneNumber, it.TTYTDDTelephoneNumber, it.TelexNumber,
			};
			for (int i = 0; i < phones.Length; i++)
				if (!string.IsNullOrEmpty(phones[i])) c.AddTelephone(phones[i], s_phoneTypes[i]);

			AddAddress(c, EContactAddress.Business, it.BusinessAddressPostOfficeBox, it.OfficeLocation, it.BusinessAddressStreet, it.BusinessAddressCity,
				it.BusinessAddressState, it.BusinessAddressPostalCode, it.BusinessAddressCountry);
			AddAddress(c, EContactAddress.Home, it.HomeAddressPostOfficeBox, null, it.HomeAddressStreet, it.HomeAddressCity,
				it.HomeAddressState, it.HomeAddressPostalCode, it.HomeAddressCountry);
			AddAddress(c, EContactAddress.Other, it.OtherAddressPostOfficeBox, null, it.OtherAddressStreet, it.OtherAddressCity,
				it.OtherAddressState, it.OtherAddressPostalCode, it.OtherAddressCountry);
			c.SelectedMailingAddress = (EContactAddress)it.SelectedMailingAddress;

			c.AddEmail(it.Email1Address, it.Email1AddressType);
			c.AddEmail(it.Email2Address, it.Email2AddressType);
			c.AddEmail(it.Email3Address, it.Email3AddressType);
			c.AddIMAddress(it.IMAddress);
			if (!string.IsNullOrEmpty(it.BusinessHomePage)) c.AddUrl(it.BusinessHomePage, EContactUrl.Business);
			if (!string.IsNullOrEmpty(it.PersonalHomePage)) c.AddUrl(it.PersonalHomePage, EContactUrl.Personal);
			c.AddRelatedName(it.ManagerName, EContactRelatedName.Manager);
			c.AddRelatedName(it.AssistantName, EContactRelatedName.Assistant);
			c.AddRelatedName(it.Spouse, EContactRelatedName.Spouse);
			foreach (string sChild in (it.Children ?? string.Empty).Split(new[] { ListSeparator }, StringSplitOptions.RemoveEmptyEntries))
				c.AddRelatedName(sChild.Trim(), EContactRelatedName.Children);

			c.Birthday = it.Birthday;
			c.AddAnniversaryDate(it.Anniversary);
			c.LastModificationTime = it.LastModificationTime;
			foreach (RDOAttachment a in it.Attachments)
				if (a.FileName != null && a.FileName.StartsWith(PICTURE, StringComparison.OrdinalIgnoreCase))
					c.SetPhoto(a.Data, a.FileName.Substring(PICTURE.Length));
			return c;
		}

		static void AddAddress(CardContact c, EContactAddress type, params string[] parts)
		{
			foreach (string s in parts)
				if (!string.IsNullOrEmpty(s))
				{
					c.AddAddress(parts[0], parts[1], parts[2], parts[3], parts[4], parts[5], parts[6], type);
					return;
				}
		}

		static void FromCard(CardContact c, RDOContactItem it)
		{
			it.FullName = c.FormattedName;
			it.FirstName = c.FirstName;
			it.MiddleName = c.MiddleName;
			it.LastName = c.LastName;
			it.Title = c.Title;
			it.Suffix = c.Suffix;
			it.NickName = c.NickName;
			it.CompanyName = c.CompanyName;
			it.Department = c.Department;
			it.JobTitle = c.JobTitle;
			it.Profession = c.Profession;
			it.Body = c.Body;
			it.Categories = c.Categories;
			it.Gender = (int)c.Gender;
			it.Sensitivity = (int)c.Sensitivity;

			it.BusinessTelephoneNumber = c.BusinessTelephoneNumber;
			it.Business2TelephoneNumber = c.Business2TelephoneNumber;
			it.BusinessFaxNumber = c.BusinessFaxNumber;
			it.HomeTelephoneNumber = c.HomeTelephoneNumber;
			it.Home2TelephoneNumber = c.Home2TelephoneNumber;
			it.HomeFaxNumber = c.HomeFaxNumber;
			it.MobileTelephoneNumber = c.MobileTelephoneNumber;
			it.CarTelephoneNumber = c.CarTelephoneNumber;
			it.PagerNumber = c.PagerNumber;
			it.ISDNNumber = c.ISDNNumber;
			it.PrimaryTelephoneNumber = c.PrimaryTelephoneNumber;
			it.OtherTelephoneNumber = c.OtherTelephoneNumber;
			it.OtherFaxNumber = c.OtherFaxNumber;
			it.AssistantTelephoneNumber = c.AssistantTelephoneNumber;
			it.CompanyMainTelephoneNumber = c.CompanyMainTelephoneNumber;
			it.CallbackTelephoneNumber = c.CallbackTelephoneNumber;
			it.RadioTelephoneNumber = c.RadioTelephoneNumber;
			it.TTYTDDTelephoneNumber = c.TTYTDDTelephoneNumber;
			it.TelexNumber = c.TelexNumber;

			CardContactAddress a = c.BusinessAddress;
			if (a != null && !a.IsEmpty)
			{
				it.BusinessAddressPostOfficeBox = a.PostOfficeBox; it.OfficeLocation = a.OfficeLocation; it.BusinessAddressStreet = a.Street;
				it.BusinessAddressCity = a.City; it.BusinessAddressState = a.State; it.BusinessAddressPostalCode = a.PostalCode; it.BusinessAddressCountry = a.Country;
			}
			a = c.HomeAddress;
			if (a != null && !a.IsEmpty)
			{
				it.HomeAddressPostOfficeBox = a.PostOfficeBox; it.HomeAddressStreet = a.Street; it.HomeAddressCity = a.City;
				it.HomeAddressState = a.State; it.HomeAddressPostalCode = a.PostalCode; it.HomeAddressCountry = a.Country;
			}
			a = c.OtherAddress;
			if (a != null && !a.IsEmpty)
			{
				it.OtherAddressPostOfficeBox = a.PostOfficeBox; it.OtherAddressStreet = a.Street; it.OtherAddressCity = a.City;
				it.OtherAddressState = a.State; it.OtherAddressPostalCode = a.PostalCode; it.OtherAddressCountry = a.Country;
			}
			it.SelectedMailingAddress = (int)c.SelectedMailingAddress;

			it.Email1Address = c.Email1; it.Email1AddressType = c.Email1AddressType;
			it.Email2Address = c.Email2; it.Email2AddressType = c.Email2AddressType;
			it.Email3Address = c.Email3; it.Email3AddressType = c.Email3AddressType;
			it.IMAddress = c.IMAddress;
			it.BusinessHomePage = c.BusinessHomePage;
			it.PersonalHomePage = c.PersonalHomePage;
			it.ManagerName = c.ManagerName;
			it.AssistantName = c.AssistantName;
			it.Spouse = c.Spouse;
			it.Children = c.Children;

			it.Birthday = c.BirthdayIsEmpty ? DateTime.MinValue : c.Birthday;
			it.Anniversary = c.AnniversaryIsEmpty ? DateTime.MinValue : c.Anniversary;
			if (c.PhotoSize > 0)
				it.Attachments.Add(new RDOAttachment { FileName = PICTURE + c.PhotoExt, Data = (byte[])c.Photo });
		}

		// The kind of each number in ToCard's list; the second business and home numbers go out as business and home.
		static readonly EContactTelephone[] s_phoneTypes =
		{
			EContactTelephone.Business, EContactTelephone.Business, EContactTelephone.BusinessFax, EContactTelephone.Home, EContactTelephone.Home,
			EContactTelephone.HomeFax, EContactTelephone.Mobile, EContactTelephone.Car, EContactTelephone.Pager, EContactTelephone.ISDN, EContactTelephone.Primary,
			EContactTelephone.Other, EContactTelephone.OtherFax, EContactTelephone.Assistant, EContactTelephone.CompanyMain, EContactTelephone.Callback,
			EContactTelephone.Radio, EContactTelephone.TTYTTD, EContactTelephone.Telex,
		};
	}
}
