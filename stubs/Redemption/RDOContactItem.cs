/*
 * Stand-in for the Outlook access library: a contact item, stored like a mail (see RDOSession.cs).
 * The fields are those of a desktop contact; an empty date is DateTime.MinValue, a photo is an
 * attachment named ContactPicture.<ext>.
 */
using System;

namespace Redemption
{
    public class RDOContactItem : RDOMail
    {
        public const string Class = "IPM.Contact";

        public string FullName { get; set; }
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
        public string OfficeLocation { get; set; }
        public string Body { get; set; }
        public string Categories { get; set; }
        public string Email1Address { get; set; }
        public string Email1AddressType { get; set; }
        public string Email2Address { get; set; }
        public string Email2AddressType { get; set; }
        public string Email3Address { get; set; }
        public string Email3AddressType { get; set; }
        public string IMAddress { get; set; }
        public string BusinessHomePage { get; set; }
        public string PersonalHomePage { get; set; }

        public string BusinessTelephoneNumber { get; set; }
        public string Business2TelephoneNumber { get; set; }
        public string BusinessFaxNumber { get; set; }
        public string HomeTelephoneNumber { get; set; }
        public string Home2TelephoneNumber { get; set; }
        public string HomeFaxNumber { get; set; }
        public string MobileTelephoneNumber { get; set; }
        public string CarTelephoneNumber { get; set; }
        public string PagerNumber { get; set; }
        public string ISDNNumber { get; set; }
        public string PrimaryTelephoneNumber { get; set; }
        public string OtherTelephoneNumber { get; set; }
        public string OtherFaxNumber { get; set; }
        public string AssistantTelephoneNumber { get; set; }
        public string CompanyMainTelephoneNumber { get; set; }
        public string CallbackTelephoneNumber { get; set; }
        public string RadioTelephoneNumber { get; set; }
        public string TTYTDDTelephoneNumber { get; set; }
        public string TelexNumber { get; set; }

        public string BusinessAddressPostOfficeBox { get; set; }
        public string BusinessAddressStreet { get; set; }
        public string BusinessAddressCity { get; set; }
        public string BusinessAddressState { get; set; }
        public string BusinessAddressPostalCode { get; set; }
        public string BusinessAddressCountry { get; set; }
        public string HomeAddressPostOfficeBox { get; set; }
        public string HomeAddressStreet { get; set; }
        public string HomeAddressCity { get; set; }
        public string HomeAddressState { get; set; }
        public string HomeAddressPostalCode { get; set; }
        public string HomeAddressCountry { get; set; }
        public string OtherAddressPostOfficeBox { get; set; }
        public string OtherAddressStreet { get; set; }
        public string OtherAddressCity { get; set; }
        public string OtherAddressState { get; set; }
        public string OtherAddressPostalCode { get; set; }
        public string OtherAddressCountry { get; set; }
        /// <summary>0 none, 1 business, 2 home, 3 other.</summary>
        public int SelectedMailingAddress { get; set; }

        public DateTime Birthday { get; set; }
        public DateTime Anniversary { get; set; }
        public string Spouse { get; set; }
        public string Children { get; set; }
        public string ManagerName { get; set; }
        public string AssistantName { get; set; }
        /// <summary>0 unspecified, 1 female, 2 male.</summary>
        public int Gender { get; set; }
        /// <summary>0 normal, 1 personal, 2 private, 3 confidential.</summary>
        public int Sensitivity { get; set; }
    }
}
