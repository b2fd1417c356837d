using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace CardConverter4Team
{
	/// <summary>
	/// One contact with the fields of a desktop mail client's contact item. vCard has standard properties for
	/// the common fields; the others travel as X- properties so that a generated card reads back the same.
	/// </summary>
	public class CardContact
	{
		// X- properties of the plain text fields, in the order they are written.
		static readonly string[] s_xNames =
		{
			"X-MAIDENNAME", "X-PHONETIC-FIRST-NAME", "X-PHONETIC-MIDDLE-NAME", "X-PHONETIC-LAST-NAME", "X-PHONETIC-ORG",
			"X-MANAGER", "X-ASSISTANT", "X-SPOUSE", "X-REFERRED-BY", "X-ACCOUNT", "X-BILLING-INFORMATION", "X-GOVERNMENT-ID",
			"X-HOBBY", "X-KEYWORD", "X-LOCATION", "X-LOCATION-EX", "X-MILEAGE", "X-ORGANIZATIONAL-ID", "X-SCHOOL",
			"X-USER1", "X-USER2", "X-USER3", "X-USER4", "X-NETMEETING-NAMES", "X-NETMEETING-ALIAS", "X-NETMEETING-SERVER",
		};

		// Telephone slots: the EContactTelephone values, then the second business and home numbers.
		const int TEL_BUSINESS2 = 18, TEL_HOME2 = 19, TEL_SLOTS = 20;

		// TEL type parameters of each EContactTelephone value (index = value).
		static readonly string[][] s_telTypes =
		{
			null, new[] { "WORK", "VOICE" }, new[] { "WORK", "FAX" }, new[] { "HOME", "VOICE" }, new[] { "HOME", "FAX" }, new[] { "CELL", "VOICE" },
			new[] { "CAR", "VOICE" }, new[] { "PAGER" }, new[] { "ISDN" }, new[] { "PREF", "VOICE" }, new[] { "VOICE" }, new[] { "FAX" },
			new[] { "X-ASSISTANT" }, new[] { "X-COMPANY-MAIN" }, new[] { "X-CALLBACK" }, new[] { "X-RADIO" }, new[] { "X-TTYTDD" }, new[] { "X-TELEX" },
		};

		readonly Dictionary<string, string> m_x = new Dictionary<string, string>();
		readonly CardContactAddress[] m_addresses = new CardContactAddress[4];
		readonly string[] m_phones = new string[TEL_SLOTS];
		readonly List<string> m_emails = new List<string>();
		readonly List<string> m_emailTypes = new List<string>();
		readonly List<string> m_ims = new List<string>();
		readonly List<string> m_children = new List<string>();
		DateTime? m_birthday, m_anniversary, m_lastModified;
		byte[] m_photo;
		string m_photoExt;

		public string FormattedName { get; set; }
		public string FirstName { get; set; }
		public string MiddleName { get; set; }
		public string LastName { get; set; }
		public string Title { get; set; }
		public string Suffix { get; set; }
		public string NickName { get; set; }
		public string CompanyName { get; set; }
		public string Department { get; set; }
		public string JobTitle { get; set; }
		public string Profession { get; set; }
		public string UID { get; set; }
		public string Body { get; set; }
		public string Categories { get; set; }
		public string InternetFreeBusyAddress { get; set; }
		public EContactGender Gender { get; set; }
		public EContactSensitivity Sensitivity { get; set; }
		public EContactAddress SelectedMailingAddress { get; set; }

		public string MaidenName { get { return X("X-MAIDENNAME"); } set { X("X-MAIDENNAME", value); } }
		public string PhoneticFirstName { get { return X("X-PHONETIC-FIRST-NAME"); } set { X("X-PHONETIC-FIRST-NAME", value); } }
		public string PhoneticMiddleName { get { return X("X-PHONETIC-MIDDLE-NAME"); } set { X("X-PHONETIC-MIDDLE-NAME", value); } }
		public string PhoneticLastName { get { return X("X-PHONETIC-LAST-NAME"); } set { X("X-PHONETIC-LAST-NAME", value); } }
		public string YomiCompany { get { return X("X-PHONETIC-ORG"); } set { X("X-PHONETIC-ORG", value); } }
		public string ReferredBy { get { return X("X-REFERRED-BY"); } set { X("X-REFERRED-BY", value); } }
		public string Account { get { return X("X-ACCOUNT"); } set { X("X-ACCOUNT", value); } }
		public string BillingInformation { get { return X("X-BILLING-INFORMATION"); } set { X("X-BILLING-INFORMATION", value); } }
		public string GovernmentIDNumber { get { return X("X-GOVERNMENT-ID"); } set { X("X-GOVERNMENT-ID", value); } }
		public string Hobby { get { return X("X-HOBBY"); } set { X("X-HOBBY", value); } }
		public string Keyword { get { return X("X-KEYWORD"); } set { X("X-KEYWORD", value); } }
		public string Location { get { return X("X-LOCATION"); } set { X("X-LOCATION", value); } }
		public string LocationEx { get { return X("X-LOCATION-EX"); } set { X("X-LOCATION-EX", value); } }
		public string Mileage { get { return X("X-MILEAGE"); } set { X("X-MILEAGE", value); } }
		public string OrganizationalIDNumber { get { return X("X-ORGANIZATIONAL-ID"); } set { X("X-ORGANIZATIONAL-ID", value); } }
		public string School { get { return X("X-SCHOOL"); } set { X("X-SCHOOL", value); } }
		public string User1 { get { return X("X-USER1"); } set { X("X-USER1", value); } }
		public string User2 { get { return X("X-USER2"); } set { X("X-USER2", value); } }
		public string User3 { get { return X("X-USER3"); } set { X("X-USER3", value); } }
		public string User4 { get { return X("X-USER4"); } set { X("X-USER4", value); } }
		public string NetMeetingNames { get { return X("X-NETMEETING-NAMES"); } set { X("X-NETMEETING-NAMES", value); } }
		public string NetMeetingAlias { get { return X("X-NETMEETING-ALIAS"); } set { X("X-NETMEETING-ALIAS", value); } }
		public string NetMeetingServer { get { return X("X-NETMEETING-SERVER"); } set { X("X-NETMEETING-SERVER", value); } }

		public string ManagerName { get { return X("X-MANAGER"); } }
		public string AssistantName { get { return X("X-ASSISTANT"); } }
		public string Spouse { get { return X("X-SPOUSE"); } }
		/// <summary>The children, joined by the current culture's list separator.</summary>
		public string Children { get { return m_children.Count == 0 ? null : string.Join(ListSeparator, m_children.ToArray()); } }

		public string FileAs
		{
			get
			{
				if (!string.IsNullOrEmpty(FormattedName)) return FormattedName;
				string sName = Join(", ", LastName, Join(" ", FirstName, MiddleName));
				if (sName.Length > 0) return sName;
				return !string.IsNullOrEmpty(CompanyName) ? CompanyName : Email1;
			}
		}

		public CardContactAddress BusinessAddress { get { return m_addresses[(int)EContactAddress.Business]; } }
		public CardContactAddress HomeAddress { get { return m_addresses[(int)EContactAddress.Home]; } }
		public CardContactAddress OtherAddress { get { return m_addresses[(int)EContactAddress.Other]; } }

		public string BusinessTelephoneNumber { get { return m_phones[(int)EContactTelephone.Business]; } }
		public string Business2TelephoneNumber { get { return m_phones[TEL_BUSINESS2]; } }
		public string BusinessFaxNumber { get { return m_phones[(int)EContactTelephone.BusinessFax]; } }
		public string HomeTelephoneNumber { get { return m_phones[(int)EContactTelephone.Home]; } }
		public string Home2TelephoneNumber { get { return m_phones[TEL_HOME2]; } }
		public string HomeFaxNumber { get { return m_phones[(int)EContactTelephone.HomeFax]; } }
		public string MobileTelephoneNumber { get { return m_phones[(int)EContactTelephone.Mobile]; } }
		public string CarTelephoneNumber { get { return m_phones[(int)EContactTelephone.Car]; } }
		public string PagerNumber { get { return m_phones[(int)EContactTelephone.Pager]; } }
		public string ISDNNumber { get { return m_phones[(int)EContactTelephone.ISDN]; } }
		public string PrimaryTelephoneNumber { get { return m_phones[(int)EContactTelephone.Primary]; } }
		public string OtherTelephoneNumber { get { return m_phones[(int)EContactTelephone.Other]; } }
		public string OtherFaxNumber { get { return m_phones[(int)EContactTelephone.OtherFax]; } }
		public string AssistantTelephoneNumber { get { return m_phones[(int)EContactTelephone.Assistant]; } }
		public string CompanyMainTelephoneNumber { get { return m_phones[(int)EContactTelephone.CompanyMain]; } }
		public string CallbackTelephoneNumber { get { return m_phones[(int)EContactTelephone.Callback]; } }
		public string RadioTelephoneNumber { get { return m_phones[(int)EContactTelephone.Radio]; } }
		public string TTYTDDTelephoneNumber { get { return m_phones[(int)EContactTelephone.TTYTTD]; } }
		public string TelexNumber { get { return m_phones[(int)EContactTelephone.Telex]; } }

		public string Email1 { get { return Item(m_emails, 0); } }
		public string Email2 { get { return Item(m_emails, 1); } }
		public string Email3 { get { return Item(m_emails, 2); } }
		public string Email1AddressType { get { return Item(m_emailTypes, 0); } }
		public string Email2AddressType { get { return Item(m_emailTypes, 1); } }
		public string Email3AddressType { get { return Item(m_emailTypes, 2); } }
		public string IMAddress { get { return Item(m_ims, 0); } }
		public string BusinessHomePage { get; private set; }
		public string PersonalHomePage { get; private set; }

		/// <summary>An empty date reads as new DateTime(0); setting DateTime(0) or the OLE zero date clears it.</summary>
		public DateTime Birthday { get { return m_birthday ?? new DateTime(0); } set { m_birthday = DateOrNull(value); } }
		public bool BirthdayIsEmpty { get { return !m_birthday.HasValue; } }
		public DateTime Anniversary { get { return m_anniversary ?? new DateTime(0); } }
		public bool AnniversaryIsEmpty { get { return !m_anniversary.HasValue; } }
		public DateTime LastModificationTime { get { return m_lastModified ?? new DateTime(0); } set { m_lastModified = DateOrNull(value); } }
		public bool LastModificationTimeIsEmpty { get { return !m_lastModified.HasValue; } }

		public object Photo { get { return m_photo; } }
		public int PhotoSize { get { return m_photo == null ? 0 : m_photo.Length; } }
		/// <summary>File extension of the photo without the dot ("jpg", "png", ...).</summary>
		public string PhotoExt { get { return m_photoExt; } }

		static string ListSeparator { get { return CultureInfo.CurrentCulture.TextInfo.ListSeparator; } }

		static string Item(List<string> list, int i)
		{
			return i < list.Count ? list[i] : null;
		}

		static string Join(string sSep, params string[] parts)
		{
			List<string> list = new List<string>();
			foreach (string s in parts)
				if (!string.IsNullOrEmpty(s)) list.Add(s);
			return string.Join(sSep, list.ToArray());
		}

		static DateTime? DateOrNull(DateTime dt)
		{
			return (dt.Ticks == 0 || dt == new DateTime(1899, 12, 30)) ? (DateTime?)null : dt;
		}

		string X(string sName)
		{
			string s;
			return m_x.TryGetValue(sName, out s) ? s : null;
		}

		void X(string sName, string sValue)
		{
			if (string.IsNullOrEmpty(sValue)) m_x.Remove(sName);
			else m_x[sName] = sValue;
		}

		#region mutators

		public void Clear()
		{
			FormattedName = FirstName = MiddleName = LastName = Title = Suffix = NickName = null;
			CompanyName = Department = JobTitle = Profession = UID = Body = Categories = InternetFreeBusyAddress = null;
			Gender = EContactGender.Unspecified;
			Sensitivity = EContactSensitivity.Default;
			m_x.Clear();
			m_birthday = m_lastModified = null;
			m_photo = null;
			m_photoExt = null;
			ClearAddresses();
			ClearPhones();
			ClearEmails();
			ClearIMPPs();
			ClearRelatedNames();
			ClearURLs();
			ClearDates();
		}

		public void ClearAddresses()
		{
			Array.Clear(m_addresses, 0, m_addresses.Length);
			SelectedMailingAddress = 0;
		}

		public void ClearPhones()
		{
			Array.Clear(m_phones, 0, m_phones.Length);
		}

		public void ClearEmails()
		{
			m_emails.Clear();
			m_emailTypes.Clear();
		}

		public void ClearIMPPs()
		{
			m_ims.Clear();
		}

		/// <summary>Clears manager, assistant, spouse and children; ReferredBy is a plain property and stays.</summary>
		public void ClearRelatedNames()
		{
			m_x.Remove("X-MANAGER");
			m_x.Remove("X-ASSISTANT");
			m_x.Remove("X-SPOUSE");
			m_children.Clear();
		}

		public void ClearURLs()
		{
			BusinessHomePage = PersonalHomePage = null;
		}

		/// <summary>Clears the added dates (the anniversary); the birthday is a plain property and stays.</summary>
		public void ClearDates()
		{
			m_anniversary = null;
		}

		public void AddAddress(string poBox, string officeLocation, string street, string city, string state, string postalCode, string country, EContactAddress type)
		{
			int i = (int)type;
			if (i < 1 || i > 3) throw new ArgumentOutOfRangeException("type");
			m_addresses[i] = new CardContactAddress
			{
				PostOfficeBox = poBox, OfficeLocation = officeLocation, Street = street, City = city, State = state, PostalCode = postalCode, Country = country
			};
		}

		/// <summary>A second business or home number fills the Business2 / Home2 slot; other kinds are replaced.</summary>
		public void AddTelephone(string number, EContactTelephone type)
		{
			int i = (int)type;
			if (i < 1 || i >= s_telTypes.Length) throw new ArgumentOutOfRangeException("type");
			if (type == EContactTelephone.Business && !string.IsNullOrEmpty(m_phones[i]) && string.IsNullOrEmpty(m_phones[TEL_BUSINESS2]))
				i = TEL_BUSINESS2;
			else if (type == EContactTelephone.Home && !string.IsNullOrEmpty(m_phones[i]) && string.IsNullOrEmpty(m_phones[TEL_HOME2]))
				i = TEL_HOME2;
			m_phones[i] = number;
		}

		/// <summary>Fills Email1, then Email2, Email3; the routing type defaults to SMTP.</summary>
		public void AddEmail(string address, string routingType = null)
		{
			if (string.IsNullOrEmpty(address) || m_emails.Count >= 3) return;
			m_emails.Add(address);
			m_emailTypes.Add(string.IsNullOrEmpty(routingType) ? "SMTP" : routingType);
		}

		public void AddIMAddress(string address)
		{
			if (!string.IsNullOrEmpty(address)) m_ims.Add(address);
		}

		public void AddRelatedName(string name, EContactRelatedName type, object label = null)
		{
			if (string.IsNullOrEmpty(name)) return;
			switch (type)
			{
				case EContactRelatedName.Assistant: X("X-ASSISTANT", name); break;
				case EContactRelatedName.Manager: X("X-MANAGER", name); break;
				case EContactRelatedName.Spouse: X("X-SPOUSE", name); break;
				case EContactRelatedName.Children: m_children.Add(name); break;
				default: throw new ArgumentOutOfRangeException("type");
			}
		}

		public void AddUrl(string url, EContactUrl type)
		{
			if (type == EContactUrl.Business) BusinessHomePage = url;
			else if (type == EContactUrl.Personal) PersonalHomePage = url;
			else throw new ArgumentOutOfRangeException("type");
		}

		/// <summary>An empty date (DateTime(0) or the OLE zero date) leaves the anniversary empty.</summary>
		public void AddAnniversaryDate(DateTime date, object label = null)
		{
			m_anniversary = DateOrNull(date);
		}

		/// <summary>Sets the photo; photoType may name the image type ("jpg", "PNG"), else it is read from the data.</summary>
		public void SetPhoto(byte[] data, object photoType = null)
		{
			m_photo = (data == null || data.Length == 0) ? null : data;
			string sType = photoType as string;
			m_photoExt = m_photo == null ? null : !string.IsNullOrEmpty(sType) ? PhotoTypeToExt(sType) : DetectPhotoExt(m_photo);
		}

		static string PhotoTypeToExt(string sType)
		{
			sType = sType.Trim().TrimStart('.').ToLowerInvariant();
			if (sType.StartsWith("image/")) sType = sType.Substring(6);
			return sType == "jpeg" ? "jpg" : sType;
		}

		static string DetectPhotoExt(byte[] data)
		{
			if (data.Length >= 4 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G') return "png";
			if (data.Length >= 3 && data[0] == 'G' && data[1] == 'I' && data[2] == 'F') return "gif";
			if (data.Length >= 2 && data[0] == 'B' && data[1] == 'M') return "bmp";
			return "jpg";
		}

		#endregion

		#region vCard

		/// <summary>Serialises the contact as a vCard 2.1 or 3.0 in the given code page; returns byte[].</summary>
		public object GenerateCard(double version, int codepage, object isoName)
		{
			VCardWriter w = new VCardWriter(version, codepage, isoName);
			w.Parts("N", string.Empty, true, LastName, FirstName, MiddleName, Title, Suffix);
			string sFN = FormattedName;
			if (string.IsNullOrEmpty(sFN)) sFN = Join(" ", Title, FirstName, MiddleName, LastName, Suffix);
			if (sFN.Length == 0) sFN = FileAs ?? string.Empty;
			w.Parts("FN", string.Empty, true, sFN);
			w.Text("NICKNAME", string.Empty, NickName);
			w.Parts("ORG", string.Empty, false, CompanyName, Department);
			w.Text("TITLE", string.Empty, JobTitle);
			w.Text("ROLE", string.Empty, Profession);
			for (int i = 1; i <= 3; i++)
			{
				CardContactAddress a = m_addresses[i];
				if (a == null || a.IsEmpty) continue;
				string sType = i == (int)EContactAddress.Business ? "WORK" : i == (int)EContactAddress.Home ? "HOME" : "POSTAL";
				w.Parts("ADR", w.Types(sType, (int)SelectedMailingAddress == i ? "PREF" : null), true, a.PostOfficeBox, a.OfficeLocation, a.Street, a.City, a.State, a.PostalCode, a.Country);
			}
			for (int i = 1; i < TEL_SLOTS; i++)
				w.Text("TEL", w.Types(s_telTypes[i == TEL_BUSINESS2 ? (int)EContactTelephone.Business : i == TEL_HOME2 ? (int)EContactTelephone.Home : i]), m_phones[i]);
			for (int i = 0; i < m_emails.Count; i++)
				w.Text("EMAIL", w.Types(m_emailTypes[i] == "SMTP" ? "INTERNET" : m_emailTypes[i], i == 0 ? "PREF" : null), m_emails[i]);
			foreach (string sIm in m_ims)
				w.Text("IMPP", string.Empty, sIm);
			w.Text("URL", w.Types("WORK"), BusinessHomePage);
			w.Text("URL", w.Types("HOME"), PersonalHomePage);
			if (m_birthday.HasValue)
				w.Text("BDAY", string.Empty, VCardText.FormatDate(m_birthday.Value));
			if (m_anniversary.HasValue)
				w.Text("X-ANNIVERSARY", string.Empty, VCardText.FormatDate(m_anniversary.Value));
			w.Text("NOTE", string.Empty, Body);
			if (!string.IsNullOrEmpty(Categories))
				w.List("CATEGORIES", Categories.Split(new string[] { ListSeparator }, StringSplitOptions.RemoveEmptyEntries));
			if (Sensitivity != EContactSensitivity.Normal)
				w.Text("CLASS", string.Empty, Sensitivity.ToString().ToUpperInvariant());
			if (Gender != EContactGender.Unspecified)
				w.Text("X-GENDER", string.Empty, Gender == EContactGender.Male ? "Male" : "Female");
			w.Text("FBURL", string.Empty, InternetFreeBusyAddress);
			foreach (string sName in s_xNames)
				w.Text(sName, string.Empty, X(sName));
			foreach (string sChild in m_children)
				w.Text("X-CHILD", string.Empty, sChild);
			if (m_photo != null)
				w.Binary("PHOTO", m_photoExt == "jpg" ? "JPEG" : m_photoExt.ToUpperInvariant(), m_photo);
			w.Text("UID", string.Empty, UID);
			if (m_lastModified.HasValue)
				w.Text("REV", string.Empty, m_lastModified.Value.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture));
			return w.GetBytes();
		}

		/// <summary>Fills the contact from the lines of one card; a property that cannot be decoded is left out.</summary>
		internal void Load(List<VCardLine> lines)
		{
			Clear();
			foreach (VCardLine l in lines)
			{
				try
				{
					LoadLine(l);
				}
				catch (FormatException)
				{
				}
			}
		}

		void LoadLine(VCardLine l)
		{
			string[] p;
			switch (l.Name)
			{
				case "N":
					p = l.GetParts(5);
					LastName = p[0]; FirstName = p[1]; MiddleName = p[2]; Title = p[3]; Suffix = p[4];
					break;
				case "FN": FormattedName = l.GetText(); break;
				case "NICKNAME": NickName = l.GetText(); break;
				case "ORG":
					p = l.GetParts(2);
					CompanyName = p[0]; Department = p[1];
					break;
				case "TITLE": JobTitle = l.GetText(); break;
				case "ROLE": Profession = l.GetText(); break;
				case "ADR":
					EContactAddress eAddr = l.HasType("WORK") ? EContactAddress.Business : l.HasType("HOME") ? EContactAddress.Home : EContactAddress.Other;
					if (m_addresses[(int)eAddr] != null) break;
					p = l.GetParts(7);
					AddAddress(p[0], p[1], p[2], p[3], p[4], p[5], p[6], eAddr);
					if (l.HasType("PREF")) SelectedMailingAddress = eAddr;
					break;
				case "TEL": AddTelephone(l.GetText(), TelType(l)); break;
				case "EMAIL":
					string sType = l.Types.Find(t => t != "INTERNET" && t != "PREF" && t != "WORK" && t != "HOME" && t != "OTHER");
					AddEmail(l.GetText(), sType);
					break;
				case "IMPP": AddIMAddress(l.GetText()); break;
				case "URL":
					if (l.HasType("WORK") || (!l.HasType("HOME") && BusinessHomePage == null)) BusinessHomePage = l.GetText();
					else PersonalHomePage = l.GetText();
					break;
				case "BDAY": m_birthday = VCardText.ParseDate(l.GetText().Split('T')[0]); break;	// the day only, no time zone shift
				case "X-ANNIVERSARY": m_anniversary = VCardText.ParseDate(l.GetText().Split('T')[0]); break;
				case "REV": m_lastModified = VCardText.ParseDate(l.GetText()); break;
				case "NOTE": Body = l.GetText(); break;
				case "CATEGORIES": Categories = string.Join(ListSeparator, VCardText.SplitEscaped(l.GetRawText(), ',').ConvertAll(s => s.Trim()).ToArray()); break;
				case "CLASS":
					EContactSensitivity eSens;
					if (Enum.TryParse(l.GetText().Trim(), true, out eSens)) Sensitivity = eSens;
					break;
				case "X-GENDER":
					string sGender = l.GetText().Trim().ToUpperInvariant();
					Gender = sGender.StartsWith("M") ? EContactGender.Male : sGender.StartsWith("F") ? EContactGender.Female : EContactGender.Unspecified;
					break;
				case "FBURL": InternetFreeBusyAddress = l.GetText(); break;
				case "X-CHILD": m_children.Add(l.GetText()); break;
				case "UID": UID = l.GetText(); break;
				case "PHOTO":
					if (l.Encoding != "B" && l.Encoding != "BASE64") break;
					string sPhotoType = l.Types.Find(t => t != "PREF");
					SetPhoto(l.GetBytes(), sPhotoType);
					break;
				default:
					if (Array.IndexOf(s_xNames, l.Name) >= 0) X(l.Name, l.GetText());
					break;
			}
		}

		static EContactTelephone TelType(VCardLine l)
		{
			for (int i = (int)EContactTelephone.Assistant; i <= (int)EContactTelephone.Telex; i++)
				if (l.HasType(s_telTypes[i][0])) return (EContactTelephone)i;
			bool bWork = l.HasType("WORK"), bHome = l.HasType("HOME");
			if (l.HasType("FAX")) return bWork ? EContactTelephone.BusinessFax : bHome ? EContactTelephone.HomeFax : EContactTelephone.OtherFax;
			if (l.HasType("CELL")) return EContactTelephone.Mobile;
			if (l.HasType("CAR")) return EContactTelephone.Car;
			if (l.HasType("PAGER")) return EContactTelephone.Pager;
			if (l.HasType("ISDN")) return EContactTelephone.ISDN;
			if (bWork) return EContactTelephone.Business;
			if (bHome) return EContactTelephone.Home;
			if (l.HasType("PREF")) return EContactTelephone.Primary;
			return EContactTelephone.Other;
		}

		/// <summary>True when the card holds no name, organisation, e-mail or telephone.</summary>
		internal bool IsEmpty()
		{
			return string.IsNullOrEmpty(FileAs) && Array.TrueForAll(m_phones, string.IsNullOrEmpty);
		}

		/// <summary>Duplicate key: names (the formatted name when they are empty) and organisation, case-insensitive.</summary>
		internal string DRKey()
		{
			string sName = Join("\u0001", FirstName, MiddleName, LastName, Suffix);
			if (sName.Length == 0) sName = FormattedName ?? string.Empty;
			return (sName + "\u0002" + CompanyName + "\u0002" + Department).Trim().ToUpperInvariant();
		}

		/// <summary>Newer by last-modified time; a card without one is never newer, and any time beats none.</summary>
		internal bool IsNewerThan(CardContact other)
		{
			if (!m_lastModified.HasValue) return false;
			if (!other.m_lastModified.HasValue) return true;
			return m_lastModified.Value.ToUniversalTime() > other.m_lastModified.Value.ToUniversalTime();
		}

		#endregion
	}
}
