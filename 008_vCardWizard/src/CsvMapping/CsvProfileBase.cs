/*
 * Abstract base for CSV profiles: it stores the profile kind given at construction and a display
 * name, empty until a subclass sets it, which ToString returns; subclasses supply DefaultCodepage.
 */
using CardConverter4Team;
using Microsoft.Win32;
using System.Windows;

namespace vCardWizard.CsvMapping
{
    internal abstract class CsvProfileBase
    {
        private string m_sDisplayName = string.Empty;
        public ECsvProfile eCsvProfile { get; private set; }
        public string DisplayName { get { return m_sDisplayName; } protected set { m_sDisplayName = value; } }
        public abstract int DefaultCodepage { get; }
        public override string ToString() { return DisplayName; }

        public CsvProfileBase(ECsvProfile eCsvProfile)
        {
            this.eCsvProfile = eCsvProfile;
        }
    }
}
