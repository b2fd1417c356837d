/*
 * Drives the column-mapping step of a CSV import wizard. Each CSV column, held as a FromToItem
 * row, can be paired with at most one target header from a catalogue, and the chosen targets are
 * saved as an array of header codes in the wizard's file settings. OnInit builds the catalogue
 * from two header resources. OnPageEnter builds or keeps the column rows, then fills them from
 * saved settings on the first entry or by name matching on a later rebuild. Set, Remove, Default
 * and Clear move target names between the rows and ToList, which shows only unused targets, and
 * Apply saves the codes when leaving by Next.
 */
using System;
using System.Collections.Generic;

using MVVM.Commands;
using MVVM.ViewModels;
using System.Collections.ObjectModel;
using CardConverter4Team;

namespace vCardWizard {
    /// <summary>
    /// The row list and ToList must always be changed together: a name that leaves ToList's visible
    /// items is stored in some row's ToHeader, and it must be shown again when that row is cleared
    /// or changed.
    /// </summary>
    internal class CsvPickerWizardPage3VM : CsvPickerWizardPageBaseVM {
        /// <summary>
        /// Prefix for log entries, joined with the method name, as in
        /// "CsvPickerWizardPage3VM.Apply".
        /// </summary>
        private const string MODULENAME = "CsvPickerWizardPage3VM";

        #region Commands
        /// <summary>
        /// Each command is bound in the constructor to the handler of the same name: Set, Remove,
        /// Default or Clear.
        /// </summary>
        public RelayCommand cmdSet { get; private set; }
        public RelayCommand cmdRemove { get; private set; }
        public RelayCommand cmdDefault { get; private set; }
        public RelayCommand cmdClear { get; private set; }
        #endregion

        #region Lists
        // Полный набор доступных CSV-заголовков с сортировкой по имени или коду.
        private CsvHeaderList m_lstAllHeaders;

        // Список маппинга "Источник - Целевой элемент". Доступен в байндинг для ListView 
        public ObservableCollection<FromToItem> FromToItems { get { return m_lstFromTo; } }        
        /// <summary>
        /// Null until the first OnPageEnter, and replaced as a whole when the column headers differ
        /// from the previous entry.
        /// </summary>
        private FromToList m_lstFromTo;

        // Список целевых CSV-элементов, доступных для маппинга в текущий момент.
        public ObservableCollection<string> ToItems { get { return m_lstTo != null ? m_lstTo.Items : null; } }
        /// <summary>
        /// Visible targets are the ones not yet assigned to a row; ToItems returns null until
        /// OnPageEnter has created this list.
        /// </summary>
        private ToList m_lstTo;
        #endregion

        #region Selected indexes and flags
        // Индекс элемента "Источник - Целевой элемент" выбранного в списке FromToItems
        private int m_iFromTo = -1;
        /// <summary>
        /// The setter goes through FromTo_SetIndex, which raises notifications only when the value
        /// differs; -1 means no row selected.
        /// </summary>
        public int FromToIndex { get { return m_iFromTo; } set { FromTo_SetIndex(value, false); } }

        // Индекс  целевого CSV-элемента выбранного в списке ToItems        
        private int m_iTo = -1;
        /// <summary>
        /// Same pattern through To_SetIndex; -1 means no target selected.
        /// </summary>
        public int ToIndex { get { return m_iTo; } set { To_SetIndex(value, false); } }

        /// <summary>
        /// Only the lower bounds are checked here; Set itself rejects indexes past the end of
        /// either list.
        /// </summary>
        public bool IsSetEnabled { get { return (m_iFromTo >= 0) && (m_iTo >= 0); } }
        /// <summary>
        /// True only when the selected row lies inside the list and already has a target, because
        /// Remove has nothing to take back otherwise.
        /// </summary>
        public bool IsRemoveEnabled {
            get {
                if (m_iFromTo >= 0 && m_iFromTo < (m_lstFromTo != null ? m_lstFromTo.Count : 0))
                     return !string.IsNullOrEmpty(m_lstFromTo[m_iFromTo].ToHeader);
                return false;
            }
         }
        /// <summary>
        /// Name-based default matching needs column header texts, so it is offered only when the
        /// CSV has a header row; any exception while reading the cells yields false instead of
        /// breaking the binding.
        /// </summary>
        public bool IsDefaultEnabled  {
            get {
                try {
                    return Wizard.csvCells.HasHeaderRow;
                } catch {
                    return false;
                }
            }
        }
         
        // Состояние чек-бокса для предпросмотра результата мапинга
        private bool m_bPreviewChecked;
        /// <summary>
        /// The setter raises the notification on every assignment, even when the value is
        /// unchanged.
        /// </summary>
        public bool IsPreviewChecked { get { return m_bPreviewChecked; } set { m_bPreviewChecked = value; OnPropertyChanged("IsPreviewChecked"); } }
        #endregion

        // Обнаружение ситуации, когда можно не регенерить весь мап-список, когда вошли на страницу
        private int m_cPageEnter = 0;

        // Список имен кастомных полей, действующий по умолчанию. Не определен, пока не выполнено Default()
        private Dictionary<string, string> m_mapDefaultCustom;

