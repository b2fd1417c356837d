namespace CardConverter4Team
{
	/// <summary>One postal address of a contact (vCard ADR).</summary>
	public class CardContactAddress
	{
		public string PostOfficeBox { get; internal set; }
		public string OfficeLocation { get; internal set; }
		public string Street { get; internal set; }
		public string City { get; internal set; }
		public string State { get; internal set; }
		public string PostalCode { get; internal set; }
		public string Country { get; internal set; }

		public string StreetAndOfficeLocation
		{
			get
			{
				if (string.IsNullOrEmpty(OfficeLocation)) return Street;
				if (string.IsNullOrEmpty(Street)) return OfficeLocation;
				return Street + "\r\n" + OfficeLocation;
			}
		}

		public bool IsEmpty
		{
			get
			{
				return string.IsNullOrEmpty(PostOfficeBox) && string.IsNullOrEmpty(OfficeLocation) && string.IsNullOrEmpty(Street)
					&& string.IsNullOrEmpty(City) && string.IsNullOrEmpty(State) && string.IsNullOrEmpty(PostalCode) && string.IsNullOrEmpty(Country);
			}
		}

		internal CardContactAddress Copy()
		{
			return (CardContactAddress)MemberwiseClone();
		}
	}
}
