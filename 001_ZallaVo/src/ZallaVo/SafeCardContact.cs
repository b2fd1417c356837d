/*
 * Copies the values of a CardContact into a plain object made only of public fields, so later code
 * works with managed strings, dates and arrays. The constructor reads every property one by one.
 * It turns the source's "IsEmpty" flags into null dates. It builds three Address snapshots through
 * CreateAddress, which releases each COM address object once its strings are copied. The optional
 * ID passed to the constructor is stored unchanged, and SafeCardContactSortedList later uses it to
 * choose between a create list and an overwrite list.
 */
using System;
using System.Runtime.InteropServices;
using CardConverter4Team;

namespace ZallaVo
{
    /// <summary>
    /// The fields mirror the source contact's properties, with a few conversions: nullable dates,
    /// an int mailing-address selector, a null photo when the source has none, and Yomi names taken
    /// from the Phonetic properties.
    /// </summary>
    class SafeCardContact
    {
        /// <summary>
        /// Holds the eight address strings of one source address; a contact field of this type
        /// stays null when the source address was missing or empty.
        /// </summary>
        public class Address
        {
            public string City;
            public string Country;
            public string OfficeLocation;
            public string PostalCode;
            public string PostOfficeBox;
            public string State;
            public string Street;
            public string StreetAndOfficeLocation;
        }

        /// <summary>
        /// Stays null unless the constructor receives an ID; SafeCardContactSortedList.Add treats
        /// both null and empty as "create new" and anything else as "overwrite".
        /// </summary>
        public string ID2OVERWRITE;

        public string FirstName;
        public string MiddleName;
        public string LastName;
        public string Title;
        public string Suffix;
        public string FormattedName;
        public string NickName;
        public string MaidenName;
        public string CompanyName;
        public string Department;
        public string JobTitle;
        public string Body;
        public string Profession;
        public DateTime? Birthday;

        public Address BusinessAddress;
        public Address HomeAddress;
        public Address OtherAddress;

        /// <summary>
        /// Holds the source's SelectedMailingAddress enum as a plain int, so the value is the
        /// enum's numeric value.
        /// </summary>
        public int SelectedMailingAddress;

        public string BusinessTelephoneNumber;
        public string Business2TelephoneNumber;
        public string BusinessFaxNumber;
        public string HomeTelephoneNumber;
        public string Home2TelephoneNumber;
        public string HomeFaxNumber;
        public string MobileTelephoneNumber;
        public string CarTelephoneNumber;
        public string PagerNumber;
        public string ISDNNumber;
        public string PrimaryTelephoneNumber;
        public string OtherTelephoneNumber;
        public string OtherFaxNumber;
        public string AssistantTelephoneNumber;
        public string CompanyMainTelephoneNumber;
        public string CallbackTelephoneNumber;
        public string RadioTelephoneNumber;
        public string TTYTDDTelephoneNumber;
        public string TelexNumber;
        public string Email1;
        public string Email2;
        public string Email3;
        public string IMAddress;
        public string Categories;
        public string ManagerName;
        public string AssistantName;
        public string Spouse;
        public string Children;
        public string BusinessHomePage;
        public string PersonalHomePage;
        public DateTime? Anniversary;
        public string NetMeetingNames;
        public string InternetFreeBusyAddress;
        public string User1;
        public string User2;
        public string User3;
        public string User4;
        public string Hobby;
        public string YomiFirstName;
        public string YomiMiddleName;
        public string YomiLastName;
        public string YomiCompany;
        public string Account;
        public string BillingInformation;
        public string GovernmentIDNumber;
        public string Keyword;
        public string Location;
        public string LocationEx;
        public string Mileage;
        public string OrganizationalIDNumber;
        public string ReferredBy;
        public string School;
        public EContactSensitivity Sensitivity;
        public EContactGender Gender;

        public byte[] Photo;
        /// <summary>
        /// Derived from Photo and not stored, so it always matches the array; with no photo Photo
        /// is null and this reports 0.
        /// </summary>
        public int PhotoSize { get { if (Photo != null) { return Photo.Length; } return 0; } }
        public string PhotoExt;

