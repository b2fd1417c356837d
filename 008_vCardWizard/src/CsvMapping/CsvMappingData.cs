/*
 * Holds the state of the CSV mapping wizard: the loaded source table, the chosen target profile,
 * and the destination headers, file name, separator and codepage derived from them. LoadSrcFile
 * reads a CSV or Excel file into a fresh cell set and only then replaces the source, after which a
 * profile that no longer fits the new source falls back to the Google target. SetProfile turns the
 * chosen profile into destination headers and records it as an index into the profile list plus,
 * for Outlook, an index into the locale list; the Profile getter rebuilds the profile from these
 * two indices. Custom target headers come from a CSV or Excel file whose sheets are matched to
 * built-in profiles and merged when their header rows repeat. Subscribers learn of changes through
 * OnSrcLoaded, OnSetProfile and OnProfilesChanged, and the methods log exceptions and return
 * false, null or empty instead of throwing.
 */
using CardConverter4Team;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;

namespace vCardWizard.CsvMapping
{
    #region class CsvMappingData
    //------------------------------------------------------------------------------------
    internal class CsvMappingData
    {
        /// <summary>
        /// Prefix for log entries and assert locations, joined with the method name.
        /// </summary>
        private const string MODULENAME = "CsvMappingData";

        /// <summary>
        /// Builds an empty source, fills the Outlook locale list and then selects the Google
        /// target, so destination headers exist before any file is loaded.
        /// </summary>
        internal CsvMappingData()
        {
            ActiveWizardPage = 1;

            SrcFilename = null;
            SrcCells = new CsvCells();
            SrcHeaders = new CsvHeadersVM();

            Profile_Index = -1;
            Profiles = new CsvProfiles();
            ProfileLID_Items = new ObservableCollection<string>();
            // Entry 0 of the locale list stands for the generic Outlook profile; entries 1 to
            // ToOutlookLID_Count map to ToOutlookLID(i - 1), the offset that GetProfile and
            // SetProfile rely on.
            ProfileLID_Items.Add(Globals.Lang.GetFormText("CsvSettingsWnd", "LID_OUTLOOK_LOCALE_EN"));
            for (int i = 0; i < Profiles.ToOutlookLID_Count; i++)
            {
                ProfileLID_Items.Add(Profiles.ToOutlookLID(i).Locale.DisplayName);
            }
            ProfileLID_Index = 0;
            Profiles.OnListChanged += Profiles_OnListChanged;

            CustomHeadersFilename = null;
            CustomHeadersSheets = null;
            // The stored index is already -1, so this call changes nothing and raises no event; it
            // only spells out the "no sheet selected" starting value.
            CustomHeadersSheets_SetIndex(-1, false);

            DstHeaders = new CsvHeadersVM(); 
            DstFilename = null;
            DstSeparator = ",";

            eMainWizardPage = EWizardPage.None;

            // Silent, so no dialog or message box can appear while the object is built; no
            // OnSetProfile subscriber exists yet, so nobody is notified.
            SetProfile(Profiles.ToGoogle, true);
        }

        /// <summary>
        /// Re-raises a change of the profile list as OnProfilesChanged.
        /// </summary>
        private void Profiles_OnListChanged()
        {
            // Copying the delegate to a local before the null test means a handler removed between
            // test and call cannot leave a null to invoke.
            Action handlers = OnProfilesChanged;
            if (handlers != null)
            {
                handlers();
            }
        }
        public event Action OnSrcLoaded;
        /// <summary>
        /// The argument tells subscribers whether the custom header sheets were replaced or another
        /// sheet was chosen.
        /// </summary>
        public event Action<bool> OnSetProfile;
        public event Action OnProfilesChanged;


        #region Src
        //--------------------------------------------------------------------------------
        public string SrcFilename { get; private set; }
        /// <summary>
        /// A source counts as present only once the cells hold data; ToSelf and user profiles are
        /// judged compatible only then.
        /// </summary>
        public bool IsSrc { get { return SrcCells != null && SrcCells.IsEmpty == false; } }
        public List<XlsSheetInfo> SrcSheetList { get { return SrcCells == null ? null : SrcCells.SheetList; } }
        public int SrcSheetCount { get { return SrcCells == null ? 0 : SrcCells.SheetCount; } }
        public int SrcSheetIndex { get { return SrcCells == null ? -1 : SrcCells.SheetIndex; } }
        /// <summary>
        /// A missing or empty source reads as type Unknown and locale null, which
        /// IsProfileSourceCompatible and GenBasename4Profile treat as having no source type.
        /// </summary>
        public ECsvType SrcType { get { return SrcCells == null || SrcCells.IsEmpty ? ECsvType.Unknown : SrcCells.FileInfo.CsvType; } }
        public bool SrcTypeIsGoogle { get { return SrcType == ECsvType.Google; } }
        public string SrcOutlookLID { get { return SrcCells == null || SrcCells.IsEmpty ? null : SrcCells.FileInfo.OutlookLID; } }
        public CsvCells SrcCells { get; private set; }
        public CsvHeadersVM SrcHeaders { get; private set; }

