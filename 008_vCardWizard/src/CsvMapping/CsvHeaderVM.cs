using System;

using MVVM;

namespace vCardWizard.CsvMapping
{
    /// <summary>View model for a single CSV column, both for source and destination</summary>
    internal class CsvHeaderVM : MVVM.ViewModels.ViewModel
    {
        private const string MODULENAME = "CsvHeaderVM";

        /// <summary>CSV header</summary>
        public CsvHeader item { get; private set; }
        /// <summary>Name of the CSV header</summary>
        public string Name { get { return item.Name; } }
        /// <summary>0-based index of CSV column</summary>
        public int ColumnIndex { get; set; }
        /// <summary>Mapping mode</summary>
        public EMappingMode MappingMode { get; private set; }

        /// <summary>Flag if the header is used in mapping or not</summary>
        public bool IsMapped { get { return false; } }
        /// <summary>Hint for the mapping</summary>
        public string MappingTooltip { get { return "Header.MappingTooltip"; } }

        /// <summary>Constructor</summary>
        /// <param name="item">CSV header</param>
        /// <param name="ColumnIndex">0-based index of CSV column</param>
        /// <param name="DisplayName">Name to be displayed for this header</param>
        /// <param name="eMappingMode">Mapping mode</param>
        public CsvHeaderVM(CsvHeader item, int ColumnIndex, string DisplayName, EMappingMode eMappingMode = EMappingMode.Set)
        {
            this.item = item;
            this.ColumnIndex = ColumnIndex;
            this.DisplayName = DisplayName;
            this.MappingMode = eMappingMode;
        }

        /// <summary>String representation for the collection</summary>
        public override string ToString() { return DisplayName; }

        /// <summary>Comparator by DisplayName and ColumnIndex</summary>
        public static int CmpByName(CsvHeaderVM x, CsvHeaderVM y)
        {
            int iRet = string.Compare((x.DisplayName ?? string.Empty), (y.DisplayName ?? string.Empty), true);
            if (iRet == 0) iRet = x.ColumnIndex - y.ColumnIndex;
            return iRet;
        }

        /// <summary>Comparator by ColumnIndex</summary>
        public static int CmpByColumnIndex(CsvHeaderVM x, CsvHeaderVM y) { return x.ColumnIndex - y.ColumnIndex; }
    }
}