        public DateTime? LastModificationTime;

        /// <summary>
        /// Id2Overwrite defaults to null. oCardContact must not be null, because every line reads
        /// from it.
        /// </summary>
        public SafeCardContact(CardContact oCardContact, string Id2Overwrite = null)
        {
            ID2OVERWRITE = Id2Overwrite;

            FirstName = oCardContact.FirstName;
            MiddleName = oCardContact.MiddleName;
            LastName = oCardContact.LastName;
            Title = oCardContact.Title;
            Suffix = oCardContact.Suffix;
            FormattedName = oCardContact.FormattedName;
            NickName = oCardContact.NickName;
            MaidenName = oCardContact.MaidenName;
            CompanyName = oCardContact.CompanyName;
            Department = oCardContact.Department;
            JobTitle = oCardContact.JobTitle;
            Body = oCardContact.Body;
            Profession = oCardContact.Profession;
            // When the source flags the birthday as empty, the value is null rather than whatever
            // Birthday would return.
            Birthday = oCardContact.BirthdayIsEmpty ? (DateTime?)null : oCardContact.Birthday;

            // Each call may return null, and consumers must check for it; an empty source address
            // gives null, not an Address full of empty strings.
            BusinessAddress = CreateAddress(oCardContact, EContactAddress.BUSINESS);
            HomeAddress = CreateAddress(oCardContact, EContactAddress.HOME);
            OtherAddress = CreateAddress(oCardContact, EContactAddress.OTHER);

            SelectedMailingAddress = (int)oCardContact.SelectedMailingAddress;

            BusinessTelephoneNumber = oCardContact.BusinessTelephoneNumber;
            Business2TelephoneNumber = oCardContact.Business2TelephoneNumber;
            BusinessFaxNumber = oCardContact.BusinessFaxNumber;
            HomeTelephoneNumber = oCardContact.HomeTelephoneNumber;
            Home2TelephoneNumber = oCardContact.Home2TelephoneNumber;
            HomeFaxNumber = oCardContact.HomeFaxNumber;
            MobileTelephoneNumber = oCardContact.MobileTelephoneNumber;
            CarTelephoneNumber = oCardContact.CarTelephoneNumber;
            PagerNumber = oCardContact.PagerNumber;
            ISDNNumber = oCardContact.ISDNNumber;
            PrimaryTelephoneNumber = oCardContact.PrimaryTelephoneNumber;
            OtherTelephoneNumber = oCardContact.OtherTelephoneNumber;
            OtherFaxNumber = oCardContact.OtherFaxNumber;
            AssistantTelephoneNumber = oCardContact.AssistantTelephoneNumber;
            CompanyMainTelephoneNumber = oCardContact.CompanyMainTelephoneNumber;
            CallbackTelephoneNumber = oCardContact.CallbackTelephoneNumber;
            RadioTelephoneNumber = oCardContact.RadioTelephoneNumber;
            TTYTDDTelephoneNumber = oCardContact.TTYTDDTelephoneNumber;
            TelexNumber = oCardContact.TelexNumber;

            Email1 = oCardContact.Email1;
            Email2 = oCardContact.Email2;
            Email3 = oCardContact.Email3;
            IMAddress = oCardContact.IMAddress;
            Categories = oCardContact.Categories;
            ManagerName = oCardContact.ManagerName;
            AssistantName = oCardContact.AssistantName;
            Spouse = oCardContact.Spouse;
            Children = oCardContact.Children;
            BusinessHomePage = oCardContact.BusinessHomePage;
            PersonalHomePage = oCardContact.PersonalHomePage;
            Anniversary = oCardContact.AnniversaryIsEmpty ? (DateTime?)null : oCardContact.Anniversary;
            NetMeetingNames = oCardContact.NetMeetingNames;
            InternetFreeBusyAddress = oCardContact.InternetFreeBusyAddress;
            User1 = oCardContact.User1;
            User2 = oCardContact.User2;
            User3 = oCardContact.User3;
            User4 = oCardContact.User4;
            Hobby = oCardContact.Hobby;
            // The three Yomi name fields come from the Phonetic* properties, while YomiCompany
            // comes from YomiCompany itself.
            YomiFirstName = oCardContact.PhoneticFirstName;
            YomiMiddleName = oCardContact.PhoneticMiddleName;
            YomiLastName = oCardContact.PhoneticLastName;
            YomiCompany = oCardContact.YomiCompany;
            Account = oCardContact.Account;
            BillingInformation = oCardContact.BillingInformation;
            GovernmentIDNumber = oCardContact.GovernmentIDNumber;
            Keyword = oCardContact.Keyword;
            Location = oCardContact.Location;
            LocationEx = oCardContact.LocationEx;
            Mileage = oCardContact.Mileage;
            OrganizationalIDNumber = oCardContact.OrganizationalIDNumber;
            ReferredBy = oCardContact.ReferredBy;
            School = oCardContact.School;

            Sensitivity = oCardContact.Sensitivity;
            Gender = oCardContact.Gender;

            // A source PhotoSize of 0 leaves Photo null, which makes PhotoSize report 0 and sorts
            // the contact into a no-photo list.
            Photo = oCardContact.PhotoSize == 0 ? null : (byte[])oCardContact.Photo;
            PhotoExt = oCardContact.PhotoExt;

            // Same rule as Birthday and Anniversary: an empty flag on the source gives null.
            LastModificationTime = oCardContact.LastModificationTimeIsEmpty ? (DateTime?)null : oCardContact.LastModificationTime;
        }