        /// <summary>
        /// Reads a .csv or supported Excel file, passing iSheet through to LoadXls; bSilent
        /// suppresses the load error messages. Returns true only when the new source is in place
        /// and OnSrcLoaded has been raised.
        /// </summary>
        public bool LoadSrcFile(string sFilename, bool bSilent = false, int iSheet = -1)
        {
            try
            {
                int iErrNo = -1;
                // Loading into a new CsvCells means a failed read leaves SrcCells, SrcHeaders and
                // SrcFilename of the previous source untouched.
                CsvCells cells = new CsvCells();
                // Kept to decide further down whether the destination file name must be cleared.
                string sPrevSrcFilename = SrcFilename;

                // Path.GetExtension gives null for a null path; the empty fallback keeps the
                // comparisons below working.
                string sExt = Path.GetExtension(sFilename) ?? string.Empty;
                if (string.Compare(sExt, ".csv", true) == 0)
                {
                    if (!cells.LoadCsv(sFilename, out iErrNo))
                    {
                        if (!bSilent)
                        {
                            // A sharing violation gets its own message; any other error number
                            // gets the generic one.
                            ShowMessage(Globals.Lang.GetFormText("CsvMapping1Wnd",
                               iErrNo == CsvTools.HRESULT_ERROR_SHARING_VIOLATION ? "LID_MSG_CANT_LOAD_SRC_CSV_SHARING_VIOLATION" : "LID_MSG_CANT_LOAD_SRC_CSV"),
                               Globals.Lang.TEXT_APP_TITLE, false);
                        }
                        return false;
                    }
                }
                else if (Globals.IsXlsSupported(sExt, true))
                {
                    string sErrStep = null;
                    if (!cells.LoadXls(sFilename, out iErrNo, out sErrStep, iSheet))
                    {
                        if (!bSilent)
                        {
                            ShowMessage(Globals.Lang.GetFormText("CsvMapping1Wnd", "LID_MSG_CANT_LOAD_SRC_EXCEL"), Globals.Lang.TEXT_APP_TITLE, false);
                        }
                        return false;
                    }
                }
                else
                {
                    ShowMessage(Globals.Lang.GetFormText("CsvMapping1Wnd", "LID_MSG_SRC_FILE_NOT_SUPPORTED"), Globals.Lang.TEXT_APP_TITLE, false);
                    return false;
                }

                // The new source is committed only here, after the load succeeded; SrcCells must
                // be set before the compatibility check below, which reads IsSrc, SrcType and
                // SrcOutlookLID.
                SrcFilename = sFilename;
                SrcCells = cells;
                SrcHeaders = new CsvHeadersVM(cells.Headers, false, cells.FileInfo.CsvType);

                if (Profile != null)
                {
                    // A profile made for another kind of source is replaced silently by the Google
                    // target, e.g. a user profile saved for an Outlook source after a Google file
                    // was loaded.
                    if (!IsProfileSourceCompatible(Profile))
                    {
                        SetProfile(Profiles.ToGoogle, true);
                    }
                    else if (Profiles.ToSelf == Profile)
                    {
                        // ToSelf mirrors the source headers, so they must be rebuilt for the new
                        // file; a Google source uses the built-in Google header list instead of
                        // the file's own.
                        DstHeaders = new CsvHeadersVM(cells.FileInfo.CsvType == ECsvType.Google ? Profiles.ToGoogle.Headers : cells.Headers, true, cells.FileInfo.CsvType);
                    }
                }

                // Only a different file name, compared ignoring case, clears the destination name;
                // reloading the same file, for instance with another sheet, keeps it.
                if (string.Compare(sPrevSrcFilename ?? string.Empty, SrcFilename ?? string.Empty, true) != 0)
                    DstFilename = string.Empty;

                Action handlers = OnSrcLoaded;
                if (handlers != null)
                {
                    handlers();
                }

                return true;
            }
            catch (Exception ex)
            {
                Globals.Log.Error(MODULENAME + ".LoadSrcFile", ex);
                return false;
            }
        }

        /// <summary>
        /// Built-in targets and ToNew always fit, ToCustom needs a selected custom headers sheet,
        /// ToSelf needs a loaded source, and a user profile needs a source matching the one it was
        /// made for. A null profile or an unknown kind asserts and gives false.
        /// </summary>
        public bool IsProfileSourceCompatible(CsvProfileBase profile)
        {
            try
            {
                if (profile == null)
                {
                    Globals.Log.Assert(false, MODULENAME + ".IsProfileSourceCompatible", "141");
                    return false;
                }

                switch (profile.eCsvProfile)
                {
                    case ECsvProfile.To:
                        return true;

                    case ECsvProfile.Virtual:
                        switch (((CsvProfileVirtual)profile).eType)
                        {
                            case ECsvProfileVirtual.ToCustom:
                                return CustomHeaders != null;

                            case ECsvProfileVirtual.ToSelf:
                                return IsSrc;

                            case ECsvProfileVirtual.ToNew:
                                return true;

                            default:
                                Globals.Log.Assert(false, MODULENAME + ".IsProfileSourceCompatible", "160");
                                return false;
                        }

                    case ECsvProfile.User:
                        CsvProfileUser userProf = (CsvProfileUser)profile;

                        // Outlook, Outlook2010 and Outlook365 count as one family for the checks
                        // below.
                        bool bThisCsvTypeIsOutlook = SrcType == ECsvType.Outlook || SrcType == ECsvType.Outlook2010 || SrcType == ECsvType.Outlook365;
                        bool bUserOutlookBased = userProf.SrcType == ECsvType.Outlook || userProf.SrcType == ECsvType.Outlook2010 || userProf.SrcType == ECsvType.Outlook365;
                        if (false == IsSrc)
                        {
                            return false;
                        }
                        // A different type rejects the profile only when one side is Outlook-based
                        // and the other is not; e.g. an Outlook2010 source with an Outlook365
                        // profile gets past this test.
                        if (SrcType != userProf.SrcType && bThisCsvTypeIsOutlook != bUserOutlookBased)
                        {
                            return false;
                        }
                        if (bThisCsvTypeIsOutlook)
                        {
                            // Within the Outlook family the locale IDs must also agree, null and
                            // empty counting as equal, so a profile for one Outlook language is
                            // refused for a source in another.
                            if ((SrcOutlookLID ?? string.Empty) != (userProf.SrcOutlookLID ?? string.Empty))
                                return false;
                        }
                        return true;

                    default:
                        Globals.Log.Assert(false, MODULENAME + ".IsProfileSourceCompatible", "193");
                        return false;
                }
            }
            catch (Exception ex)
            {
                Globals.Log.Error(MODULENAME + ".IsProfileSourceCompatible", ex);
                return false;
            }
        }
        #endregion