        #region Construction
        /// <summary>
        /// Registers the page with Page2 as its back target and no next page.
        /// </summary>
        public CsvPickerWizardPage3VM() : base(ECsvPickerWizardPage.Page3, "Mapping") {
            BackPage = ECsvPickerWizardPage.Page2;
            NextPage = null;

            cmdSet = new RelayCommand(Set);
            cmdRemove = new RelayCommand(Remove);
            cmdDefault = new RelayCommand(Default);
            cmdClear = new RelayCommand(Clear);
        }
        /// <summary>
        /// Collects every non-grouped header from both resources into parallel code and name lists,
        /// adding a non-empty alternative name as a second entry with the same code. CsvHeaderList
        /// then folds repeated codes into one header with alternative names: if one resource gives
        /// code 7 one name and the other resource gives code 7 a different name, the first becomes
        /// Name and the second an alternative.
        /// </summary>
        protected override void OnInit() {
            var lstCode = new List<int>();
            var lstName = new List<string>();
            CsvHeaders csvHeaders = null;
            CardConverter4Team.CsvHeader csvHeader = null;
            try {
                // Мы используем только карточные данные. Поэтому CsvHeaders будем брать только большой и единый список
                var arResource = new ECsvHeaders[] { ECsvHeaders.ECsvHeaders_Outlook2010_RU, ECsvHeaders.ECsvHeaders_Outlook2010_US};
                for (int n = 0; n < arResource.Length; n++) {
                    csvHeaders = Globals.CardConverter.GetCsvHeaders2(arResource[n]);
                    for (int i = 0; i < csvHeaders.Count; i++) {
                        csvHeader = csvHeaders[i];
                        if (!csvHeader.IsGroupped) {
                            lstCode.Add(csvHeader.Code);
                            lstName.Add(csvHeader.Name);
                            if (!string.IsNullOrEmpty(csvHeader.NameAlt)) {
                                lstCode.Add(csvHeader.Code);
                                lstName.Add(csvHeader.NameAlt);
                            }
                        }
                        // Each COM object is released as soon as it has been read and its variable
                        // is nulled, so the finally block releases only what an exception left
                        // held and nothing is released twice.
                        Globals.ReleaseComObject(csvHeader); csvHeader = null;
                    }
                    Globals.ReleaseComObject(csvHeaders); csvHeaders = null;
                }
            } catch (Exception e) {
                // An exception stops the collection; the headers gathered up to that point still
                // form the catalogue.
                Globals.Log.Error(MODULENAME + ".OnInit", e);
            } finally {
                Globals.ReleaseComObject(csvHeader);
                Globals.ReleaseComObject(csvHeaders);
            }

            // CsvHeaderList throws ArgumentException for a negative code or an empty name, and
            // that exception is not caught here.
            m_lstAllHeaders = new CsvHeaderList(lstName.ToArray(), lstCode.ToArray());
        }

        public override void OnPageEnter() {
            // m_cPageEnter counts entries; the value 1 later selects Load over Default. On
            // re-entry the existing rows are kept only if the column headers are unchanged, so the
            // user's assignments survive going Back and then Next again.
            m_cPageEnter++;
            if (m_lstFromTo != null) { // Если это не первый вход на страницу                
                var bKeepLists = true;
                // Если вошли на страницу, не пройдя ее полностью, она могла успеть проиниализоваться до предыдущех страниц (реальный случай, HeadersSource=Outlook 2003).
                // Проверка этого:
                var lstFromToCurrentSortedByColumn = m_lstFromTo.GetSortedCopy(FromToList.ESort.byColumn);
                // Both lists are compared in column order because the user may have re-sorted the
                // table; only FromHeader is compared at each position, so differing assignments
                // never force a rebuild.
                var lstFromToNewSortedByColumn = CreateFromToList(FromToList.ESort.byColumn);
                // A different column count, for example 5 stored rows against 6 columns read now,
                // discards the stored rows at once.
                if (lstFromToCurrentSortedByColumn.Count != lstFromToNewSortedByColumn.Count) {
                    bKeepLists = false;
                } else {
                    for (int i = 0; i < lstFromToCurrentSortedByColumn.Count && bKeepLists != false; i++) {
                        bKeepLists = lstFromToCurrentSortedByColumn[i].FromHeader == lstFromToNewSortedByColumn[i].FromHeader;
                    }
                }
                if(!bKeepLists)
                    m_lstFromTo = null;
            }
            if (m_lstFromTo == null) {
                m_lstFromTo = CreateFromToList(FromToList.ESort.byColumn);
                // ToList is rebuilt together with the rows so that its visible set matches the
                // fresh, unassigned rows.
                m_lstTo = new ToList(m_lstAllHeaders, m_lstFromTo);
                OnPropertyChanged("FromToItems");
                OnPropertyChanged("ToItems");

                // The first entry restores the mapping from saved settings through Load; a rebuild
                // on any later entry uses the name-based Default instead.
                if (m_cPageEnter == 1) 
                    Load();
                else
                    Default(null);
            } 
            // The header-row flag belongs to the current CSV, which may differ from the one seen
            // on the previous entry.
            OnPropertyChanged("IsDefaultEnabled");
            RefreshNext(); // Может быть, перехожу через кнопку "Назад", а маппинг уже есть
        }
        /// <summary>
        /// Only leaving by Next validates and saves; any other leave reason keeps the settings
        /// untouched, while the rows stay in memory for the next entry.
        /// </summary>
        public override void OnPageLeave(EWizadPageLeaveReason eReason, ref bool bCancel) {
            if (eReason == EWizadPageLeaveReason.Next) {
                RefreshNext();
                if (!Apply()) { 
                    bCancel = true; 
                }
            }
        }
        /// <summary>
        /// Builds one code per row in the list's current order, using 0 for a row with no target or
        /// with a target name missing from the catalogue. Example: three rows with no target,
        /// "Company" and no target give [0, code of Company, 0]; nMappedCount is 1, so the array is
        /// stored and true is returned.
        /// </summary>
        private bool Apply() {
            var lstHeaderCode = new List<int>();
            int nMappedCount = 0; // Сколько заголовков выбрано для мапинга
            for (int i = 0; i < m_lstFromTo.Count; i++) {
                var it = m_lstFromTo[i];
                // ToHeader always holds a catalogue Name taken from a CsvHeader, so FindByName
                // normally finds it in the primary name map.
                var hdr = string.IsNullOrEmpty(it.ToHeader) ? null : m_lstAllHeaders.FindByName(it.ToHeader);
                int nCode = hdr == null ? 0 : hdr.Code;
                lstHeaderCode.Add(nCode);
                nMappedCount += nCode == 0 ? 0 : 1;
            }
            // With no row mapped, the saved setting keeps its previous value and OnPageLeave
            // cancels the move.
            if (nMappedCount == 0)
                return false;
            Wizard.FileSettings.HeadersMapping = lstHeaderCode.ToArray();
            return true;
        }
        private void RefreshNext() {
            // Next is enabled once any row has a target, which is the same rule Apply enforces
            // when leaving.
            NextEnabled = m_lstFromTo != null && m_lstFromTo.IsAnyMapping;
        }
        /// <summary>
        /// Reads the header texts from row 0 only when the CSV declares a header row, and creates
        /// one row per column with its zero-based index. A column beyond the header row's length
        /// gets a null FromHeader. If reading the cells throws, the error is logged and the rows
        /// built so far are still sorted and returned.
        /// </summary>
        private FromToList CreateFromToList(FromToList.ESort eSort) {
            string[] arHeaderRow = null;
            int nHeaderRowLen = 0;
            var lst = new FromToList();
            try {
                if (Wizard.csvCells.HasHeaderRow) {
                    arHeaderRow = (string[])Wizard.csvCells.get_row(0);
                    nHeaderRowLen = arHeaderRow == null? 0: arHeaderRow.Length; 
                }
                for (int i = 0, n = Wizard.csvCells.ColCount; i < n; i++) {
                    lst.Add(new FromToItem(i < nHeaderRowLen? arHeaderRow[i]: null, i));
                }
            } catch (Exception e) {
                Globals.Log.Error(MODULENAME + ".CreateFromToList", e);
            }
            lst.SortBy(eSort);
            return lst;
        }
        #endregion

