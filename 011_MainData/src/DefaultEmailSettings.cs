namespace MainData
{
    /// <summary>Sender and recipient values used for a message that names no sender of its own.</summary>
    public struct DefaultEmailSettings
    {
        public DefaultEmailSettings(string senderName, string senderEmailAddress, string senderEmailType, string smtpAddress, string to, string userFirstName, string userLastName, string senderEntryID)
        {
            DefaultSenderName = senderName;
            DefaultSenderEmailAddress = senderEmailAddress;
            DefaultSenderEmailType = senderEmailType;
            SmtpAddress = smtpAddress;
            To = to;
            UserFirstName = userFirstName;
            UserLastName = userLastName;
            DefaultSenderEntryID = senderEntryID;
        }

        public string DefaultSenderName { get; }
        public string DefaultSenderEmailAddress { get; }
        public string DefaultSenderEmailType { get; }
        public string DefaultSenderEntryID { get; }
        public string DefaultSentOnBehalfOfName => DefaultSenderName;
        public string DefaultSentOnBehalfOfEmailAddress => DefaultSenderEmailAddress;
        public string SmtpAddress { get; }
        public string To { get; }
        public string UserFirstName { get; }
        public string UserLastName { get; }
    }
}
