using System.Collections.Generic;

namespace MainData.Classes
{
    /// <summary>The product list and the names picked from it for each kind of tray notice.</summary>
    public class Lists
    {
        public Products ProductList;
        public List<string> UpgradeList;
        public List<string> UpdateList;
        public List<string> ReminderList;
    }
}