        #region Commands handling
        private void Set(object o) {
            // Assigns the selected target to the selected row: the new target leaves the visible
            // targets, and the row's previous target, if it had one, returns to them. Example:
            // with 4 visible targets and ToIndex 3, hiding leaves 3; if no old target comes back,
            // ToIndex is clamped to 2.
            int nToCount = m_lstTo != null ? m_lstTo.Count : 0;
            int nFromToCount = m_lstFromTo != null ? m_lstFromTo.Count : 0;
            if (ToIndex < 0 || ToIndex >= nToCount || FromToIndex < 0 || FromToIndex >= nFromToCount)
                return;

            // Both values are read before any change, because hiding and showing shift the indexes
            // of the visible targets.
            var sToSelected = m_lstTo.Items[ToIndex];
            var sFromToSelectedOldTo = m_lstFromTo[FromToIndex].ToHeader;

            m_lstFromTo[FromToIndex].ToHeader = sToSelected;
            OnPropertyChanged("IsRemoveEnabled");

            int nToIndexSaved = ToIndex;
            // The index overload of HideItem is used because the selected entry is known to be
            // visible.
            m_lstTo.HideItem(ToIndex);

            if(!string.IsNullOrEmpty(sFromToSelectedOldTo))
                m_lstTo.ShowItem(sFromToSelectedOldTo);

            // Keeps the same selection position, clamped to the last item, so repeated Set clicks
            // walk down the remaining targets.
            if (nToIndexSaved >= 0 && m_lstTo.Count > 0)
                ToIndex = nToIndexSaved < m_lstTo.Count ? nToIndexSaved : m_lstTo.Count - 1;

            RefreshNext();
        }
        private void Remove(object o) {
            // Takes the target back from the selected row: ToHeader becomes null and the name
            // returns to ToList at its sorted position. It does nothing when no row is selected or
            // the row has no target.
            int nFromToCount = m_lstFromTo != null ? m_lstFromTo.Count : 0;
            string sToHeaderOld = null;
            if (FromToIndex < 0 || FromToIndex >= nFromToCount)
                return;
            
            sToHeaderOld = m_lstFromTo[FromToIndex].ToHeader;
            if (string.IsNullOrEmpty(sToHeaderOld))
                return;
            
            m_lstFromTo[FromToIndex].ToHeader = null;
            OnPropertyChanged("IsRemoveEnabled");

            m_lstTo.ShowItem(sToHeaderOld);
            OnPropertyChanged("IsSetEnabled");

            RefreshNext();
        }

