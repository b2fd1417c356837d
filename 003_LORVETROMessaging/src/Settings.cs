using System;
using System.Xml.Serialization;

namespace LORVETRO.Messaging
{
    public class Settings
    {
        public string SenderName;
        public string SenderEmailAddress;
        public string SenderEmailType;

        public Guid? ProductGuid;

        [XmlIgnore]
        public DateTime CreateFrom;
        [XmlIgnore]
        public DateTime Expiration;

        public bool IsSenderSet => !CommonHelper.IsNullOrWhiteSpace(SenderName) && !CommonHelper.IsNullOrWhiteSpace(SenderEmailAddress);

        [XmlElement("CreateFrom")]
        public string CreateFromString
        {
            get
            {
                return CreateFrom.ToString("s");
            }
            set
            {
                CreateFrom = DateTime.Parse(value);
            }
        }

        [XmlElement("Expiration")]
        public string ExpirationString
        {
            get
            {
                return Expiration.ToString("s");
            }
            set
            {
                Expiration = DateTime.Parse(value);
            }
        }

    }
}
