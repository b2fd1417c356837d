/*
 * Static helpers around the Exchange Web Services managed API for contacts, folders and item
 * classes. GetContactPropertySet gathers the extended property definitions below into the set used
 * to load a contact, and Contact2DebugString later looks those same definitions up in the loaded
 * contact to print them, along with the SafeContact_ wrappers for typed properties whose reads may
 * throw. Folder change batches are turned into numbered text lines, with GetFolderPath resolving
 * each path only through folders in the same batch. Other members map folder classes to item types
 * and back, build item class search filters, pull details out of request exceptions, join byte
 * buffers with CRLF, and run light string checks on email addresses.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using JaldaRel.IO;
using Microsoft.Exchange.WebServices.Data;

namespace ZallaVo
{
	/// <summary>
	/// All members are static or const and keep no state between calls. The extended property
	/// getters build a new definition on every access, so a caller that needs one definition many
	/// times can hold it in a local, as FolderChanges2String does.
	/// </summary>
	public class Tools
	{
	// https://msdn.microsoft.com/en-us/library/office/aa579437(v=exchg.140).aspx

	private const int PR_ACCOUNT = 0x3A00001F;
	/// <summary>
	/// Each getter in this group returns a freshly built definition, made either from a bare
	/// property tag with its MAPI type or from an id in a default property set. Contact2DebugString
	/// finds loaded values by comparing with ==, so the tag, set and type must match what the
	/// server returns or the lookup finds nothing.
	/// </summary>
	internal static ExtendedPropertyDefinition prAccount
	{
		get { return new ExtendedPropertyDefinition(0x3A00, MapiPropertyType.String); }
	}

	internal static ExtendedPropertyDefinition prAnniversaryUtc
	{
		// SystemTime definitions come back as date values, which Contact2DebugString prints
		// through ToString instead of a string cast.
		get { return new ExtendedPropertyDefinition(0x3A41, MapiPropertyType.SystemTime); }
	}

	private const int PR_ATTR_HIDDEN = 0x10F4000B;
	internal static ExtendedPropertyDefinition prAttrHidden
	{
		// FolderChanges2String compares folders' loaded properties against this definition with
		// ==. GetAttrHidden instead matches on tag and type directly.
		get { return new ExtendedPropertyDefinition(0x10F4, MapiPropertyType.Boolean); }
	}

	internal static ExtendedPropertyDefinition prBillingInformation
	{
		// A definition in a property set is identified by the set plus the id rather than by a
		// bare tag, so changing the set while keeping the id points at a different property.
		get { return new ExtendedPropertyDefinition(DefaultExtendedPropertySet.Common, 0x8535, MapiPropertyType.String); }
	}

	internal static ExtendedPropertyDefinition prBirthdayUtc
	{
		get { return new ExtendedPropertyDefinition(0x3A42, MapiPropertyType.SystemTime); }
	}

	internal static ExtendedPropertyDefinition prBusinessAddressPostOfficeBox
	{
		get { return new ExtendedPropertyDefinition(DefaultExtendedPropertySet.Address, 0x804A, MapiPropertyType.String); }
	}

	private const int PR_BUSINESS_HOME_PAGE = 0x3A51001F;
	internal static ExtendedPropertyDefinition prBusinessHomePage
	{
		get { return new ExtendedPropertyDefinition(0x3A51, MapiPropertyType.String); }
	}

	private const int PR_DISPLAY_NAME_PREFIX = 0x3A45001F;

	internal static ExtendedPropertyDefinition prGender
	{
		// Declared as Short, so Contact2DebugString prints its value through ToString rather than
		// casting it to string.
		get { return new ExtendedPropertyDefinition(0x3A4D, MapiPropertyType.Short); }
	}

	private const int PR_GOVERNMENT_ID_NUMBER = 0x3A07001F;
	internal static ExtendedPropertyDefinition prGovernmentIDNumber
	{
		get { return new ExtendedPropertyDefinition(0x3A07, MapiPropertyType.String); }
	}

	private const int PR_HOBBIES = 0x3A43001F;
	internal static ExtendedPropertyDefinition prHobby
	{
		get { return new ExtendedPropertyDefinition(0x3A43, MapiPropertyType.String); }
	}

	internal static ExtendedPropertyDefinition prHomeAddressPostOfficeBox
	{
		get { return new ExtendedPropertyDefinition(0x3A5E, MapiPropertyType.String); }
	}

	internal static ExtendedPropertyDefinition prInternetFreeBusyAddress
	{
		get { return new ExtendedPropertyDefinition(DefaultExtendedPropertySet.Address, 0x80D8, MapiPropertyType.String); }
	}

	private const int PR_KEYWORD = 0x3A0B001F;
	internal static ExtendedPropertyDefinition prKeyword
	{
		get { return new ExtendedPropertyDefinition(0x3A0B, MapiPropertyType.String); }
	}

	private const int PR_LOCATION = 0x3A0D001F;
	internal static ExtendedPropertyDefinition prLocation
	{
		get { return new ExtendedPropertyDefinition(0x3A0D, MapiPropertyType.String); }
	}

	internal static ExtendedPropertyDefinition prLocationEx
	{
		// The id is written in decimal while its neighbours use hex. Either notation yields the
		// same int.
		get { return new ExtendedPropertyDefinition(DefaultExtendedPropertySet.Appointment, 33288, MapiPropertyType.String); }
	}

	internal static ExtendedPropertyDefinition prNetMeetingNames
	{
		// Declared as a string array, so Contact2DebugString casts its value to string[] rather
		// than string.
		get { return new ExtendedPropertyDefinition(DefaultExtendedPropertySet.Address, 0x8056, MapiPropertyType.StringArray); }
	}

	private const int PR_ORGANIZATIONAL_ID_NUMBER = 0x3A10001F;
	internal static ExtendedPropertyDefinition prOrganizationalIDNumber
	{
		get { return new ExtendedPropertyDefinition(0x3A10, MapiPropertyType.String); }
	}

	internal static ExtendedPropertyDefinition prOtherAddressPostOfficeBox
	{
		get { return new ExtendedPropertyDefinition(0x3A64, MapiPropertyType.String); }
	}

	private const int PR_PERSONAL_HOME_PAGE = 0x3A50001F;
	internal static ExtendedPropertyDefinition prPersonalHomePage
	{
		get { return new ExtendedPropertyDefinition(0x3A50, MapiPropertyType.String); }
	}

	private const int PR_PREFERRED_BY_NAME = 0x3A47001F;
	internal static ExtendedPropertyDefinition prReferredBy
	{
		get { return new ExtendedPropertyDefinition(0x3A47, MapiPropertyType.String); }
	}

	internal static ExtendedPropertyDefinition prSchool
	{
		get { return new ExtendedPropertyDefinition(DefaultExtendedPropertySet.Address, 0x80E9, MapiPropertyType.String); }
	}

	internal static ExtendedPropertyDefinition prTitle
	{
		get { return new ExtendedPropertyDefinition(0x3A45, MapiPropertyType.String); }
	}

	internal static ExtendedPropertyDefinition prUser1
	{
		get { return new ExtendedPropertyDefinition(DefaultExtendedPropertySet.Address, 0x804F, MapiPropertyType.String); }
	}
	internal static ExtendedPropertyDefinition prUser2
	{
		get { return new ExtendedPropertyDefinition(DefaultExtendedPropertySet.Address, 0x8050, MapiPropertyType.String); }
	}
	internal static ExtendedPropertyDefinition prUser3
	{
		get { return new ExtendedPropertyDefinition(DefaultExtendedPropertySet.Address, 0x8051, MapiPropertyType.String); }
	}
	internal static ExtendedPropertyDefinition prUser4
	{
		get { return new ExtendedPropertyDefinition(DefaultExtendedPropertySet.Address, 0x8052, MapiPropertyType.String); }
	}

	internal static ExtendedPropertyDefinition prYomiCompany
	{
		get { return new ExtendedPropertyDefinition(DefaultExtendedPropertySet.Address, 0x802E, MapiPropertyType.String); }
	}
	internal static ExtendedPropertyDefinition prYomiFirstName
	{
		get { return new ExtendedPropertyDefinition(DefaultExtendedPropertySet.Address, 0x802C, MapiPropertyType.String); }
	}
	internal static ExtendedPropertyDefinition prYomiLastName
	{
		get { return new ExtendedPropertyDefinition(DefaultExtendedPropertySet.Address, 0x802D, MapiPropertyType.String); }
	}

	/// <summary>
	/// Combines all first-class properties with the text body, attachments, photo and every contact
	/// definition above except prAttrHidden. A definition left out of this set is not among the
	/// loaded contact's extended properties, so the dump shows null for it.
	/// </summary>
	public static PropertySet GetContactPropertySet()
	{
		return new PropertySet
		(
			BasePropertySet.FirstClassProperties,
			ItemSchema.TextBody,
			ItemSchema.Attachments,
			ContactSchema.Photo,
			prAnniversaryUtc,
			prBirthdayUtc,
			prBusinessAddressPostOfficeBox,
			prBusinessHomePage,
			prGender,
			prHomeAddressPostOfficeBox,
			prInternetFreeBusyAddress,
			prLocationEx,
			prLocation,
			prOtherAddressPostOfficeBox,
			prPersonalHomePage,
			prSchool,
			prTitle,
			prUser1,
			prUser2,
			prUser3,
			prUser4,
			prYomiCompany,
			prYomiFirstName,
			prYomiLastName,
			prNetMeetingNames,
			prHobby,
			prAccount,
			prBillingInformation,
			prGovernmentIDNumber,
			prKeyword,
			prOrganizationalIDNumber,
			prReferredBy
		);
	}

	/// <summary>
	/// Each SafeContact_ wrapper reads one typed contact property and swallows any exception,
	/// returning a neutral value instead. Contact2DebugString uses them so a property that cannot
	/// be read does not stop the whole dump.
	/// </summary>
	public static bool SafeContact_HasPicture(Contact contact)
	{
		try { return contact.HasPicture; }
		catch { return false; }
	}

	public static DateTime? SafeContact_Birthday(Contact contact)
	{
		// Returns null both when the birthday has no value and when reading it throws, so callers
		// cannot tell these cases apart.
		try { return contact.Birthday; }
		catch { return null; }
	}

	public static FileAsMapping SafeContact_FileAsMapping(Contact contact)
	{
		// FileAsMapping.None doubles as the failure value, so a real None and a failed read look
		// the same.
		try { return contact.FileAsMapping; }
		catch { return FileAsMapping.None; }
	}

	public static PhysicalAddressIndex? SafeContact_PostalAddressIndex(Contact contact)
	{
		try { return contact.PostalAddressIndex; }
		catch { return null; }
	}

	public static DateTime? SafeContact_WeddingAnniversary(Contact contact)
	{
		try { return contact.WeddingAnniversary; }
		catch { return null; }
	}

	/// <summary>
	/// Matches the first extended property by tag and MAPI type, without needing an equal
	/// definition object. A missing property or a null value counts as not hidden, and a present
	/// value is cast to bool.
	/// </summary>
	internal static bool GetAttrHidden(ExtendedPropertyCollection extendedProperties)
	{
		ExtendedProperty prAttrHidden = extendedProperties.FirstOrDefault(pr => (pr.PropertyDefinition.Tag == 0x10F4) && (pr.PropertyDefinition.MapiType == MapiPropertyType.Boolean));
		return ((prAttrHidden != null) && (prAttrHidden.Value != null) && ((bool)prAttrHidden.Value));
	}

	/// <summary>
	/// Renders a batch of folder changes as one line each, joined by newlines with none after the
	/// last. The first loop indexes every change that carries a Folder by its unique id so that
	/// GetFolderPath can climb through parents found in this same batch. Dictionary.Add throws
	/// ArgumentException if two changes carry folders with the same id. For example, a new folder
	/// as the third change renders as 003[NEW]: "Parent\Child", then the tab-separated class, an
	/// empty field or [HIDDEN], and the id.
	/// </summary>
	internal static string FolderChanges2String(Collection<FolderChange> colFC)
	{
		string s = "";
		Dictionary<string, Folder> mapID2Folder = new Dictionary<string, Folder>();
		// Taken once into a local so each lookup below compares against one definition instead of
		// building a new one per folder.
		ExtendedPropertyDefinition prAttrHidden = Tools.prAttrHidden;

		for (int i = 0; i < colFC.Count; ++i)
		{
			Folder f = colFC[i].Folder;

			if (f != null)
				mapID2Folder.Add(f.Id.UniqueId, f);
		}

		for (int i = 0; i < colFC.Count; ++i)
		{
			FolderChange fc = colFC[i];
			string sChangeType = null;
			Folder f = fc.Folder;

			// A folder with no loaded hidden property counts as not hidden. When the property is
			// present, its Value is cast straight to bool, so it must hold a boolean.
			ExtendedProperty epAttrHidden = (f == null) ? null : f.ExtendedProperties.FirstOrDefault(pr => (pr.PropertyDefinition == prAttrHidden));
			bool bIsHidden = ((epAttrHidden != null) && ((bool)epAttrHidden.Value));

			// Known change types get a three-letter tag, and any other change type is printed as
			// its integer inside the brackets.
			switch (fc.ChangeType)
			{
				case ChangeType.Create:
					sChangeType = "NEW";
					break;

				case ChangeType.Update:
					sChangeType = "MOD";
					break;

				case ChangeType.ReadFlagChange:
					sChangeType = "REA";
					break;

				case ChangeType.Delete:
					sChangeType = "DEL";
					break;

				default:
					sChangeType = ((int)fc.ChangeType).ToString();
					break;
			}

			// Delete and read-flag entries are built from FolderId alone, with no path, class or
			// hidden flag. The other branch dereferences fc.Folder directly, so create and update
			// changes need their Folder populated.
			if ((fc.ChangeType == ChangeType.Delete) || (fc.ChangeType == ChangeType.ReadFlagChange))
			{
				// https://msdn.microsoft.com/en-us/library/office/dd633718(v=exchg.80).aspx
				s += string.Format("{0}{1}[{2}]: {3}",
					(i > 0) ? "\n" : "",
					(i + 1).ToString("000"),
					sChangeType,
					fc.FolderId.UniqueId
					);
			}
			else
			{
				// The path holds only ancestors found in mapID2Folder, so a folder whose parent is
				// not in the batch prints just its own display name. The index is padded to three
				// digits, so 5 prints as 005 and 1234 as 1234.
				s += string.Format("{0}{1}[{2}]: \"{3}\"\t{4}\t{5}\t{6}",
					(i > 0) ? "\n" : "",
					(i + 1).ToString("000"),
					sChangeType,
					GetFolderPath(mapID2Folder, f),
					f.FolderClass,
					bIsHidden ? "[HIDDEN]" : "",
					f.Id.UniqueId
					);
			}
		}

		return s;
	}

	/// <summary>
	/// Builds a backslash-joined path by prepending parent display names while ParentFolderId is
	/// non-null and present in the map, and stops at the first parent outside it. With A (its
	/// parent not in the map), B under A, and f = C under B, the loop prepends B and then A and
	/// returns A\B\C. The path starts at the highest ancestor in the map, not necessarily at a
	/// mailbox root.
	/// </summary>
	internal static string GetFolderPath(Dictionary<string, Folder> mapID2Folder, Folder f)
	{
		string sPath = f.DisplayName;
		Folder fParent = null;

		while
		(
			(f.ParentFolderId != null) &&
			mapID2Folder.TryGetValue(f.ParentFolderId.UniqueId, out fParent)
		)
		{
			sPath = fParent.DisplayName + "\\" + sPath;

			f = fParent;
			fParent = null;
		}

		return sPath;
	}

	// https://msdn.microsoft.com/en-us/library/office/ee204299(v=exchg.80).aspx#FolderTypes
	// https://msdn.microsoft.com/en-us/library/ee200788(v=exchg.80).aspx
	internal static EItemType FolderClass2ItemType(string sFolderClass)
	{
		EItemType eType = EItemType.Unknown;

		if (!string.IsNullOrEmpty(sFolderClass))
		{
			int i = sFolderClass.IndexOf('.');
			// Searching from i + 1 finds the second dot. With no first dot, j stays -1 and the
			// whole string is used.
			int j = (i == -1) ? -1 : sFolderClass.IndexOf('.', i + 1);
			string s = ((j == -1) ? sFolderClass : sFolderClass.Substring(0, j));

			if (string.Compare(s, "IPF.Appointment", true) == 0)
			{
				eType = EItemType.Appointment;
			}
			else if (string.Compare(s, "IPF.Contact", true) == 0)
			{
				eType = EItemType.Contact;
			}
			else if (string.Compare(s, "IPF.Journal", true) == 0)
			{
				eType = EItemType.Journal;
			}
			else if (string.Compare(s, "IPF.Note", true) == 0)
			{
				eType = EItemType.Mail;
			}
			else if (string.Compare(s, "IPF.StickyNote", true) == 0)
			{
				eType = EItemType.Note;
			}
			else if (string.Compare(s, "IPF.Task", true) == 0)
			{
				eType = EItemType.Task;
			}
			else
			{
				eType = EItemType.Unknown;
			}
		}

		return eType;
	}

	// https://msdn.microsoft.com/en-us/library/ee200788(v=exchg.80).aspx
	internal static string ItemType2FolderClass(EItemType eItemType)
	{
		switch (eItemType)
		{
			case EItemType.Appointment:
				return "IPF.Appointment";

			case EItemType.Contact:
				return "IPF.Contact";

			case EItemType.Journal:
				return "IPF.Journal";

			case EItemType.Mail:
				return "IPF.Note";

			case EItemType.Note:
				return "IPF.StickyNote";

			case EItemType.Task:
				return "IPF.Task";
		}

		return null;
	}

	/// <summary>
	/// Returns the transport status when the inner exception is a WebException, otherwise null. The
	/// ServiceRequestException passed in must not be null.
	/// </summary>
	internal static System.Net.WebExceptionStatus? ServiceRequestException_Status(ServiceRequestException e)
	{
		System.Net.WebException we = e.InnerException as System.Net.WebException;

		if (we != null)
			return we.Status;

		return null;
	}

	/// <summary>
	/// Needs both an inner WebException and an HTTP response on it. A failure that produced no
	/// response therefore gives null instead of a status code.
	/// </summary>
	internal static System.Net.HttpStatusCode? ServiceRequestException_ResponseCode(ServiceRequestException e)
	{
		System.Net.WebException we = e.InnerException as System.Net.WebException;
		System.Net.HttpWebResponse hwr = (we == null) ? null : (we.Response as System.Net.HttpWebResponse);

		if (hwr != null)
			return hwr.StatusCode;

		return null;
	}

	internal static string GetEmailDomain(string sEmailAddress)
	{
		if (sEmailAddress == null)
		{
			return null;
		}

		// Trimming first keeps surrounding spaces out of the returned domain, and an input of only
		// spaces returns null.
		sEmailAddress = sEmailAddress.Trim();

		if (sEmailAddress.Length == 0)
		{
			return null;
		}

		int i = sEmailAddress.IndexOf('@');

		if ((i == -1) || (i == sEmailAddress.Length - 1))
		{
			return null;
		}

		return sEmailAddress.Substring(i + 1);
	}

	public static SearchFilter GetContactSearchFilter()
	{
		return GetItemClassSearchFilter("IPM.Contact");
	}

	public static SearchFilter GetMailSearchFilter()
	{
		return GetItemClassSearchFilter("IPM.Note");
	}

	/// <summary>
	/// Matches items whose class equals sBaseClass, or starts with sBaseClass plus a dot, ignoring
	/// case. For IPM.Note this takes IPM.Note and IPM.Note.Custom but not IPM.NoteX, which a bare
	/// prefix match would include.
	/// </summary>
	public static SearchFilter GetItemClassSearchFilter(string sBaseClass)
	{
		return new SearchFilter.SearchFilterCollection
		(
			LogicalOperator.Or,
			new SearchFilter.ContainsSubstring
			(
				ItemSchema.ItemClass,
				sBaseClass,
				ContainmentMode.FullString,
				ComparisonMode.IgnoreCase
			),
			new SearchFilter.ContainsSubstring
			(
				ItemSchema.ItemClass,
				sBaseClass + ".",
				ContainmentMode.Prefixed,
				ComparisonMode.IgnoreCase
			)
		);
	}

	/// <summary>
	/// Builds a multi-line text dump of a contact with one name = value line per property.
	/// CompleteName, PhoneNumbers and PhysicalAddresses get nested braces, and the base and
	/// extended properties follow. Strings are quoted and absent values print as null. Properties
	/// read through the Safe wrappers cannot throw here, but the rest are read directly and need to
	/// be loaded, which GetContactPropertySet provides.
	/// </summary>
	public static string Contact2DebugString(Contact oContact)
	{
		string s = "";

		s += string.Format("Alias                        = {0}\n", String2DebugString(oContact.Alias));
		s += string.Format("AssistantName                = {0}\n", String2DebugString(oContact.AssistantName));
		s += string.Format("Birthday                     = {0}\n", Date2DebugString(SafeContact_Birthday(oContact)));
		s += string.Format("BusinessHomePage             = {0}\n", String2DebugString(oContact.BusinessHomePage));
		s += string.Format("Children                     = {0}\n", StringList2DebugString(oContact.Children));
		s += string.Format("Companies                    = {0}\n", StringList2DebugString(oContact.Companies));
		s += string.Format("CompanyName                  = {0}\n", String2DebugString(oContact.CompanyName));

		if (oContact.CompleteName == null)
		{
			s += string.Format("CompleteName                 = null\n");
		}
		else
		{
			s +=
				string.Format("CompleteName\n{{\n") +
				string.Format("    FullName                 = {0}\n", String2DebugString(oContact.CompleteName.FullName)) +
				string.Format("    GivenName                = {0}\n", String2DebugString(oContact.CompleteName.GivenName)) +
				string.Format("    Initials                 = {0}\n", String2DebugString(oContact.CompleteName.Initials)) +
				string.Format("    MiddleName               = {0}\n", String2DebugString(oContact.CompleteName.MiddleName)) +
				string.Format("    NickName                 = {0}\n", String2DebugString(oContact.CompleteName.NickName)) +
				string.Format("    Suffix                   = {0}\n", String2DebugString(oContact.CompleteName.Suffix)) +
				string.Format("    Surname                  = {0}\n", String2DebugString(oContact.CompleteName.Surname)) +
				string.Format("    Title                    = {0}\n", String2DebugString(oContact.CompleteName.Title)) +
				string.Format("    YomiGivenName            = {0}\n", String2DebugString(oContact.CompleteName.YomiGivenName)) +
				string.Format("    YomiSurname              = {0}\n", String2DebugString(oContact.CompleteName.YomiSurname)) +
				string.Format("}}\n");
		}

		s += string.Format("Department                   = {0}\n", String2DebugString(oContact.Department));
		s += string.Format("DirectoryId                  = {0}\n", String2DebugString(oContact.DirectoryId));
		s += string.Format("DirectoryPhoto               = {0}\n", (oContact.DirectoryPhoto == null) ? "null" : string.Format("byte[{0}]", oContact.DirectoryPhoto.Length));
		// DirectReports is cast to its base collection type to read Count.
		s += string.Format("DirectReports                = {0}\n", (oContact.DirectReports == null) ? "null" : string.Format("EmailAddressCollection[{0}]", ((ComplexPropertyCollection<EmailAddress>)oContact.DirectReports).Count));
		s += string.Format("DisplayName                  = {0}\n", String2DebugString(oContact.DisplayName));
		// The email and IM helpers return null for a missing dictionary, which string.Format
		// renders as an empty field rather than the word null.
		s += string.Format("EmailAddresses               = {0}\n", EmailAddressDictionary2DebugString(oContact.EmailAddresses));
		s += string.Format("FileAs                       = {0}\n", String2DebugString(oContact.FileAs));
		s += string.Format("FileAsMapping                = {0}\n", SafeContact_FileAsMapping(oContact).ToString());
		s += string.Format("Generation                   = {0}\n", String2DebugString(oContact.Generation));
		s += string.Format("GivenName                    = {0}\n", String2DebugString(oContact.GivenName));
		s += string.Format("HasPicture                   = {0}\n", SafeContact_HasPicture(oContact) ? "true" : "false");
		s += string.Format("ImAddresses                  = {0}\n", ImAddressDictionary2DebugString(oContact.ImAddresses));
		s += string.Format("Initials                     = {0}\n", String2DebugString(oContact.Initials));
		s += string.Format("JobTitle                     = {0}\n", String2DebugString(oContact.JobTitle));
		s += string.Format("Manager                      = {0}\n", String2DebugString(oContact.Manager));
		s += string.Format("ManagerMailbox               = {0}\n", EmailAddress2DebugString(oContact.ManagerMailbox));
		s += string.Format("MiddleName                   = {0}\n", String2DebugString(oContact.MiddleName));
		s += string.Format("Mileage                      = {0}\n", String2DebugString(oContact.Mileage));
		s += string.Format("NickName                     = {0}\n", String2DebugString(oContact.NickName));
		s += string.Format("Notes                        = {0}\n", String2DebugString(oContact.Notes));
		s += string.Format("OfficeLocation               = {0}\n", String2DebugString(oContact.OfficeLocation));

		// The picture attachment is fetched only when HasPicture reads true; otherwise
		// fileAttachment stays null.
		FileAttachment fileAttachment = (!SafeContact_HasPicture(oContact)) ? null : oContact.GetContactPictureAttachment();
		int? iAttachmentSize = null;

		// The empty catch absorbs any failure reading Content, including the case where
		// fileAttachment is null. The size then stays unknown, so the line shows null for no
		// attachment or byte[?] for an unreadable one.
		try
		{
			if (fileAttachment.Content != null)
			{
				iAttachmentSize = fileAttachment.Content.Length;
			}
		}
		catch
		{
		}

		s += string.Format("Picture                      = {0}; Id = {1}\n", (fileAttachment == null) ? "null" : string.Format("byte[{0}]", (iAttachmentSize == null) ? "?" : iAttachmentSize.Value.ToString()), String2DebugString((fileAttachment == null) ? null : fileAttachment.Id));

		if (oContact.PhoneNumbers == null)
		{
			s += string.Format("PhoneNumbers                 = null\n");
		}
		else
		{
			s += 
				string.Format("PhoneNumbers\n{{\n") +
				string.Format("    AssistantPhone           = {0}\n", PhoneNumberDictionary_Item2DebugString(oContact.PhoneNumbers, PhoneNumberKey.AssistantPhone)) +
				string.Format("    BusinessFax              = {0}\n", PhoneNumberDictionary_Item2DebugString(oContact.PhoneNumbers, PhoneNumberKey.BusinessFax)) +
				string.Format("    BusinessPhone            = {0}\n", PhoneNumberDictionary_Item2DebugString(oContact.PhoneNumbers, PhoneNumberKey.BusinessPhone)) +
				string.Format("    BusinessPhone2           = {0}\n", PhoneNumberDictionary_Item2DebugString(oContact.PhoneNumbers, PhoneNumberKey.BusinessPhone2)) +
				string.Format("    Callback                 = {0}\n", PhoneNumberDictionary_Item2DebugString(oContact.PhoneNumbers, PhoneNumberKey.Callback)) +
				string.Format("    CarPhone                 = {0}\n", PhoneNumberDictionary_Item2DebugString(oContact.PhoneNumbers, PhoneNumberKey.CarPhone)) +
				string.Format("    CompanyMainPhone         = {0}\n", PhoneNumberDictionary_Item2DebugString(oContact.PhoneNumbers, PhoneNumberKey.CompanyMainPhone)) +
				string.Format("    HomeFax                  = {0}\n", PhoneNumberDictionary_Item2DebugString(oContact.PhoneNumbers, PhoneNumberKey.HomeFax)) +
				string.Format("    HomePhone                = {0}\n", PhoneNumberDictionary_Item2DebugString(oContact.PhoneNumbers, PhoneNumberKey.HomePhone)) +
				string.Format("    HomePhone2               = {0}\n", PhoneNumberDictionary_Item2DebugString(oContact.PhoneNumbers, PhoneNumberKey.HomePhone2)) +
				string.Format("    Isdn                     = {0}\n", PhoneNumberDictionary_Item2DebugString(oContact.PhoneNumbers, PhoneNumberKey.Isdn)) +
				string.Format("    MobilePhone              = {0}\n", PhoneNumberDictionary_Item2DebugString(oContact.PhoneNumbers, PhoneNumberKey.MobilePhone)) +
				string.Format("    OtherFax                 = {0}\n", PhoneNumberDictionary_Item2DebugString(oContact.PhoneNumbers, PhoneNumberKey.OtherFax)) +
				string.Format("    OtherTelephone           = {0}\n", PhoneNumberDictionary_Item2DebugString(oContact.PhoneNumbers, PhoneNumberKey.OtherTelephone)) +
				string.Format("    Pager                    = {0}\n", PhoneNumberDictionary_Item2DebugString(oContact.PhoneNumbers, PhoneNumberKey.Pager)) +
				string.Format("    PrimaryPhone             = {0}\n", PhoneNumberDictionary_Item2DebugString(oContact.PhoneNumbers, PhoneNumberKey.PrimaryPhone)) +
				string.Format("    RadioPhone               = {0}\n", PhoneNumberDictionary_Item2DebugString(oContact.PhoneNumbers, PhoneNumberKey.RadioPhone)) +
				string.Format("    Telex                    = {0}\n", PhoneNumberDictionary_Item2DebugString(oContact.PhoneNumbers, PhoneNumberKey.Telex)) +
				string.Format("    TtyTddPhone              = {0}\n", PhoneNumberDictionary_Item2DebugString(oContact.PhoneNumbers, PhoneNumberKey.TtyTddPhone)) +
				string.Format("}}\n");
		}

		// These lines quote their values inline, which gives the same text String2DebugString
		// would.
		s += string.Format("PhoneticFirstName            = {0}\n", (oContact.PhoneticFirstName == null) ? "null" : string.Format("\"{0}\"", oContact.PhoneticFirstName));
		s += string.Format("PhoneticFullName             = {0}\n", (oContact.PhoneticFullName == null) ? "null" : string.Format("\"{0}\"", oContact.PhoneticFullName));
		s += string.Format("PhoneticLastName             = {0}\n", (oContact.PhoneticLastName == null) ? "null" : string.Format("\"{0}\"", oContact.PhoneticLastName));

		if (oContact.PhysicalAddresses == null)
		{
			s += string.Format("PhysicalAddresses            = null\n");
		}
		else
		{
			s += 
				string.Format("PhysicalAddresses\n{{\n") +
				string.Format("    Business                 = {0}\n", PhysicalAddressesDictionary_Item2DebugString(oContact.PhysicalAddresses, PhysicalAddressKey.Business)) +
				string.Format("    Home                     = {0}\n", PhysicalAddressesDictionary_Item2DebugString(oContact.PhysicalAddresses, PhysicalAddressKey.Home)) +
				string.Format("    Other                    = {0}\n", PhysicalAddressesDictionary_Item2DebugString(oContact.PhysicalAddresses, PhysicalAddressKey.Other)) +
				string.Format("}}\n");
		}

		// The Safe wrapper is called twice: once to test for null and once to read the value.
		s += string.Format("PostalAddressIndex           = {0}\n", SafeContact_PostalAddressIndex(oContact) == null ? "null" : (SafeContact_PostalAddressIndex(oContact).Value.ToString()));
		s += string.Format("Profession                   = {0}\n", (oContact.Profession == null) ? "null" : string.Format("\"{0}\"", oContact.Profession));
		s += string.Format("SpouseName                   = {0}\n", (oContact.SpouseName == null) ? "null" : string.Format("\"{0}\"", oContact.SpouseName));
		s += string.Format("Surname                      = {0}\n", (oContact.Surname == null) ? "null" : string.Format("\"{0}\"", oContact.Surname));
		s += string.Format("WeddingAnniversary           = {0}\n", Date2DebugString(SafeContact_WeddingAnniversary(oContact)));

		s += string.Format("--BaseProperties-----\n");
		s += string.Format("Categories                   = {0}\n", StringList2DebugString(oContact.Categories));
		s += string.Format("LastModifiedTime             = {0}\n", oContact.LastModifiedTime.ToString());
		s += string.Format("Sensitivity                  = {0}\n", oContact.Sensitivity.ToString());
		s += string.Format("TextBody                     = {0}\n", String2DebugString(oContact.TextBody));

		s += string.Format("--ExtendedProperties-\n");

		// Each lookup scans the loaded extended properties linearly for the first one whose
		// definition compares == to a newly built definition from the getters. No match leaves the
		// local null, and its line prints null.
		ExtendedProperty prAnniversaryUtc = oContact.ExtendedProperties.FirstOrDefault(pr => (pr.PropertyDefinition == Tools.prAnniversaryUtc));
		ExtendedProperty prBirthdayUtc = oContact.ExtendedProperties.FirstOrDefault(pr => (pr.PropertyDefinition == Tools.prBirthdayUtc));
		ExtendedProperty prBusinessAddressPostOfficeBox = oContact.ExtendedProperties.FirstOrDefault(pr => (pr.PropertyDefinition == Tools.prBusinessAddressPostOfficeBox));
		ExtendedProperty prBusinessHomePage = oContact.ExtendedProperties.FirstOrDefault(pr => (pr.PropertyDefinition == Tools.prBusinessHomePage));
		ExtendedProperty prGender = oContact.ExtendedProperties.FirstOrDefault(pr => (pr.PropertyDefinition == Tools.prGender));
		ExtendedProperty prHomeAddressPostOfficeBox = oContact.ExtendedProperties.FirstOrDefault(pr => (pr.PropertyDefinition == Tools.prHomeAddressPostOfficeBox));
		ExtendedProperty prInternetFreeBusyAddress = oContact.ExtendedProperties.FirstOrDefault(pr => (pr.PropertyDefinition == Tools.prInternetFreeBusyAddress));
		ExtendedProperty prLocationEx = oContact.ExtendedProperties.FirstOrDefault(pr => (pr.PropertyDefinition == Tools.prLocationEx));
		ExtendedProperty prLocation = oContact.ExtendedProperties.FirstOrDefault(pr => (pr.PropertyDefinition == Tools.prLocation));
		ExtendedProperty prOtherAddressPostOfficeBox = oContact.ExtendedProperties.FirstOrDefault(pr => (pr.PropertyDefinition == Tools.prOtherAddressPostOfficeBox));
		ExtendedProperty prPersonalHomePage = oContact.ExtendedProperties.FirstOrDefault(pr => (pr.PropertyDefinition == Tools.prPersonalHomePage));
		ExtendedProperty prSchool = oContact.ExtendedProperties.FirstOrDefault(pr => (pr.PropertyDefinition == Tools.prSchool));
		ExtendedProperty prTitle = oContact.ExtendedProperties.FirstOrDefault(pr => (pr.PropertyDefinition == Tools.prTitle));
		ExtendedProperty prUser1 = oContact.ExtendedProperties.FirstOrDefault(pr => (pr.PropertyDefinition == Tools.prUser1));
		ExtendedProperty prUser2 = oContact.ExtendedProperties.FirstOrDefault(pr => (pr.PropertyDefinition == Tools.prUser2));
		ExtendedProperty prUser3 = oContact.ExtendedProperties.FirstOrDefault(pr => (pr.PropertyDefinition == Tools.prUser3));
		ExtendedProperty prUser4 = oContact.ExtendedProperties.FirstOrDefault(pr => (pr.PropertyDefinition == Tools.prUser4));
		ExtendedProperty prYomiCompany = oContact.ExtendedProperties.FirstOrDefault(pr => (pr.PropertyDefinition == Tools.prYomiCompany));
		ExtendedProperty prYomiFirstName = oContact.ExtendedProperties.FirstOrDefault(pr => (pr.PropertyDefinition == Tools.prYomiFirstName));
		ExtendedProperty prYomiLastName = oContact.ExtendedProperties.FirstOrDefault(pr => (pr.PropertyDefinition == Tools.prYomiLastName));
		ExtendedProperty prAccount = oContact.ExtendedProperties.FirstOrDefault(pr => (pr.PropertyDefinition == Tools.prAccount));
		ExtendedProperty prBillingInformation = oContact.ExtendedProperties.FirstOrDefault(pr => (pr.PropertyDefinition == Tools.prBillingInformation));
		ExtendedProperty prGovernmentIDNumber = oContact.ExtendedProperties.FirstOrDefault(pr => (pr.PropertyDefinition == Tools.prGovernmentIDNumber));
		ExtendedProperty prHobby = oContact.ExtendedProperties.FirstOrDefault(pr => (pr.PropertyDefinition == Tools.prHobby));
		ExtendedProperty prKeyword = oContact.ExtendedProperties.FirstOrDefault(pr => (pr.PropertyDefinition == Tools.prKeyword));
		ExtendedProperty prNetMeetingNames = oContact.ExtendedProperties.FirstOrDefault(pr => (pr.PropertyDefinition == Tools.prNetMeetingNames));
		ExtendedProperty prOrganizationalIDNumber = oContact.ExtendedProperties.FirstOrDefault(pr => (pr.PropertyDefinition == Tools.prOrganizationalIDNumber));
		ExtendedProperty prReferredBy = oContact.ExtendedProperties.FirstOrDefault(pr => (pr.PropertyDefinition == Tools.prReferredBy));

		// Date and short values go through ToString, while string values are cast. A stored value
		// of another type makes the cast throw InvalidCastException.
		s += string.Format("Anniversary(UTC)             = {0}\n", String2DebugString((prAnniversaryUtc == null) ? null : (prAnniversaryUtc.Value).ToString()));
		s += string.Format("Birthday(UTC)                = {0}\n", String2DebugString((prBirthdayUtc == null) ? null : (prBirthdayUtc.Value).ToString()));
		s += string.Format("BusinessAddressPostOfficeBox = {0}\n", String2DebugString((prBusinessAddressPostOfficeBox == null) ? null : (string)prBusinessAddressPostOfficeBox.Value));
		s += string.Format("BusinessHomePage             = {0}\n", String2DebugString((prBusinessHomePage == null) ? null : (string)prBusinessHomePage.Value));
		s += string.Format("Gender                       = {0}\n", (prGender == null) ? "null" : (prGender.Value).ToString());
		s += string.Format("HomeAddressPostOfficeBox     = {0}\n", String2DebugString((prHomeAddressPostOfficeBox == null) ? null : (string)prHomeAddressPostOfficeBox.Value));
		s += string.Format("InternetFreeBusyAddress      = {0}\n", String2DebugString((prInternetFreeBusyAddress == null) ? null : (string)prInternetFreeBusyAddress.Value));
		s += string.Format("LocationEx                   = {0}\n", String2DebugString((prLocationEx == null) ? null : (string)prLocationEx.Value));
		s += string.Format("Location                     = {0}\n", String2DebugString((prLocation == null) ? null : (string)prLocation.Value));
		s += string.Format("OtherAddressPostOfficeBox    = {0}\n", String2DebugString((prOtherAddressPostOfficeBox == null) ? null : (string)prOtherAddressPostOfficeBox.Value));
		s += string.Format("PersonalHomePage             = {0}\n", String2DebugString((prPersonalHomePage == null) ? null : (string)prPersonalHomePage.Value));
		s += string.Format("School                       = {0}\n", String2DebugString((prSchool == null) ? null : (string)prSchool.Value));
		s += string.Format("Title                        = {0}\n", String2DebugString((prTitle == null) ? null : (string)prTitle.Value));
		s += string.Format("User1                        = {0}\n", String2DebugString((prUser1 == null) ? null : (string)prUser1.Value));
		s += string.Format("User2                        = {0}\n", String2DebugString((prUser2 == null) ? null : (string)prUser2.Value));
		s += string.Format("User3                        = {0}\n", String2DebugString((prUser3 == null) ? null : (string)prUser3.Value));
		s += string.Format("User4                        = {0}\n", String2DebugString((prUser4 == null) ? null : (string)prUser4.Value));
		s += string.Format("YomiCompany                  = {0}\n", String2DebugString((prYomiCompany == null) ? null : (string)prYomiCompany.Value));
		s += string.Format("YomiFirstName                = {0}\n", String2DebugString((prYomiFirstName == null) ? null : (string)prYomiFirstName.Value));
		s += string.Format("YomiLastName                 = {0}\n", String2DebugString((prYomiLastName == null) ? null : (string)prYomiLastName.Value));
		s += string.Format("Account                      = {0}\n", String2DebugString((prAccount == null) ? null : (string)prAccount.Value));
		s += string.Format("BillingInformation           = {0}\n", String2DebugString((prBillingInformation == null) ? null : (string)prBillingInformation.Value));
		s += string.Format("GovernmentIDNumber           = {0}\n", String2DebugString((prGovernmentIDNumber == null) ? null : (string)prGovernmentIDNumber.Value));
		s += string.Format("Hobby                        = {0}\n", String2DebugString((prHobby == null) ? null : (string)prHobby.Value));
		s += string.Format("Keyword                      = {0}\n", String2DebugString((prKeyword == null) ? null : (string)prKeyword.Value));
		// The string array is cast and printed as a braced list, for example {"x", "y"}.
		s += string.Format("NetMeetingNames              = {0}\n", StringArray2DebugString((prNetMeetingNames == null) ? null : (string[])prNetMeetingNames.Value));
		s += string.Format("OrganizationalIDNumber       = {0}\n", String2DebugString((prOrganizationalIDNumber == null) ? null : (string)prOrganizationalIDNumber.Value));
		s += string.Format("ReferredBy                   = {0}\n", String2DebugString((prReferredBy == null) ? null : (string)prReferredBy.Value));

		return s;
	}

	/// <summary>
	/// Wraps the value in double quotes without escaping, so embedded quotes appear as they are.
	/// Null becomes the bare word null.
	/// </summary>
	private static string String2DebugString(string s)
	{
		return (s == null) ? "null" : string.Format("\"{0}\"", s);
	}

	/// <summary>
	/// Prints braces around comma-separated quoted items, with null items shown as null. For a,
	/// null, b this gives {"a", null, "b"}; an empty list gives {}, and a null list gives null
	/// without braces. The Length test works as a first-item check because every item adds at least
	/// two characters.
	/// </summary>
	private static string StringList2DebugString(StringList lst)
	{
		string s = "";

		if (lst == null)
		{
			s = "null";
		}
		else
		{
			foreach (string sItem in lst)
			{
				s += (s.Length > 0) ? ", " : "";
				s += (sItem == null) ? "null" : string.Format("\"{0}\"", sItem);
			}

			s = "{" + s + "}";
		}

		return s;
	}

	/// <summary>
	/// Same output format as StringList2DebugString, applied to a plain array.
	/// </summary>
	private static string StringArray2DebugString(string[] ar)
	{
		string s = "";

		if (ar == null)
		{
			s = "null";
		}
		else
		{
			foreach (string sItem in ar)
			{
				s += (s.Length > 0) ? ", " : "";
				s += (sItem == null) ? "null" : string.Format("\"{0}\"", sItem);
			}

			s = "{" + s + "}";
		}

		return s;
	}

	/// <summary>
	/// Uses the current culture's default date and time format.
	/// </summary>
	private static string Date2DebugString(DateTime? pdt)
	{
		return (pdt.HasValue) ? pdt.Value.ToString() : "null";
	}

	private static string EmailAddress2DebugString(EmailAddress oEmail)
	{
		return (oEmail == null) ? "null" : oEmail.ToString();
	}

	/// <summary>
	/// Lists the three email slots in the fixed order 1, 2, 3 and skips absent ones. If only slots
	/// 2 and 3 are set, the result shows two entries with no sign of which slots they came from. A
	/// null dictionary returns null rather than the text null.
	/// </summary>
	private static string EmailAddressDictionary2DebugString(EmailAddressDictionary mapEmails)
	{
		string s = "";

		if (mapEmails == null)
		{
			s = null;
		}
		else
		{
			EmailAddress oEmailAddress1 = null;
			EmailAddress oEmailAddress2 = null;
			EmailAddress oEmailAddress3 = null;

			mapEmails.TryGetValue(EmailAddressKey.EmailAddress1, out oEmailAddress1);
			mapEmails.TryGetValue(EmailAddressKey.EmailAddress2, out oEmailAddress2);
			mapEmails.TryGetValue(EmailAddressKey.EmailAddress3, out oEmailAddress3);

			if (oEmailAddress1 != null)
			{
				s += ((s.Length > 0) ? ", " : "") + Tools.EmailAddress2DebugString(oEmailAddress1);
			}

			if (oEmailAddress2 != null)
			{
				s += ((s.Length > 0) ? ", " : "") + Tools.EmailAddress2DebugString(oEmailAddress2);
			}

			if (oEmailAddress3 != null)
			{
				s += ((s.Length > 0) ? ", " : "") + Tools.EmailAddress2DebugString(oEmailAddress3);
			}

			s = "{" + s + "}";
		}

		return s;
	}

	/// <summary>
	/// Works like the email helper, but each IM address is a plain string and is quoted.
	/// </summary>
	private static string ImAddressDictionary2DebugString(ImAddressDictionary mapImAddresses)
	{
		string s = "";

		if (mapImAddresses == null)
		{
			s = null;
		}
		else
		{
			string sAddress1 = null;
			string sAddress2 = null;
			string sAddress3 = null;

			mapImAddresses.TryGetValue(ImAddressKey.ImAddress1, out sAddress1);
			mapImAddresses.TryGetValue(ImAddressKey.ImAddress2, out sAddress2);
			mapImAddresses.TryGetValue(ImAddressKey.ImAddress3, out sAddress3);

			if (sAddress1 != null)
			{
				s += ((s.Length > 0) ? ", " : "") + Tools.String2DebugString(sAddress1);
			}

			if (sAddress2 != null)
			{
				s += ((s.Length > 0) ? ", " : "") + Tools.String2DebugString(sAddress2);
			}

			if (sAddress3 != null)
			{
				s += ((s.Length > 0) ? ", " : "") + Tools.String2DebugString(sAddress3);
			}

			s = "{" + s + "}";
		}

		return s;
	}

	/// <summary>
	/// TryGetValue leaves s null when the key is absent, so a missing number and a null dictionary
	/// both print as null.
	/// </summary>
	private static string PhoneNumberDictionary_Item2DebugString(PhoneNumberDictionary mapPhones, PhoneNumberKey key)
	{
		string s = null;

		if (mapPhones != null)
		{
			mapPhones.TryGetValue(key, out s);
		}

		return String2DebugString(s);
	}

	/// <summary>
	/// Starts from the text null and replaces it only when the dictionary holds an entry for the
	/// key.
	/// </summary>
	private static string PhysicalAddressesDictionary_Item2DebugString(PhysicalAddressDictionary mapAddresses, PhysicalAddressKey key)
	{
		string s = "null";
		PhysicalAddressEntry oAddress = null;

		if (mapAddresses != null)
		{
			mapAddresses.TryGetValue(key, out oAddress);

			if (oAddress != null)
			{
				s = PhysicalAddressEntry2DebugString(oAddress);
			}
		}

		return s;
	}

	/// <summary>
	/// Prints the five address parts inside braces, each one quoted or null.
	/// </summary>
	private static string PhysicalAddressEntry2DebugString(PhysicalAddressEntry oAddress)
	{
		string s = "";

		if (oAddress == null)
		{
			s = "null";
		}
		else
		{
			s = string.Format("{{Street={0}, City={1}, State={2}, PostalCode={3}, Country={4}}}",
				String2DebugString(oAddress.Street),
				String2DebugString(oAddress.City),
				String2DebugString(oAddress.State),
				String2DebugString(oAddress.PostalCode),
				String2DebugString(oAddress.CountryOrRegion));
		}

		return s;
	}

	/// <summary>
	/// Joins byte buffers into one after trimming trailing spaces, tabs, CRs and LFs from each,
	/// with CRLF between kept buffers and none at the end. Leading whitespace is kept, and null,
	/// empty or whitespace-only buffers are skipped. Null or empty input, or input with nothing
	/// left after trimming, returns null. The collection is enumerated twice, so it must yield the
	/// same buffers in the same order both times.
	/// </summary>
	public static byte[] ConcatCards(Log log, ICollection<byte[]> colCards)
	{
		int iCount = (colCards == null) ? 0 : colCards.Count;
		byte[] buffRet = null;
		int iTotalLength = 0;
		List<int> lstLengths = null;
		int iNonEmpties = 0;
		int j = 0;

		if (iCount == 0)
		{
			return null;
		}

		lstLengths = new List<int>(iCount);

		foreach (byte[] buffC in colCards)
		{
			// Walks back from the end to the last byte that is not whitespace. iLength ends as the
			// trimmed length, or 0 when every byte is whitespace.
			int iLength = (buffC == null) ? 0 : buffC.GetLength(0);

			for (; iLength > 0; --iLength)
			{
				byte b = buffC[iLength - 1];

				if ((b != ' ') && (b != '\t') && (b != '\r') && (b != '\n'))
				{
					break;
				}
			}

			// Stored by position so the copy pass can reuse the trimmed length without scanning
			// again.
			lstLengths.Add(iLength);

			iTotalLength += iLength;

			if (iLength > 0)
			{
				++iNonEmpties;
			}
		}

		// If there are no cards, don't return a card.

		if (iNonEmpties == 0)
		{
			return null;
		}

		// Example: buffers A CR LF (3 bytes), null, and B C space space (4 bytes) trim to lengths
		// 1, 0 and 2. Two are non-empty, so the total is 1 + 2 + 2 = 5 bytes: A, CR, LF, B, C.
		iTotalLength += (iNonEmpties - 1) * 2;	// CRLF after each but the last
		buffRet = new byte[iTotalLength];
		j = 0;
		int iCard = 0;

		foreach (byte[] buffC in colCards)
		{
			// iCard advances for every buffer, empty ones included, so it stays aligned with
			// lstLengths.
			int iLength = lstLengths[iCard++];

			if (iLength > 0)
			{
				// The separator is written only once something has been copied, so CRLF falls
				// between kept buffers and never before the first.
				if (j > 0)
				{
					buffRet[j++] = 13;
					buffRet[j++] = 10;
				}

				System.Array.Copy(buffC, 0, buffRet, j, iLength);

				j += iLength;
			}
		}

		// log must be non-null here. The check confirms the copy filled exactly the computed
		// length.
		log.Assert(j == iTotalLength, "Tools.ConcatCards", "1465");

		return buffRet;
	}

	// Use a simple check without regexps:
	// somevalue@somevalue.somevalue
	// somevalue != ""

	public static bool IsEmailAddress(string s)
	{
		int i = -1;

		string sUser = string.Empty;
		string sDomain = string.Empty;
		string sTLD = string.Empty;

		if (string.IsNullOrEmpty(s)) return false;

		// Trimmed before splitting, so surrounding spaces neither pass nor fail the check, while
		// inner spaces are not rejected.
		s = s.Trim();

		if (string.IsNullOrEmpty(s)) return false;

		i = s.IndexOf('@');

		if (i < 0)
		{
			// With no @, the whole string becomes the local part and the domain and top-level part
			// stay empty, so the result is false.
			sUser = s;
		}
		else
		{
			sUser = (i == 0) ? string.Empty : s.Substring(0, i);

			// A trailing @ leaves an empty remainder, whose LastIndexOf gives -1 and so an empty
			// domain.
			string sRemainder = (i == s.Length - 1) ? string.Empty : s.Substring(i + 1);

			i = sRemainder.LastIndexOf('.');

			if (i < 0)
			{
				sDomain = sRemainder;
			}
			else
			{
				sDomain = (i == 0) ? string.Empty : sRemainder.Substring(0, i);
				sTLD = (i == sRemainder.Length - 1) ? string.Empty : sRemainder.Substring(i + 1);
			}
		}

		return ((sUser.Length > 0) && (sDomain.Length > 0) && (sTLD.Length > 0));
	}
	}
}