        /// <summary>
        /// Restores a saved mapping: after clearing all rows, saved code i is looked up and its
        /// catalogue name is assigned to row i. Codes of 0 or below and unknown codes are skipped;
        /// a code whose name an earlier row already holds is skipped and logged. If nothing could
        /// be restored, Default runs instead.
        /// </summary>
        private void Load() {
            int cMapped = 0;
            Clear(null);
            try {
                // Если мап-настройки загружены, заполняем им пустой FromToList
                int[] arMapping = Wizard.FileSettings.HeadersMapping;
                // A saved array shorter than the row list leaves the remaining rows unassigned;
                // extra saved codes are ignored.
                int cMappingArrayCount = arMapping != null ? arMapping.Length : 0;
                for (int i = 0; i < m_lstFromTo.Count && i < cMappingArrayCount; i++) {
                    var item = m_lstFromTo[i];
                    int nCode = arMapping[i];
                    var hdrTarget = nCode > 0 ? m_lstAllHeaders.FindByCode(nCode) : null;
                    if (hdrTarget != null) {
                        // HideItem returns false when the name is not visible, and that is how a
                        // second use of the same target is refused.
                        if (!m_lstTo.HideItem(hdrTarget.Name)) {
                            Globals.Log.InfoFormat1(MODULENAME + ".Load", "\"{0}\" is already mapped OR ERROR", hdrTarget.Name);
                        } else {
                            item.ToHeader = hdrTarget.Name;
                            cMapped++;
                        }
                    }
                }
            } catch (Exception e) {
                Globals.Log.Error(MODULENAME + ".Load", e);
            }
            // After an exception partway through, rows restored before it are kept as long as at
            // least one was restored.
            if (cMapped == 0)
                Default(null);
            else {
                RefreshNext();
                OnPropertyChanged("IsRemoveEnabled");
                OnPropertyChanged("IsSetEnabled");
            }
        }
        // Инициализация мапинга по умолчанию
        private void Default(object o) {
            // Clears all rows, then fills them in two passes. The first pass matches each column
            // header against the catalogue's primary and alternative names, ignoring case. The
            // second pass handles the columns still unassigned by pattern or by a fixed name
            // table. Because a used target is hidden, the earliest row to claim a target keeps it.
            Clear(o);
            try {
                // Совпадения "один к одному"
                for (int i = 0; i < m_lstFromTo.Count; i++) {
                    // First pass example: a column headed "company" finds the catalogue header
                    // "Company", since FindByName ignores case.
                    var item = m_lstFromTo[i];
                    if (!string.IsNullOrEmpty(item.FromHeader)) {
                        var hdrTarget = m_lstAllHeaders.FindByName(item.FromHeader);
                        if (hdrTarget != null) {
                            if (m_lstTo.HideItem(hdrTarget.Name)) {
                                item.ToHeader = hdrTarget.Name;
                            } else {
                                Globals.Log.InfoFormat1(MODULENAME + ".Default", "\"{0}\" is already mapped", hdrTarget.Name);
                            }
                        }
                    }
                }
                // Трудные случаи
                for (int i = 0; i < m_lstFromTo.Count; i++) {
                    var item = m_lstFromTo[i];
                    CsvHeader hdrTarget = null;
                    if (!string.IsNullOrEmpty(item.FromHeader) && string.IsNullOrEmpty(item.ToHeader)) {
                        // Any e-mail column other than a "- Type" column takes the first free of
                        // "E-mail Address", "E-mail 2 Address" and "E-mail 3 Address"; j = 2
                        // formats as "E-mail 2 Address". A second such column therefore gets the
                        // next free slot, and a fourth gets none.
                        if (item.FromHeader.StartsWith("E-mail", StringComparison.OrdinalIgnoreCase) == true && !item.FromHeader.EndsWith("- Type", StringComparison.OrdinalIgnoreCase)) { 
                            for (int j = 1; j <= 3; j++) {
                                var sTargetName = string.Format("E-mail {0}Address", j == 1? "": j.ToString() + " ");
                                hdrTarget = m_lstAllHeaders.FindByName(sTargetName);
                                if (hdrTarget != null && m_lstTo.HideItem(hdrTarget.Name)) {
                                    item.ToHeader = hdrTarget.Name; break;
                                }
                            }                            
                        } else if (item.FromHeader.StartsWith("Website", StringComparison.OrdinalIgnoreCase) == true && !item.FromHeader.EndsWith("- Type", StringComparison.OrdinalIgnoreCase)) {
                            // A website column, other than a "- Type" column, maps to "Web Page"
                            // only while that target is free, so only the first such column gets
                            // it.
                            hdrTarget = m_lstAllHeaders.FindByName("Web Page");
                            if (hdrTarget != null && m_lstTo.HideItem(hdrTarget.Name)) {
                                item.ToHeader = hdrTarget.Name;
                            }
                        } else {
                            // The table is built once, on first need, and reused on later Default
                            // runs; its comparer makes lookups ignore case.
                            if (m_mapDefaultCustom == null) {
                                // Используем outlook-заголовок по умолчанию для полей E-mail типа Contact - Custom - Field 01/20            
                                m_mapDefaultCustom = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                                // Keys are source column names and values are catalogue names; a
                                // value missing from the catalogue simply yields no assignment.
                                // Several keys share a value, such as "Phone 'Mobile'" and "Phone
                                // 'iPhone'", in which case the earlier row takes it.
                                m_mapDefaultCustom[@"Address 'Home' City"] = @"Home City";
                                m_mapDefaultCustom[@"Address 'Home' City"] = @"Home City";
                                m_mapDefaultCustom[@"Address 'Home' Country"] = @"Home Country/Region";
                                m_mapDefaultCustom[@"Address 'Home' PO Box"] = @"Home Address PO Box";
                                m_mapDefaultCustom[@"Address 'Home' Postal Code"] = @"Home Postal Code";
                                m_mapDefaultCustom[@"Address 'Home' Region"] = @"Home State";
                                m_mapDefaultCustom[@"Address 'Home' Street"] = @"Home Street";
                                m_mapDefaultCustom[@"Address 'Other' City"] = @"Other City";
                                m_mapDefaultCustom[@"Address 'Other' Country"] = @"Other Country/Region";
                                m_mapDefaultCustom[@"Address 'Other' PO Box"] = @"Other Address PO Box";
                                m_mapDefaultCustom[@"Address 'Other' Postal Code"] = @"Other Postal Code";
                                m_mapDefaultCustom[@"Address 'Other' Region"] = @"Other State";
                                m_mapDefaultCustom[@"Address 'Other' Street"] = @"Other Street";
                                m_mapDefaultCustom[@"Address 'Work' City"] = @"Business City";
                                m_mapDefaultCustom[@"Address 'Work' Country"] = @"Business Country/Region";
                                m_mapDefaultCustom[@"Address 'Work' PO Box"] = @"Business Address PO Box";
                                m_mapDefaultCustom[@"Address 'Work' Postal Code"] = @"Business Postal Code";
                                m_mapDefaultCustom[@"Address 'Work' Region"] = @"Business State";
                                m_mapDefaultCustom[@"Address 'Work' Street"] = @"Business Street";
                                m_mapDefaultCustom[@"Calendar Link 'Free Busy'"] = @"Internet Free Busy";
                                m_mapDefaultCustom[@"Event 'Anniversary'"] = @"Anniversary";
                                m_mapDefaultCustom[@"Organization Department"] = @"Department";
                                m_mapDefaultCustom[@"Organization Location"] = @"Office Location";
                                m_mapDefaultCustom[@"Organization Name"] = @"Company";
                                m_mapDefaultCustom[@"Organization Title"] = @"Job Title";
                                m_mapDefaultCustom[@"Phone 'Assistant'"] = @"Assistant's Phone";
                                m_mapDefaultCustom[@"Phone 'Callback'"] = @"Callback";
                                m_mapDefaultCustom[@"Phone 'Car'"] = @"Car Phone";
                                m_mapDefaultCustom[@"Phone 'Company'"] = @"Company Main Phone";
                                m_mapDefaultCustom[@"Phone 'Company Main'"] = @"Company Main Phone";
                                m_mapDefaultCustom[@"Phone 'Fax'"] = @"Other Fax";
                                m_mapDefaultCustom[@"Phone 'Home'"] = @"Home Phone";
                                m_mapDefaultCustom[@"Phone 'Home' 2"] = @"Home Phone 2";
                                m_mapDefaultCustom[@"Phone 'Home Fax'"] = @"Home Fax";
                                m_mapDefaultCustom[@"Phone 'iPhone'"] = @"Mobile Phone";
                                m_mapDefaultCustom[@"Phone 'ISDN'"] = @"ISDN";
                                m_mapDefaultCustom[@"Phone 'Main'"] = @"Primary Phone";
                                m_mapDefaultCustom[@"Phone 'Mobile'"] = @"Mobile Phone";
                                m_mapDefaultCustom[@"Phone 'Other'"] = @"Other Phone";
                                m_mapDefaultCustom[@"Phone 'Other Fax'"] = @"Other Fax";
                                m_mapDefaultCustom[@"Phone 'Pager'"] = @"Pager";
                                m_mapDefaultCustom[@"Phone 'Radio'"] = @"Radio Phone";
                                m_mapDefaultCustom[@"Phone 'Telex'"] = @"Telex";
                                m_mapDefaultCustom[@"Phone 'TTY/TDD'"] = @"TTY/TDD Phone";
                                m_mapDefaultCustom[@"Phone 'Work'"] = @"Business Phone";
                                m_mapDefaultCustom[@"Phone 'Work' 2"] = @"Business Phone 2";
                                m_mapDefaultCustom[@"Phone 'Work Fax'"] = @"Business Fax";
                                m_mapDefaultCustom[@"Relation 'Assistant'"] = @"Assistant's Name";
                                m_mapDefaultCustom[@"Relation 'Child'"] = @"Children";
                                m_mapDefaultCustom[@"Relation 'Manager'"] = @"Manager's Name";
                                m_mapDefaultCustom[@"Relation 'Referred By'"] = @"Referred By";
                                m_mapDefaultCustom[@"Relation 'Spouse'"] = @"Spouse";
                            }
                            string sTargetName = null;
                            if (m_mapDefaultCustom.TryGetValue(item.FromHeader, out sTargetName)) {
                                hdrTarget = m_lstAllHeaders.FindByName(sTargetName);
                                if (hdrTarget != null && m_lstTo.HideItem(hdrTarget.Name)) {
                                    item.ToHeader = hdrTarget.Name;
                                }
                            }
                        }
                    }
                }
            } catch (Exception e) {
                // An exception ends the matching; rows assigned before it are kept and the
                // notifications below still run.
                Globals.Log.Error(MODULENAME + ".Default", e);
            }
            RefreshNext();
            OnPropertyChanged("IsRemoveEnabled");
            OnPropertyChanged("IsSetEnabled");
        }

