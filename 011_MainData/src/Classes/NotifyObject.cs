using System;
using MainData.Enums;

namespace MainData.Classes
{
    /// <summary>A tray notice: product, date, link opened on click and kind.</summary>
    public class NotifyObject
    {
        public string Name { get; }
        public DateTime Date { get; }
        public string Link { get; }
        public NotificationType Type { get; }

        public NotifyObject(string name, DateTime date, string link, NotificationType type)
        {
            Name = name;
            Date = date;
            Link = link;
            Type = type;
        }

        /// <summary>An update notice.</summary>
        public NotifyObject(string name, string link)
            : this(name, DateTime.Now.Date, link, NotificationType.Update)
        {
        }
    }
}