        #region Profile
        //--------------------------------------------------------------------------------
        public CsvProfiles Profiles { get; private set; }
        /// <summary>
        /// Names come from the profile list without the per-locale Outlook entries; Profile_Index
        /// points into this list.
        /// </summary>
        public ObservableCollection<string> Profile_Items { get { return Profiles.GetDisplayNamesNoLID(); } }
        public int Profile_Index { get; private set; }
        public ObservableCollection<string> ProfileLID_Items { get; private set; }
        public int ProfileLID_Index { get; private set; }
        /// <summary>
        /// Recomputed on each read from Profile_Index and ProfileLID_Index, so changing either
        /// index changes the profile.
        /// </summary>
        public CsvProfileBase Profile { get { return GetProfile(); } }
        /// <summary>
        /// An out-of-range Profile_Index gives null. When the entry is the generic ToOutlook and a
        /// locale other than entry 0 is chosen, the locale profile is returned instead, e.g.
        /// ProfileLID_Index 3 yields ToOutlookLID(2).
        /// </summary>
        private CsvProfileBase GetProfile()
        {
            CsvProfileBase ret = null;
            if (Profile_Index >= 0 && Profile_Index < Profiles.AllNoLID_Count)
            {
                ret = Profiles.AllNoLID(Profile_Index);
                if (Profiles.ToOutlook == ret && ProfileLID_Index >= 1 && ProfileLID_Index <= Profiles.ToOutlookLID_Count)
                {
                    ret = Profiles.ToOutlookLID(ProfileLID_Index - 1);
                }
            }
            return ret;
        }
        public bool Profile_IsToCustom { get { CsvProfileBase p = Profile; return p != null && p.eCsvProfile == ECsvProfile.Virtual && ((CsvProfileVirtual)p).eType == ECsvProfileVirtual.ToCustom; } }