        /// <summary>
        /// Returns every assigned target to ToList and sets the rows' ToHeader to an empty string,
        /// which every check here treats like null. Errors are logged, and Next and the button
        /// states are refreshed either way.
        /// </summary>
        private void Clear(object o) {
            try {
                for (int i = 0; i < m_lstFromTo.Count; i++) {
                    if (!string.IsNullOrEmpty(m_lstFromTo[i].ToHeader)) {
                        m_lstTo.ShowItem(m_lstFromTo[i].ToHeader);
                        m_lstFromTo[i].ToHeader = string.Empty;
                    }
                }
            } catch (Exception e) {
                Globals.Log.Error(MODULENAME + ".Clear", e);
            }
            RefreshNext();
            OnPropertyChanged("IsRemoveEnabled");
            OnPropertyChanged("IsSetEnabled");
        }
        #endregion


        #region Setting indexes
        /// <summary>
        /// Stores the selected row index; bForce raises the notifications even when the value is
        /// unchanged. Both IsSetEnabled and IsRemoveEnabled depend on this index.
        /// </summary>
        private void FromTo_SetIndex(int index, bool bForce = false) {
            if (m_iFromTo !=index || bForce) {
                m_iFromTo = index;
                OnPropertyChanged("FromToIndex");
                OnPropertyChanged("IsSetEnabled");
                OnPropertyChanged("IsRemoveEnabled");
            }
        }
        /// <summary>
        /// Stores the selected target index; IsSetEnabled depends on it, and both button states are
        /// re-notified.
        /// </summary>
        private void To_SetIndex(int index, bool bForce = false) {
            if (m_iTo != index || bForce) {
                m_iTo = index;
                OnPropertyChanged("ToIndex");
                OnPropertyChanged("IsSetEnabled");
                OnPropertyChanged("IsRemoveEnabled");
            }
        }
        #endregion

        #region FromTo sorting
        // Хэндлер события "Click на ListView-хэдер в табличном представлении FromToItems"
        public void OnFromToHeaderClicked(string sBindingProp) {
            // Picks the sort key from the start of the bound property name, so
            // "FromColumn4Display" sorts by column and "FromHeader4Display" by source header. Any
            // other name is logged as an assertion and ignored.
            FromToList.ESort eSort;
            if (sBindingProp.StartsWith("FromColumn", StringComparison.OrdinalIgnoreCase)) {
                eSort = FromToList.ESort.byColumn;
            } else if (sBindingProp.StartsWith("FromHeader", StringComparison.OrdinalIgnoreCase)) {
                eSort = FromToList.ESort.byFromHeader;
            } else if (sBindingProp.StartsWith("ToHeader", StringComparison.OrdinalIgnoreCase)) {
                eSort = FromToList.ESort.byToHeader;
            } else {
                Globals.Log.Assert(false, MODULENAME + ".OnFromToHeaderClicked", "?"); return;
            }
            if (m_lstFromTo != null) {
                // A click on the key that is already sorted ascending sorts it descending; any
                // other click sorts ascending. Example: three clicks on the target column give
                // ascending, descending, then ascending again.
                m_lstFromTo.SortBy(eSort, !(m_lstFromTo.CurrentSortBy.HasValue && m_lstFromTo.CurrentSortBy.Value == eSort && m_lstFromTo.CurrentSortAscending));
            }
        }
        #endregion

