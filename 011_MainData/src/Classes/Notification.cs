using System;

namespace MainData.Classes
{
    /// <summary>One scheduled licence notice of a product and whether it was shown.</summary>
    public class Notification
    {
        public DateTime Date { get; set; }
        public bool Shown { get; set; }

        public Notification()
        {
        }

        public Notification(DateTime date, bool shown)
        {
            Date = date;
            Shown = shown;
        }
    }
}
