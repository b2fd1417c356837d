namespace CardConverter4Team
{
	/// <summary>Duplicate resolution of an import. TransferAll (0) means no resolution at all.</summary>
	public enum EDRMethod
	{
		TransferAll = 0,
		KeepNewest = 1,
		DoNotImport = 2,
	}

	[System.Flags]
	public enum EConverterLoadFlags
	{
		SkipSameContacts = 1,
	}

	/// <summary>Address kinds; the values match the EWS PhysicalAddressIndex (Business 1, Home 2, Other 3).</summary>
	public enum EContactAddress
	{
		Business = 1,
		Home = 2,
		Other = 3,
		BUSINESS = Business,
		HOME = Home,
		OTHER = Other,
		cntADDR_BUSINESS = Business,
		cntADDR_HOME = Home,
		cntADDR_OTHER = Other,
	}

	public enum EContactTelephone
	{
		Business = 1,
		BusinessFax = 2,
		Home = 3,
		HomeFax = 4,
		Mobile = 5,
		Car = 6,
		Pager = 7,
		ISDN = 8,
		Primary = 9,
		Other = 10,
		OtherFax = 11,
		Assistant = 12,
		CompanyMain = 13,
		Callback = 14,
		Radio = 15,
		TTYTTD = 16,
		Telex = 17,
		cntTEL_BUSINESS = Business,
		cntTEL_BUSINESS_FAX = BusinessFax,
		cntTEL_HOME = Home,
		cntTEL_HOME_FAX = HomeFax,
		cntTEL_MOBILE = Mobile,
		cntTEL_CAR = Car,
		cntTEL_PAGER = Pager,
		cntTEL_ISDN = ISDN,
		cntTEL_PRIMARY = Primary,
		cntTEL_OTHER = Other,
		cntTEL_OTHER_FAX = OtherFax,
		cntTEL_ASSISTANT = Assistant,
		cntTEL_COMPANY_MAIN = CompanyMain,
		cntTEL_CALLBACK = Callback,
		cntTEL_RADIO = Radio,
		cntTEL_TTYTDD = TTYTTD,
		cntTEL_TELEX = Telex,
	}

	public enum EContactRelatedName
	{
		Assistant = 1,
		Manager = 2,
		Spouse = 3,
		Children = 4,
		cntREL_ASSISTANT = Assistant,
		cntREL_MANAGER = Manager,
		cntREL_SPOUSE = Spouse,
		cntREL_CHILD = Children,
	}

	public enum EContactUrl
	{
		Business = 1,
		Personal = 2,
		cntURL_BUSINESS = Business,
		cntURL_PERSONAL = Personal,
	}

	/// <summary>Same values as the application's gender enum and the MAPI gender property.</summary>
	public enum EContactGender
	{
		Unspecified = 0,
		Female = 1,
		Male = 2,
		gndNotSpecified = Unspecified,
	}

	/// <summary>Same values as the application's sensitivity enum and the EWS sensitivity.</summary>
	public enum EContactSensitivity
	{
		Normal = 0,
		Personal = 1,
		Private = 2,
		Confidential = 3,
		Default = Normal,
	}
}