        #region FromTo list subclasses
        /// <summary>
        /// One table row: a CSV column with its optional header text and its assigned target name.
        /// ToHeader raises a notification, so the bound row updates when a command changes it.
        /// </summary>
        public class FromToItem : ViewModel {
            public string FromHeader4Display { get; private set; }
            public string FromHeader { get; private set; }
            public int FromColumn { get; private set; }
            public int FromColumn4Display { get; private set; }
            private string m_sToHeader;
            public string ToHeader { get { return m_sToHeader; } set { m_sToHeader = value; OnPropertyChanged("ToHeader"); } }
            public FromToItem(string FromHeader, int FromColumn) {
                this.FromHeader = FromHeader;
                // With no header text, zero-based column 0 is shown as "<Column 1>".
                FromHeader4Display = !string.IsNullOrEmpty(FromHeader) ? FromHeader : string.Format("<Column {0}>", FromColumn + 1);
                this.FromColumn = FromColumn;
                FromColumn4Display = FromColumn + 1;
            }
        }
        /// <summary>
        /// Row collection that remembers its last sort key and direction; OnFromToHeaderClicked
        /// reads them to toggle the direction.
        /// </summary>
        private class FromToList : ObservableCollection<FromToItem> {
            public ESort? CurrentSortBy { get; private set; }
            public bool CurrentSortAscending { get; private set; }
            // Any item with non-empty ToHeader - ie list item has a target and ready for mapping
            public bool IsAnyMapping {
                get {
                    foreach (var it in this) {
                        if (it != null && string.IsNullOrEmpty(it.ToHeader) == false)
                            return true;
                    }
                    return false;
                }
            }
            public enum ESort { byColumn, byFromHeader, byToHeader }
            /// <summary>
            /// Puts the same item references into a new list and sorts that list, so the displayed
            /// order of this list is left as it is.
            /// </summary>
            public FromToList GetSortedCopy(ESort eSort) {
                var lst = new FromToList();
                for (int i = 0; i < this.Count; i++) {
                    lst.Add(this[i]);
                }
                lst.SortBy(eSort);
                return lst;
            }
            /// <summary>
            /// Sorts in place with the Move-based quicksort, so the bound view receives move
            /// notifications; an unknown key is logged and leaves CurrentSortBy unchanged.
            /// </summary>
            public void SortBy(ESort eSort, bool bAscending = true) {
                switch (eSort) {
                    case ESort.byColumn:
                        QSortObservableCollection(this, SortCmp_ByColumn, bAscending);
                        break;
                    case ESort.byFromHeader:
                        QSortObservableCollection(this, SortCmp_ByFrom, bAscending);
                        break;
                    case ESort.byToHeader:
                        QSortObservableCollection(this, SortCmp_ByTo, bAscending);
                        break;
                    default:
                        Globals.Log.Assert(false, MODULENAME, "182"); return;
                }
                CurrentSortBy = eSort;
                CurrentSortAscending = bAscending;
            }
            private static int SortCmp_ByColumn(FromToItem x, FromToItem y, bool bAscending) {
                // Columns are non-negative indexes, so the difference cannot overflow; it is
                // negated for descending order.
                return (x.FromColumn - y.FromColumn) * (bAscending ? 1 : -1);
            }

            /// <summary>
            /// Rows without header text sort after all named rows in ascending order and before
            /// them in descending order; two unnamed rows, or equal names, fall back to column
            /// order.
            /// </summary>
            private static int SortCmp_ByFrom(FromToItem x, FromToItem y, bool bAscending) {
                if (string.IsNullOrEmpty(x.FromHeader)) {
                    if (string.IsNullOrEmpty(y.FromHeader)) 
                        return SortCmp_ByColumn(x, y, bAscending);
                    return bAscending ? 1 : -1;
                } else if (string.IsNullOrEmpty(y.FromHeader)) {
                    return bAscending ? -1 : 1;
                }
                int nCmpResult = SortByHeaderName(x.FromHeader, y.FromHeader, bAscending);
                if (nCmpResult == 0)
                    return SortCmp_ByColumn(x, y, bAscending);
                return nCmpResult;
            }
            /// <summary>
            /// Same scheme on targets: unassigned rows go last in ascending order, and rows with
            /// equal or missing targets are ordered by source header, then by column.
            /// </summary>
            private static int SortCmp_ByTo(FromToItem x, FromToItem y, bool bAscending) {
                if (string.IsNullOrEmpty(x.ToHeader)) {
                    if (string.IsNullOrEmpty(y.ToHeader)) 
                        return SortCmp_ByFrom(x, y, bAscending);
                    return bAscending? 1 : -1;
                } else if (string.IsNullOrEmpty(y.ToHeader)) {
                    return bAscending ? -1 : 1;
                }
                int nCmpResult = SortByHeaderName(x.ToHeader, y.ToHeader, bAscending);
                if (nCmpResult == 0)
                    return SortCmp_ByFrom(x, y, bAscending);
                return nCmpResult;
            }
        }
        #endregion

        #region ToList
        /// <summary>
        /// Splits the catalogue names into visible, selectable names and hidden, already assigned
        /// names. The visible names stay sorted by SortByHeaderName, which SortedInsert relies on
        /// to place a returned name by binary search.
        /// </summary>
        private class ToList {
            public ObservableCollection<string> Items { get { return m_colVisible; } }
            public int Count { get { return m_colVisible.Count; } }

            private CsvHeaderList m_lstAllHeaders;
            // Список видимых элементов
            private ObservableCollection<string> m_colVisible;
            // Список скрытых элементов
            private List<string> m_lstHidden;