        /// <summary>
        /// Selects a given profile; with bSilent no dialogs or message boxes appear.
        /// </summary>
        public bool SetProfile(CsvProfileBase profile, bool bSilent = false)
        {
            return SetProfile(profile, null, bSilent);
        }
        /// <summary>
        /// Selects the custom headers target and loads its headers from the given file.
        /// </summary>
        public bool SetProfile(string sCustomHeadersFilename, bool bSilent = false)
        {
            return SetProfile(Profiles.ToCustom, sCustomHeadersFilename, bSilent);
        }
        /// <summary>
        /// Skips the work when nothing changes, builds DstHeaders for the new profile, updates the
        /// two indices that define Profile, then resets the codepage and notifies. Returns false
        /// with the old selection kept when a user profile does not fit the source, no custom
        /// headers are available or the file dialog is cancelled.
        /// </summary>
        private bool SetProfile(CsvProfileBase profile, string sCustomHeadersFilename, bool bSilent)
        {
            try
            {
                bool bCustomHeadersSheetsChanged = false;
                // Read before any index changes, since Profile is derived from the indices updated
                // further down.
                CsvProfileBase prevProfile = Profile;

                if (prevProfile == null && profile == null)
                    return true;

                if (prevProfile != null && profile != null)
                {
                    if (prevProfile == profile)
                    {
                        // Choosing the same profile again is a no-op, except for ToCustom with a
                        // different file name (compared ignoring case), which must load that file.
                        if (prevProfile != Profiles.ToCustom || string.Compare(sCustomHeadersFilename, CustomHeadersFilename ?? string.Empty, true) == 0)
                            return true;
                    }
                }

                if (profile == null)
                {
                    DstHeaders = new CsvHeadersVM();
                }
                else if (profile is CsvProfileTo)
                {
                    CsvProfileTo toProfile = ((CsvProfileTo)profile);
                    DstHeaders = new CsvHeadersVM(toProfile.Headers, true, toProfile.CsvType);
                }
                else if (profile is CsvProfileUser)
                {
                    CsvProfileUser userProfile = ((CsvProfileUser)profile);
                    // The check runs here as well as when a source loads, so a user profile cannot
                    // be picked by hand for a source it does not match.
                    if (false == IsProfileSourceCompatible(profile))
                    {
                        if (!bSilent)
                        {
                            ShowMessage(Globals.Lang.GetFormText("CsvMapping1Wnd", "LID_MSG_SELECT_COMPATIBLE_PROFILE"),
                                Globals.Lang.TEXT_APP_TITLE, true);
                        }
                        return false;
                    }
                    // A user profile without destination headers gives empty destination headers;
                    // the assert expects its destination type to be Unknown in that case.
                    if (userProfile.DstHeaders.Count > 0)
                    {
                        DstHeaders = new CsvHeadersVM(userProfile.DstHeaders, true, userProfile.DstType);
                    }
                    else
                    {
                        Globals.Log.Assert(userProfile.DstType == ECsvType.Unknown, MODULENAME + ".SetProfile", "329");
                        DstHeaders = new CsvHeadersVM();
                    }
                }
                else if (profile is CsvProfileVirtual)
                {
                    switch (((CsvProfileVirtual)profile).eType)
                    {
                        case ECsvProfileVirtual.ToSelf:
                            // As in LoadSrcFile, a Google source maps to the built-in Google
                            // header list; any other source passes its own headers on.
                            DstHeaders = new CsvHeadersVM(SrcTypeIsGoogle ? Profiles.ToGoogle.Headers : SrcHeaders.items, true, SrcType);
                            break;

                        case ECsvProfileVirtual.ToNew:
                            DstHeaders = new CsvHeadersVM();
                            break;

                        case ECsvProfileVirtual.ToCustom:
                            // The file dialog opens only when nothing names a file, neither the
                            // argument nor an earlier custom headers file; cancelling ends with
                            // false and no change.
                            if (!bSilent && string.IsNullOrEmpty(sCustomHeadersFilename) && string.IsNullOrEmpty(CustomHeadersFilename))
                            {
                                sCustomHeadersFilename = PickCustomHeadersFilename(Step2Window());
                                if (string.IsNullOrEmpty(sCustomHeadersFilename))
                                    return false;
                            }
                            // Without a new file the sheet loaded earlier is reused; if there is
                            // none, the switch fails.
                            if (string.IsNullOrEmpty(sCustomHeadersFilename))
                            {
                                if (CustomHeaders == null)
                                    return false;
                            }
                            else
                            {
                                List<CustomHeadersSheet> newSheets = SetProfile_LoadCustomHeaders(sCustomHeadersFilename, bSilent);
                                if (newSheets == null || newSheets.Count == 0)
                                    return false;
                                // A single sheet linked to a built-in target selects that target
                                // instead through a recursive call, leaving the custom file name
                                // and sheets unchanged.
                                if (newSheets.Count == 1 && newSheets[0].SameProfile != null)
                                    return SetProfile(newSheets[0].SameProfile, null, bSilent);
                                CustomHeadersFilename = sCustomHeadersFilename;
                                CustomHeadersSheets = newSheets;
                                // bUpdateOtherProps is false because DstHeaders is built right
                                // below and the notification follows at the end of this method.
                                CustomHeadersSheets_SetIndex(0, false);
                                bCustomHeadersSheetsChanged = true;
                            }
                            DstHeaders = new CsvHeadersVM(CustomHeaders, true, CustomHeaders_CsvType);
                            break;

                        default:
                            Globals.Log.Assert(false, MODULENAME + ".SetProfile", "384");
                            break;
                    }
                }
                else
                {
                    // A profile class not handled above ends in the catch block: logged, false,
                    // selection unchanged.
                    throw new Exception("ASSERT384");
                }

                if (profile == null)
                {
                    Profile_Index = -1;
                }
                else if (profile.eCsvProfile == ECsvProfile.To && ((CsvProfileTo)profile).Locale != null)
                {
                    Profile_Index = Profiles.AllNoLID_FindIndex(Profiles.ToOutlook);
                    ProfileLID_Index = Profiles.ToOutlookLID_FindIndex(profile) + 1;
                }
                else
                {
                    Profile_Index = Profiles.AllNoLID_FindIndex(profile);
                    // Choosing the generic Outlook profile resets the locale choice to entry 0;
                    // for other profiles ProfileLID_Index keeps its value, which GetProfile reads
                    // only while ToOutlook is selected.
                    if (Profiles.ToOutlook == profile)
                    {
                        ProfileLID_Index = 0;
                    }
                }

                Action<bool> handlers = OnSetProfile;
                if (handlers != null)
                {
                    // Clearing a hand-set codepage lets DstCodepage fall back to the default for
                    // the new destination type and locale; this and the notification run only when
                    // OnSetProfile has subscribers.
                    DstCodepage_Reset();
                    handlers(bCustomHeadersSheetsChanged);
                }
                return true;
            }
            catch (Exception ex)
            {
                Globals.Log.Error(MODULENAME + ".SetProfile", ex);
                return false;
            }
        }

        /// <summary>
        /// True only when the main wizard's page is its source page.
        /// </summary>
        public bool OpenMainWizardAfterClose { get { return eMainWizardPage == EWizardPage.Source; } }

