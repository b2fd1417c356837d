using System;
using System.Collections;
using System.Windows.Forms;

namespace MainData.Classes
{
    /// <summary>Orders menu items by their text.</summary>
    public class ToolStripItemComparer : IComparer
    {
        public int Compare(object x, object y)
        {
            return string.Compare((x as ToolStripItem)?.Text, (y as ToolStripItem)?.Text, StringComparison.CurrentCulture);
        }
    }
}