            /// <summary>
            /// Fills the two sets from the catalogue while consulting the given rows' targets, then
            /// sorts the visible names.
            /// </summary>
            public ToList(CsvHeaderList lstAllHeaders, FromToList lstFromTo) {
                int nFromToCount = lstFromTo != null ? lstFromTo.Count : 0;
                var mapExist = new Dictionary<string, bool>();
                var mapHidden = new Dictionary<string, bool>();
                m_lstAllHeaders = lstAllHeaders;
                m_colVisible = new ObservableCollection<string>();
                m_lstHidden = new List<string>();
                // Составим список элементов, которые уже были mapped в предыдущем сансе
                for (int i = 0; i < nFromToCount; i++) {
                    FromToItem item = lstFromTo[i];
                    if (!string.IsNullOrEmpty(item.FromHeader))
                        mapExist[item.FromHeader] = true;
                    if (!string.IsNullOrEmpty(item.ToHeader))
                        mapHidden[item.ToHeader] = true;
                }
                // Сформируем список visible и hidden по списку AllHeaders
                for (int i = 0; i < m_lstAllHeaders.Count; i++) {
                    CsvHeader hdr = m_lstAllHeaders[i];
                    bool bDummy = false;
                    bool bIsMapped = false;
                    if (mapHidden.TryGetValue(hdr.Name, out bDummy)) {
                        bIsMapped = false;
                    }
                    if (!bIsMapped) {
                        m_colVisible.Add(hdr.Name);
                    } else {
                        m_lstHidden.Add(hdr.Name);
                    }
                }
                SortByName();
            }
            private void SortByName() {
                QSortObservableCollection(m_colVisible, SortByHeaderName);
            }
            /// <summary>
            /// Moves a hidden name back to its sorted position and returns the new index, or -1
            /// when the name is not in the hidden list. The match is exact and case-sensitive.
            /// </summary>
            public int ShowItem(string sHeader) {
                for (int i = 0; i < m_lstHidden.Count; i++) {
                    if (m_lstHidden[i] == sHeader) { // Точное совпадение
                        m_lstHidden.RemoveAt(i);
                        return SortedInsert(sHeader);
                    }
                }
                return -1;
            }

            /// <summary>
            /// The search is exact and case-sensitive; false means the name is not visible, which
            /// callers take as a target already assigned.
            /// </summary>
            public bool HideItem(string sHeader) {
                for (int i = 0; i < m_colVisible.Count; i++) {
                    if (m_colVisible[i] == sHeader) { // точное совпадение
                        HideItem(i);
                        return true;
                    }
                }
                return false;
            }
            /// <summary>
            /// The hidden list keeps no order; the name is appended.
            /// </summary>
            public void HideItem(int i) {
                m_lstHidden.Add(m_colVisible[i]);
                m_colVisible.RemoveAt(i);
            }
            /// <summary>
            /// Binary search for the insert position among the sorted visible names; mid rounds up
            /// and steps one past the compared item before narrowing. Example: with A, C, E and
            /// "D", mid 1 compares with C, steps to 2 and l becomes 2; mid 2 compares with E, steps
            /// to 1, which is below l, so mid resets to 2 and D goes between C and E. An empty list
            /// skips the loop and inserts at 0.
            /// </summary>
            private int SortedInsert(string sHeader) {
                int mid=0;
                int l = 0, r = m_colVisible.Count-1, iCmp = 0;
                while (l<=r) {
                    mid = (l + r + 1) >> 1;
                    iCmp = SortByHeaderName(sHeader, m_colVisible[mid]);
                    if (iCmp == 0) break;
                    else if (iCmp > 0) {
                        if (++mid > r) 
                            break;
                        else l = mid; 
                    } else if (iCmp < 0) {
                        if (--mid < l) {
                            mid = l; break;
                        } else r = mid;
                    }
                }
                Items.Insert(mid, sHeader);
                return mid;
            }
        }
        #endregion


        #region CsvHeader helper classes
        /// <summary>
        /// One catalogue target: a primary Name, a Code, and alternative names added later.
        /// </summary>
        private class CsvHeader {
            private string[] m_arAltNames;
            public string Name  { get; private set; }

            public int NameAltCount {
                get {
                    return m_arAltNames != null? m_arAltNames.Length: 0;
                }
            }
            /// <summary>
            /// There is no bounds check; i must be below NameAltCount.
            /// </summary>
            public string NameAlt(int i) {
                return m_arAltNames[i];
            }
            public int Code { get; private set; }
            public CsvHeader(string Name, int Code) {
                this.Name = Name;
                this.Code = Code;
            }
            /// <summary>
            /// Grows the array by one, copying the existing names, and appends the new name last.
            /// </summary>
            public void AddNameAlt(string NameAlt) {
                if (this.m_arAltNames == null) {
                    this.m_arAltNames = new string[1] { NameAlt };
                    return;
                }
                int NameLen = m_arAltNames.Length + 1;
                var arNew = new string[NameLen];
                for (int i = 0; i < NameLen-1; i++) {
                    arNew[i] = m_arAltNames[i];
                }
                arNew[NameLen-1] = NameAlt;
                m_arAltNames = arNew;
            }
            /// <summary>
            /// Produces the form "Name | alt1 | alt2".
            /// </summary>
            public string ToDebugString() {
                string result = Name;
                for (int i = 0; i < NameAltCount; i++) {
                    result = result + " | " + NameAlt(i);
                }
                return result;
            }
        }
        /// <summary>
        /// Target catalogue indexed three ways: by code, by upper-cased primary name and by
        /// upper-cased alternative name. The list keeps insertion order unless SortByName or
        /// SortByCode is called.
        /// </summary>
        private class CsvHeaderList {
            List<CsvHeader> m_lstItems;
            Dictionary<int, CsvHeader> m_mapCode2Item;
            Dictionary<string, CsvHeader> m_mapName2Item;
            Dictionary<string, CsvHeader> m_mapNameAlt2Item;
            public int Count { get { return m_lstItems != null ? m_lstItems.Count : 0; } }
            public CsvHeader this[int index] { get { return m_lstItems[index]; } }