        /// <summary>
        /// Selected entry in CustomHeadersSheets; -1 means none.
        /// </summary>
        private int m_iCustomHeadersSheets = -1;
        public int CustomHeadersSheets_Index { get { return m_iCustomHeadersSheets; } }
        /// <summary>
        /// Selects a custom headers sheet; setting the current index again does nothing, and an
        /// index above the sheet count asserts and returns false. With bUpdateOtherProps and a
        /// non-negative index it also rebuilds DstHeaders from that sheet, marks ToCustom as the
        /// chosen profile, clears the codepage override and raises OnSetProfile(true).
        /// </summary>
        public bool CustomHeadersSheets_SetIndex(int index, bool bUpdateOtherProps)
        {
            try
            {
                if (index > CustomHeadersSheets_Count)
                {
                    Globals.Log.Assert(false, MODULENAME + ".CustomHeadersSheets_SetIndex", "index < count");
                    return false;
                }
                if (m_iCustomHeadersSheets != index)
                {
                    m_iCustomHeadersSheets = index;
                    if (bUpdateOtherProps && index >= 0)
                    {
                        DstHeaders = new CsvHeadersVM(CustomHeaders, true, CustomHeaders_CsvType);
                        // Only Profile_Index is set; GetProfile consults ProfileLID_Index for
                        // ToOutlook alone.
                        Profile_Index = Profiles.AllNoLID_FindIndex(Profiles.ToCustom);

                        Action<bool> handlers = OnSetProfile;
                        if (handlers != null)
                        {
                            DstCodepage_Reset();
                            handlers(true);
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Globals.Log.Error(MODULENAME + ".CustomHeadersSheets_SetIndex", ex);
                return false;
            }
        }

        public string CustomHeadersFilename { get; private set; }
        public List<CustomHeadersSheet> CustomHeadersSheets { get; private set; }
        public int CustomHeadersSheets_Count { get { return CustomHeadersSheets == null ? 0 : CustomHeadersSheets.Count; } }
        /// <summary>
        /// Null when no sheet is selected or the index lies outside the list; CustomHeaders and its
        /// type and locale then read as null, Unknown and null.
        /// </summary>
        public CustomHeadersSheet CustomHeadersSheets_Item { get { return (CustomHeadersSheets_Index >= 0 && CustomHeadersSheets_Index < CustomHeadersSheets_Count) ? CustomHeadersSheets[CustomHeadersSheets_Index] : null; } }
        public CsvHeaders CustomHeaders { get { CustomHeadersSheet item = CustomHeadersSheets_Item; return item == null ? null : item.Headers; } }
        public ECsvType CustomHeaders_CsvType { get { CustomHeadersSheet item = CustomHeadersSheets_Item; return item == null ? ECsvType.Unknown : item.eType; } }
        public string CustomHeaders_OutlookLID { get { CustomHeadersSheet item = CustomHeadersSheets_Item; return item == null ? null : item.OutlookLID; } }

        /// <summary>
        /// One sheet of a custom headers file: its header row, detected type and Outlook locale,
        /// and the built-in target it matches, if any.
        /// </summary>
        public class CustomHeadersSheet
        {
            public string Name { get; private set; }
            /// <summary>
            /// Names of other sheets with the same header row, folded into this one by
            /// SetProfile_LoadCustomHeaders.
            /// </summary>
            public List<string> DupNames { get; private set; }
            public CsvHeaders Headers { get; set; }
            public ECsvType eType { get; private set; }
            public string OutlookLID { get; private set; }
            public bool HasCustomHeaders { get; set; }
            /// <summary>
            /// Built-in target this sheet stands for; SetProfile then selects that target instead
            /// of ToCustom.
            /// </summary>
            public CsvProfileTo SameProfile { get; set; }

            public CustomHeadersSheet(string name, CsvHeaders headers, ECsvType eType, string outlookLID, bool hasCustomHeaders, CsvProfileTo sameProfile = null)
            {
                // A sheet without headers cannot serve as a target, so the constructor refuses it.
                if (headers == null || headers.Count == 0)
                    throw new ArgumentException();

                Name = name;
                DupNames = new List<string>();
                Headers = headers;
                this.eType = eType;
                OutlookLID = outlookLID;
                HasCustomHeaders = hasCustomHeaders;
                SameProfile = sameProfile;
            }

            /// <summary>
            /// E.g. a sheet "Contacts" with two duplicates shows as "Contacts (3)", counting
            /// itself.
            /// </summary>
            public override string ToString()
            {
                if (DupNames.Count == 0)
                    return Name;
                return string.Format("{0} ({1})", Name, DupNames.Count + 1);
            }
        }

        /// <summary>
        /// Reads one sheet named "CSV" from a .csv file, or every Excel sheet with a header row,
        /// then links sheets to built-in targets and merges sheets with equal headers. Returns null
        /// when nothing usable is found (with a message unless bSilent) or on an exception.
        /// </summary>
        private List<CustomHeadersSheet> SetProfile_LoadCustomHeaders(string sFilename, bool bSilent = false)
        {
            try
            {
                // pick file ext
                bool bCSV = string.Compare(Path.GetExtension(sFilename), ".csv", true) == 0;
                bool bXls = Globals.IsXlsSupported(sFilename, true);

                // get list of sheets with headers
                List<CustomHeadersSheet> sheetsWithHeaders = null;
                if (!bCSV && !bXls)
                {
                    if (!bSilent)
                    {
                        ShowMessage(Globals.Lang.GetFormText("CsvMapping1Wnd", "LID_MSG_CANT_LOAD_CUSTOM_HEADERS_UNKNOWN_EXT"),
                            Globals.Lang.TEXT_APP_TITLE, false);
                    }
                    return null;
                }
                else if (bCSV)
                {
                    int iErrNo = -1;
                    CsvHeaders headers = new CsvHeaders();
                    CsvFileInfo fileInfo = new CsvFileInfo();
                    // fileInfo receives the detected type, the Outlook locale and the
                    // HasCustomHeaders flag used in the refining below.
                    if (!headers.LoadFromCsv(sFilename, out iErrNo, 0, fileInfo))
                    {
                        if (!bSilent)
                        {
                            string sMsgLID = iErrNo == CsvTools.HRESULT_ERROR_SHARING_VIOLATION ? "LID_MSG_CANT_LOAD_CUSTOM_HEADERS_SHARING_VIOLATION" : "LID_MSG_CANT_LOAD_CUSTOM_HEADERS";
                            ShowMessage(Globals.Lang.GetFormText("CsvMapping1Wnd", sMsgLID),
                                Globals.Lang.TEXT_APP_TITLE, false);
                        }
                        return null;
                    }
                    sheetsWithHeaders = new List<CustomHeadersSheet>();
                    sheetsWithHeaders.Add(new CustomHeadersSheet("CSV", headers, fileInfo.CsvType, fileInfo.OutlookLID, fileInfo.HasCustomHeaders));
                }
                else
                {
                    List<XlsSheetInfo> xlsInfos = null;
                    string sErrStep = null;
                    Globals.Log.Assert(bXls, MODULENAME + ".SetProfile_LoadCustomHeaders", "Xls");
                    if (Globals.AutodetectXls(sFilename, out xlsInfos, out sErrStep, true))
                    {
                        // Walking backwards keeps RemoveAt from shifting sheets not yet checked;
                        // sheets without a header row are dropped.
                        for (int i = xlsInfos == null ? 0 : xlsInfos.Count - 1; i >= 0; i--)
                        {
                            if (string.IsNullOrEmpty(xlsInfos[i].Headers))
                                xlsInfos.RemoveAt(i);
                        }
                    }
                    if (xlsInfos == null || xlsInfos.Count == 0)
                    {
                        if (!bSilent)
                        {
                            ShowMessage(Globals.Lang.GetFormText("CsvMapping1Wnd", "LID_MSG_CANT_LOAD_CUSTOM_HEADERS"),
                                Globals.Lang.TEXT_APP_TITLE, false);
                        }
                        return null;
                    }
                    sheetsWithHeaders = new List<CustomHeadersSheet>();
                    for (int i = 0; i < xlsInfos.Count; i++)
                    {
                        XlsSheetInfo xlsInfo = xlsInfos[i];
                        CsvHeaders headers = new CsvHeaders();
                        // A header string that will not parse throws, so the whole load ends in
                        // the catch block with null and no message.
                        if (false == headers.LoadFromString(xlsInfo.Headers, true))
                        {
                            throw new Exception("headers.LoadFromString");
                        }
                        sheetsWithHeaders.Add(new CustomHeadersSheet(xlsInfo.Name, headers, xlsInfo.eType, xlsInfo.OutlookLID, xlsInfo.bHasCustomHeaders));
                    }
                }

                // some refining
                for (int i = 0; i < sheetsWithHeaders.Count; i++)
                {
                    CustomHeadersSheet sheet = sheetsWithHeaders[i];
                    switch (sheet.eType)
                    {
                        // An Unknown type stays custom with no linked target.
                        case ECsvType.Unknown:
                            break;
                        case ECsvType.Google:
                            // Google sheets are linked to the built-in Google target in every case
                            // and take over its header list, whatever their own flag said.
                            sheet.SameProfile = Profiles.ToGoogle;
                            sheet.Headers = sheet.SameProfile.Headers;
                            sheet.HasCustomHeaders = false;
                            break;
                        case ECsvType.Nokia:
                            // Nokia, Outlook2010, Outlook365 and Outlook sheets link to a built-in
                            // target only when HasCustomHeaders is false; otherwise they stay
                            // custom.
                            if (false == sheet.HasCustomHeaders) sheet.SameProfile = Profiles.ToNokia;
                            break;
                        case ECsvType.Outlook365:
                        case ECsvType.Outlook2010:
                            // Outlook2010 and Outlook365 sheets share the Outlook365 target.
                            if (false == sheet.HasCustomHeaders) sheet.SameProfile = Profiles.ToOutlook365;
                            break;
                        case ECsvType.Outlook:
                            if (false == sheet.HasCustomHeaders)
                            {
                                sheet.SameProfile = Profiles.ToOutlook;
                                // A known locale picks its locale-specific target; an unknown or
                                // missing one keeps the generic Outlook target.
                                if (!string.IsNullOrEmpty(sheet.OutlookLID))
                                {
                                    CsvProfileTo prof = Profiles.FindByLID(sheet.OutlookLID);
                                    if (prof != null)
                                        sheet.SameProfile = prof;
                                }
                            }
                            break;
                        default:
                            Globals.Log.Assert(false, "CsvMappingData.SetProfile_LoadCustomHeaders", "509");
                            break;
                    }
                }

                // removing dup sheets
                for (int curSheetIndex = sheetsWithHeaders.Count - 1; curSheetIndex > 0; curSheetIndex--)
                {
                    CustomHeadersSheet curSheet = sheetsWithHeaders[curSheetIndex];
                    // Whole header rows are compared ignoring case; since Google sheets took the
                    // built-in header list above, any two Google sheets compare equal here.
                    string sCurSheetHeaders = curSheet.Headers.ToCsvRow('\0');
                    CustomHeadersSheet dupSheet = null;

                    for (int prevSheetIndex = curSheetIndex - 1; prevSheetIndex >= 0; prevSheetIndex--)
                    {
                        CustomHeadersSheet prevSheet = sheetsWithHeaders[prevSheetIndex];
                        string sPrevSheetHeaders = prevSheet.Headers.ToCsvRow('\0');
                        if (string.Compare(sCurSheetHeaders, sPrevSheetHeaders, true) == 0)
                        {
                            dupSheet = prevSheet;
                            break;
                        }
                    }

                    if (dupSheet != null)
                    {
                        dupSheet.DupNames.Add(curSheet.Name);
                        // Dup names the removed sheet had gathered move along with it.
                        if (curSheet.DupNames.Count > 0)
                            dupSheet.DupNames.AddRange(sheetsWithHeaders[curSheetIndex].DupNames);
                        sheetsWithHeaders.RemoveAt(curSheetIndex);
                    }
                }

                return sheetsWithHeaders;
            }
            catch (Exception ex)
            {
                Globals.Log.Error(MODULENAME + ".SetProfile_LoadCustomHeaders", ex);
                return null;
            }
        }

        // Message boxes and windows are reached through methods of their own, so that the class
        // also runs where WPF is missing (a method is compiled with all the types it names).
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ShowMessage(string sText, string sTitle, bool bWarning)
        {
            MessageBox.Show(sText, sTitle, MessageBoxButton.OK, bWarning ? MessageBoxImage.Warning : MessageBoxImage.Error);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static object Step2Window() { return CsvMapping2Wnd.Instance; }

        /// <summary>
        /// Starts at the folder and name of the current custom headers file, if any; returns the
        /// chosen path, or null on cancel or error.
        /// </summary>
        public string PickCustomHeadersFilename(object o)
        {
            try
            {
                // determine initial OpenFileDialog params
                string sInitialFilename = null;
                string sInitialDirectory = null;
                if(false == string.IsNullOrEmpty(CustomHeadersFilename))
                {
                    sInitialDirectory = Path.GetDirectoryName(CustomHeadersFilename);
                    sInitialFilename = Path.GetFileName(CustomHeadersFilename);
                }

                // init OpenFileDialog
                string sFilter = Globals.Lang.GetFormText("CsvMapping1Wnd", "LID_SRC_FILE_PICK_OFD_ALL_SUPPORTED") + "|*.csv; *.xls; *.xlsx; *.xlsm" +
                    "|" + Globals.Lang.GetFormText("CsvMapping1Wnd", "LID_SRC_FILE_PICK_OFD_CSV") + "|*.csv" +
                    "|" + Globals.Lang.GetFormText("CsvMapping1Wnd", "LID_SRC_FILE_PICK_OFD_EXCEL") + "|*.xls; *.xlsx; *.xlsm";
                // The filter alternates display text and patterns separated by '|'; FilterIndex is
                // 1-based, so 1 preselects the combined entry for all supported types.
                OpenFileDialog ofd = new OpenFileDialog()
                {
                    Title = Globals.Lang.GetFormText("CsvMapping1Wnd", "LID_CUSTOM_HEADERS_PICK_DIALOG_TITLE"),
                    Filter = sFilter,
                    FilterIndex = 1,
                    InitialDirectory = sInitialDirectory,
                    FileName = sInitialFilename,
                    Multiselect = false
                };
                // ShowDialog gives false or null when the user cancels; only true counts as a
                // choice.
                bool? ok = ofd.ShowDialog();
                return ok == true ? ofd.FileName : null;
            }
            catch (Exception ex)
            {
                Globals.Log.Error(MODULENAME + ".PickCustomHeadersFilename", ex);
                return null;
            }
        }

        /// <summary>
        /// Builds a "source To destination" base name from each side's type and Outlook locale,
        /// e.g. a Google source with an Outlook destination gives "Google To Outlook". Returns
        /// empty on an exception.
        /// </summary>
        public string GenBasename4Profile()
        {
            try
            {
                string sBasename = string.Empty;
                for (int iSide = 1; iSide <= 2; iSide++)
                {
                    ECsvType eType = iSide == 1 ? SrcType : DstType;
                    string sLID = iSide == 1 ? SrcOutlookLID : DstOutlookLID;
                    // Only the source side has a file name, so an Unknown destination is always
                    // written as "Custom".
                    string sFilename = iSide == 1 ? SrcFilename : null;

                    if (eType == ECsvType.Unknown)
                    {
                        // With a file name the source side becomes the file's name without
                        // extension; e.g. an Unknown source "list.csv" with a Google target gives
                        // "list To Google".
                        if (string.IsNullOrEmpty(sFilename))
                            sBasename += "Custom";
                        else
                            sBasename = Path.GetFileNameWithoutExtension(sFilename);
                    }
                    else
                    {
                        // Outlook2010 and Outlook365 are written "Outlook" when a locale is set
                        // and "Outlook365" otherwise; other types use their enum name.
                        if (eType != ECsvType.Outlook2010 && eType != ECsvType.Outlook365)
                            sBasename += eType == ECsvType.Google ? "Google" : eType == ECsvType.Outlook ? "Outlook" : eType.ToString();
                        else if (!string.IsNullOrEmpty(sLID))
                            sBasename += "Outlook";
                        else
                            sBasename += "Outlook365";

                        bool bOutlookBased = eType == ECsvType.Outlook || eType == ECsvType.Outlook2010 || eType == ECsvType.Outlook365;
                        if (bOutlookBased && !string.IsNullOrEmpty(sLID))
                        {
                            int iYear = 0;
                            string sLang = null;
                            // A four-character locale ending in digits splits into a two-letter
                            // language and a two-digit year; any other locale is used whole as the
                            // language. Lowercasing the last letter and adding 2000 to the year
                            // turn "AB12" into "Ab2012".
                            if (sLID.Length == 4 && int.TryParse(sLID.Substring(2), out iYear))
                                sLang = sLID.Substring(0, 2);
                            else
                                sLang = sLID;
                            sBasename += sLang.Length < 2 ? sLang : sLang.Substring(0, sLang.Length - 1) + sLang.Substring(sLang.Length - 1).ToLower();
                            sBasename += iYear == 0 ? "" : (2000 + iYear).ToString();
                        }
                    }

                    // The separator is added once, after the source side.
                    if (iSide == 1)
                        sBasename += " To ";
                }
                return sBasename;
            }
            catch (Exception ex)
            {
                Globals.Log.Error(MODULENAME + ".GenBasename4Profile", ex);
                return string.Empty;
            }
        }
        #endregion


        #region Dst
        //--------------------------------------------------------------------------------
        public ECsvType DstType
        {
            // Empty destination headers make the type Unknown whatever the profile; otherwise it
            // comes from the built-in target, the selected custom sheet, the source for ToSelf, or
            // the user profile's destination type.
            get
            {
                CsvProfileBase profile = Profile;
                if (!IsDstHeaders)
                    return ECsvType.Unknown;

                switch (profile.eCsvProfile)
                {
                    case ECsvProfile.To:
                        return ((CsvProfileTo)profile).CsvType;

                    case ECsvProfile.Virtual:
                        switch (((CsvProfileVirtual)profile).eType)
                        {
                            case ECsvProfileVirtual.ToCustom:
                                return CustomHeaders_CsvType;

                            case ECsvProfileVirtual.ToSelf:
                                return SrcType;

                            case ECsvProfileVirtual.ToNew:
                                return ECsvType.Unknown;

                            default:
                                Globals.Log.Assert(false, MODULENAME + ".DstType.get", "393");
                                return ECsvType.Unknown;
                        }

                    case ECsvProfile.User:
                        return ((CsvProfileUser)profile).DstType;

                    default:
                        Globals.Log.Assert(false, MODULENAME + ".DstType.get", "417");
                        return ECsvType.Unknown;
                }
            }
        }
        /// <summary>
        /// Locale of the destination, chosen the same way as DstType; a built-in target without a
        /// locale gives null.
        /// </summary>
        public string DstOutlookLID
        {
            get
            {
                CsvProfileBase profile = Profile;
                if (!IsDstHeaders)
                    return null;

                switch (profile.eCsvProfile)
                {
                    case ECsvProfile.To:
                        CCsvOutlookLocale lc = ((CsvProfileTo)profile).Locale;
                        return lc == null ? null : lc.LID;

                    case ECsvProfile.Virtual:
                        switch (((CsvProfileVirtual)profile).eType)
                        {
                            case ECsvProfileVirtual.ToCustom:
                                return CustomHeaders_OutlookLID;

                            case ECsvProfileVirtual.ToSelf:
                                return SrcOutlookLID;

                            case ECsvProfileVirtual.ToNew:
                                return null;

                            default:
                                Globals.Log.Assert(false, MODULENAME + ".DstOutlookLID.get", "393");
                                return null;
                        }

                    case ECsvProfile.User:
                        return ((CsvProfileUser)profile).DstOutlookLID;

                    default:
                        Globals.Log.Assert(false, MODULENAME + ".DstOutlookLID.get", "417");
                        return null;
                }
            }
        }

        /// <summary>
        /// True only with at least one destination header; DstType and DstOutlookLID depend on it.
        /// </summary>
        public bool IsDstHeaders { get { return DstHeaders != null && DstHeaders.Count > 0; } }
        public bool DstTypeIsGoogle { get { return DstType == ECsvType.Google; } }
        public CsvHeadersVM DstHeaders { get; private set; }

        /// <summary>
        /// Null means no codepage was set by hand.
        /// </summary>
        private int? m_pnDstCodepage;
        /// <summary>
        /// While unset, the default is recomputed on each read from DstType and DstOutlookLID, so
        /// it follows profile changes; DstCodepage_Reset returns to this state.
        /// </summary>
        public int DstCodepage { get { return m_pnDstCodepage == null ? CsvTools.GetDefaultCodepage(DstType, DstOutlookLID) : m_pnDstCodepage.Value; }
            set { m_pnDstCodepage = value; } }
        private void DstCodepage_Reset() { m_pnDstCodepage = null; }
        /// <summary>
        /// LoadSrcFile clears this to empty when a different source file is loaded.
        /// </summary>
        public string DstFilename { get; set; }
        public string DstSeparator { get; set; }
        #endregion


        #region Wizards
        //--------------------------------------------------------------------------------
        public int ActiveWizardPage { get; set; }
        /// <summary>
        /// Page of the main wizard; OpenMainWizardAfterClose tests it against the source page.
        /// </summary>
        public EWizardPage eMainWizardPage { get; set; }
        #endregion
    }
    #endregion

}