        /// <summary>
        /// Picks one of the source contact's three address objects, copies its strings into a new
        /// Address, and releases the COM object in finally. The result is null when the source
        /// address is null or reports IsEmpty.
        /// </summary>
        private static Address CreateAddress(CardContact oCardContact, EContactAddress eAddress)
        {
            // Declared outside the try block so that finally can release it even if the switch or
            // the copying throws.
            CardContactAddress oCardContactAddress = null;

            try
            {
                Address oAddress = null;

                switch (eAddress)
                {
                    case EContactAddress.BUSINESS: { oCardContactAddress = oCardContact.BusinessAddress; break; }
                    case EContactAddress.HOME: { oCardContactAddress = oCardContact.HomeAddress; break; }
                    case EContactAddress.OTHER: { oCardContactAddress = oCardContact.OtherAddress; break; }
                    // Only BUSINESS, HOME and OTHER are handled; any other value throws. The
                    // exception passes through the catch, and finally still runs, with nothing to
                    // release.
                    default: { throw new Exception("invalid EContactAddress"); }
                }

                // Both conditions are needed: a null source skips the IsEmpty check, and a
                // non-null empty address yields null too.
                if (oCardContactAddress != null && (oCardContactAddress.IsEmpty == false))
                {
                    oAddress = new Address();

                    oAddress.City = oCardContactAddress.City;
                    oAddress.Country = oCardContactAddress.Country;
                    oAddress.OfficeLocation = oCardContactAddress.OfficeLocation;
                    oAddress.PostalCode = oCardContactAddress.PostalCode;
                    oAddress.PostOfficeBox = oCardContactAddress.PostOfficeBox;
                    oAddress.State = oCardContactAddress.State;
                    oAddress.Street = oCardContactAddress.Street;
                    oAddress.StreetAndOfficeLocation = oCardContactAddress.StreetAndOfficeLocation;
                }

                // All strings are copied before this return, so the finally block can release the
                // source address without losing data.
                return oAddress;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Marshal.ReleaseComObject decrements the runtime wrapper's reference count for
                // the address object. Any exception from it is swallowed, so a failed release
                // cannot replace the method's result or its exception.
                if (oCardContactAddress != null) { try { Marshal.ReleaseComObject(oCardContactAddress); } catch { } }
            }
        }
    }
}