            // Generate a map of CsvHeader based on a list of CsvHeaders
            public CsvHeaderList(string[] arNames, int[] arCodes) {
                // The arrays must be parallel and non-null; a length mismatch, a negative code or
                // an empty name throws ArgumentException.
                if (arNames == null || arCodes == null || arNames.Length != arCodes.Length)
                    throw new ArgumentException();
                int Len = arNames.Length;
                m_lstItems = new List<CsvHeader>();
                m_mapCode2Item = new Dictionary<int, CsvHeader>();
                m_mapName2Item = new Dictionary<string, CsvHeader>();
                m_mapNameAlt2Item = new Dictionary<string, CsvHeader>();
                for (int i = 0; i < Len; i++) {
                    CsvHeader hdr = null;
                    if (arCodes[i] < 0 || string.IsNullOrEmpty(arNames[i]))
                        throw new ArgumentException();

                    // The first entry for a code creates the header. Later entries with that code
                    // become alternative names unless an equal alternative, ignoring case, already
                    // exists.
                    if (!m_mapCode2Item.TryGetValue(arCodes[i], out hdr)) {
                        hdr = new CsvHeader(arNames[i], arCodes[i]);
                        m_lstItems.Add(hdr);
                        m_mapCode2Item[hdr.Code] = hdr;
                        m_mapName2Item[hdr.Name.ToUpper()] = hdr;
                    } else {
                        var bAltExist = false;
                        for (int j = 0; j < hdr.NameAltCount && !bAltExist; j++) {
                            bAltExist = string.Compare(arNames[i], hdr.NameAlt(j), true) == 0;
                        }
                        if (!bAltExist) {
                            hdr.AddNameAlt(arNames[i]);
                            m_mapNameAlt2Item[arNames[i].ToUpper()] = hdr;
                        }
                    }
                }
            }
            public CsvHeader FindByCode(int nCode) {
                CsvHeader hdr = null;
                m_mapCode2Item.TryGetValue(nCode, out hdr);
                return hdr;
            }
            /// <summary>
            /// Primary names are tried before alternative names, both upper-cased so that case does
            /// not matter; sName must not be null, since ToUpper is called on it.
            /// </summary>
            public CsvHeader FindByName(string sName) {
                CsvHeader hdr = null;
                if (!m_mapName2Item.TryGetValue(sName.ToUpper(), out hdr))
                    m_mapNameAlt2Item.TryGetValue(sName.ToUpper(), out hdr);
                return hdr;
            }

            public void SortByName() {
                m_lstItems.Sort(SortByName_Cmp);
            }
            static int SortByName_Cmp(CsvHeader x, CsvHeader y) {
                return SortByHeaderName(x.Name, y.Name);
            }
            public void SortByCode() {
                m_lstItems.Sort(SortByCode_Cmp);
            }
            static int SortByCode_Cmp(CsvHeader x, CsvHeader y) {
                // The constructor rejects negative codes, so this subtraction cannot overflow.
                return x.Code - y.Code;
            }

            public string ToDebugString() {
                string result = "";
                for (int i = 0, n = Count; i < n; i++) {
                    result = result + (i == 0 ? "" : "\n") + m_lstItems[i].ToDebugString();
                }
                return result;
            }
        }
        #endregion       
    
    
        #region Util Collections methods        
        private static int SortByHeaderName(string xName, string yName, bool bAscending = true) {
            // Case-insensitive comparison, negated for descending; the bool parameter lets it
            // serve as a ComparisonEx<string>.
            return (bAscending ? 1 : -1) * string.Compare(SortByHeaderName_GetCmpName(xName), SortByHeaderName_GetCmpName(yName), true);
        }
        private static string SortByHeaderName_GetCmpName(string sName) {
            // Unnumbered first e-mail names are compared as "E-mail 1 …": "E-mail Address"
            // compares as "E-mail 1 Address" and sorts before "E-mail 2 Address", whereas the raw
            // text would sort after it because digits precede letters.
            if (sName != null && sName.StartsWith("E-mail")) {
                if (sName == "E-mail Address")
                    sName = "E-mail 1 Address";
                else if (sName == "E-mail Display Name")
                    sName = "E-mail 1 Display Name";
                else if (sName == "E-mail Type")
                    sName = "E-mail 1 Type";
            }
            return sName;
        }
        /// <summary>
        /// Comparison that also receives the sort direction, so one comparer serves both
        /// directions.
        /// </summary>
        private delegate int ComparisonEx<in T>(T x, T y, bool bAscending);
        private static void QSortObservableCollection<T>(ObservableCollection<T> col, ComparisonEx<T> fnCmp, bool bAscending = true) {
            // An empty collection gives last = -1, and the ranged overload returns at once.
            QSortObservableCollection(col, fnCmp, bAscending, 0, col.Count - 1);
        }
        /// <summary>
        /// Hoare-style quicksort with the middle item as pivot. The pivot value is held in a
        /// variable, so the moves below do not change it.
        /// </summary>
        private static void QSortObservableCollection<T>(ObservableCollection<T> col, ComparisonEx<T> fnCmp, bool bAscending, int first, int last) {
            int i = first, j = last;
            if (i>j)
                return;
            T pivot = col[(first+last)/2];
            while (i <= j) {                
                while (fnCmp(col[i], pivot, bAscending) < 0) {
                    i++;
                }
                while (fnCmp(col[j], pivot, bAscending) > 0) {
                    j--;
                }
                if (i <= j) {
                    if (i < j) {
                        // Swaps the items at i and j using only Move: moving i to j shifts the
                        // items between them left and leaves the old j item at j-1, and moving
                        // that item to i restores the rest. When j is i+1, the first move already
                        // completes the swap.
                        col.Move(i, j);
                        if(j-1>i)
                            col.Move(j-1, i);
                    }
                    i++;
                    j--;
                }
            }
            // Recurses on the two partitions left by the scan, [first, j] and [i, last].
            if(first<j)
                QSortObservableCollection(col, fnCmp, bAscending, first, j);
            if(i<last)
                QSortObservableCollection(col, fnCmp, bAscending, i, last);
        }
        #endregion
    }
}
