/*
 * Holds the catalogue of CSV profiles offered for selection: fixed virtual choices, predefined
 * export profiles, one Outlook profile per configured locale, and user profiles loaded from
 * *.csvProfile files. The constructor builds two combined lists, m_lstAll with everything and
 * m_lstAllNoLID without the per-locale Outlook profiles. Both lists end with the sorted user
 * profiles, so AddUser and ReplaceUser rebuild only that tail. A display-name collection is built
 * lazily from m_lstAll and dropped on every user change, after which OnListChanged fires.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.IO;

using CardConverter4Team;

namespace vCardWizard.CsvMapping
{
  internal class CsvProfiles
  {
    private const string MODULENAME = "CsvProfiles";

    // ****************************************
    // *** Events, Enums and Constants
    // ****************************************
    public event Action OnListChanged;

    // ****************************************
    // *** Fields, Properties and Indexers
    // ****************************************    
        
    /// <summary> All predefined system profiles </summary>    
    public CsvProfileVirtual ToSelf { get; private set; }
    public CsvProfileVirtual ToCustom { get; private set; }
    /// <summary> Wizard option whilst user is about to create a new profile. Must be here just to have an interface. </summary>
    public CsvProfileVirtual ToNew { get; private set; }

    /// <summary> Predefined Outlook profile with default locale </summary>
    public CsvProfileTo ToOutlook { get; private set; }

    /// <summary> Predefined Outlook profile with all locales </summary>
    private List<CsvProfileBase> m_lstToOutlookL;
    /// <summary>
    /// A direct index and cast throw when i is out of range; the SafeGet variant returns null
    /// instead.
    /// </summary>
    public CsvProfileTo ToOutlookLID(int i) { return (CsvProfileTo)m_lstToOutlookL[i]; }
    public CsvProfileBase ToOutlookLID_SafeGet(int i) { return (i < 0 || i >= m_lstToOutlookL.Count) ? null : m_lstToOutlookL[i]; }
    public int ToOutlookLID_Count { get { return m_lstToOutlookL.Count; } }
    /// <summary>
    /// Searches with ==, returning the first match or -1.
    /// </summary>
    public int ToOutlookLID_FindIndex(CsvProfileBase p) { return lst_FindIndex(m_lstToOutlookL, p); }
    
    public CsvProfileTo ToOutlook365 { get; private set; }
    public CsvProfileTo ToNokia { get; private set; }
    public CsvProfileTo ToGoogle { get; private set; }

    /// <summary> User-defined profiles </summary>
    private List<CsvProfileBase> m_lstUser;
    /// <summary>
    /// The cast holds because only CsvProfileUser instances are ever put into m_lstUser.
    /// </summary>
    public CsvProfileUser User(int i) { return (CsvProfileUser)m_lstUser[i]; }
    public int User_Count { get { return m_lstUser.Count; } }        

    /// <summary> All profiles, where is user and as for user, and to-profiles and as for all loacles </summary>
    private List<CsvProfileBase> m_lstAll;
    public CsvProfileBase All(int i) { return m_lstAll[i]; }    
    public int All_Count { get { return m_lstAll.Count; } }        

    /// <summary> Same as m_lstAll but to-profile w/o locale </summary>
    private List<CsvProfileBase> m_lstAllNoLID;
    public CsvProfileBase AllNoLID(int i) { return m_lstAllNoLID[i]; }    
    public CsvProfileBase AllNoLID_SafeGet(int i) { return (i < 0 || i >= m_lstAllNoLID.Count) ? null : m_lstAllNoLID[i]; }
    public int AllNoLID_Count { get { return m_lstAllNoLID.Count; } }    
    public int AllNoLID_FindIndex(CsvProfileBase p) { return lst_FindIndex(m_lstAllNoLID, p); }

    // ****************************************
    // *** Constructor, destructor, init and reset
    // ****************************************
    public CsvProfiles()
    {
      ToSelf = new CsvProfileVirtual(ECsvProfileVirtual.ToSelf);
      ToCustom = new CsvProfileVirtual(ECsvProfileVirtual.ToCustom);
      ToNew = new CsvProfileVirtual(ECsvProfileVirtual.ToNew);      
      ToOutlook = new CsvProfileTo(ECsvType.OutlookLoc);
      ToOutlook365 = new CsvProfileTo(ECsvType.Outlook365Loc);
      ToNokia = new CsvProfileTo(ECsvType.Nokia);
      ToGoogle = new CsvProfileTo(ECsvType.Google);      
      m_lstToOutlookL = new List<CsvProfileBase>();
      // A locale whose header set can't load makes CsvProfileTo throw, and that locale is logged
      // and skipped. Index i here therefore need not match index i in Globals.CsvLocales.
      for (int i = 0; i < Globals.CsvLocales.Count; i++)
      {
        try { m_lstToOutlookL.Add(new CsvProfileTo(ECsvType.OutlookLoc, Globals.CsvLocales[i])); }
        catch (Exception e)
        {
          Globals.Log.Error("CsvProfiles.CsvProfiles", e, "OutlookLocale");
        }
      }
      m_lstUser = new List<CsvProfileBase>();
      LoadUserProfiles();

      // CAREFULLY sync me with AddUser and ReplaceUser
      m_lstAll = new List<CsvProfileBase>();            
      m_lstAllNoLID = new List<CsvProfileBase>();
      // ToSelf appears only in debug mode, which shifts every later index in both combined lists
      // by one.
      if (Globals.Options.IsDebug) m_lstAll.Add(ToSelf);
      m_lstAll.Add(ToNew);
      m_lstAll.Add(ToCustom);      
      m_lstAll.Add(ToOutlook);
      m_lstAll.Add(ToOutlook365);
      m_lstAll.Add(ToNokia);
      m_lstAll.Add(ToGoogle);
      // The copy is taken before the locale profiles are appended, which is what keeps them out of
      // m_lstAllNoLID. For example, outside debug mode with 3 loaded locales and 2 user profiles,
      // m_lstAll has 6+3+2=11 entries and m_lstAllNoLID has 6+2=8.
      m_lstAllNoLID.AddRange(m_lstAll);
      m_lstAll.AddRange(m_lstToOutlookL);
      // User profiles must stay last in both lists; AddUser and ReplaceUser strip and re-append
      // them on that assumption.
      m_lstAll.AddRange(m_lstUser);
      m_lstAllNoLID.AddRange(m_lstUser);
    }

    // ****************************************
    // *** Load, save
    // ****************************************

    /// <summary> Load user profiles into this list </summary>
    private void LoadUserProfiles()
    {
      m_lstUser.Clear();
      try
      {
        string sDir = CsvProfileUser.GetDefaultDirectory(false);
        if (Directory.Exists(sDir))
        {
          string[] sFiles = Directory.GetFiles(sDir, "*.csvProfile");
          // i holds the file count and ii is the index; a null result is treated as zero files.
          for (int i = sFiles == null ? 0 : sFiles.Length, ii = 0; ii < i; ii++)
          {
            string sPath = sFiles[ii];
            string sFilename = Path.GetFileName(sPath);
            CsvProfileUser oProfile = new CsvProfileUser();
            CsvProfileUser.ELoadResult eLoad = oProfile.Load(sPath);
            // A profile that fails to load is logged with its result and file name and then left
            // out, so the remaining files still load.
            if (eLoad == CsvProfileUser.ELoadResult.OK)
            { m_lstUser.Add(oProfile); }
            else { Globals.Log.ErrorFormat("CsvProfiles.LoadUserProfiles", 0, "Cant load user profile, result = {0}, filename = {1}", eLoad.ToString(), sFilename);}
          }

          if (m_lstUser.Count > 1) m_lstUser.Sort(CmpUserByDisplayname);
        }
      }
      catch (Exception e)
      {
        // An exception here keeps any profiles already added before it, unsorted, and the
        // constructor carries on.
        Globals.Log.Error("CsvProfiles.LoadUserProfiles", e, "Load user profiles");
      }
    }

    // ****************************************
    // *** Custom methods
    // ****************************************

    private static int lst_FindIndex(List<CsvProfileBase> lst, CsvProfileBase profile)
    {
      for (int i = 0; i < lst.Count; i++)
      { if (lst[i] == profile) return i; }
      return -1;
    }

    public int User_FindIndex(string sFilename)
    {
      for (int i = 0; i < m_lstUser.Count; i++)
      { if (string.Compare(((CsvProfileUser)m_lstUser[i]).Filename, sFilename, true) == 0) { return i; } }
      return -1;
    }

    public CsvProfileTo FindByLID(string sLID)
    {
      for (int i = 0; i < m_lstAll.Count; i++)
      {
        CsvProfileTo oPT = m_lstAll[i] as CsvProfileTo;
        // Only To-profiles with a non-empty locale LID can match, so the locale-free ToOutlook,
        // ToOutlook365, ToNokia and ToGoogle never do. The LID comparison ignores case.
        if (oPT != null && oPT.Locale != null && !string.IsNullOrEmpty(oPT.Locale.LID) && string.Compare(oPT.Locale.LID, sLID, true) == 0) return oPT;
      }
      return null;
    }

    /// <summary> Add and sort (new user profile to alpha position) </summary>
    public void AddUser(CsvProfileUser profile)
    {
      // Null is rejected before any list is touched, so the lists stay in sync.
      if (profile == null) { throw new ArgumentNullException(); }
      m_lstUser.Add(profile);
      // Sorting moves the new profile to its alphabetical position; callers can locate it
      // afterwards with User_FindIndex.
      if (m_lstUser.Count > 1) m_lstUser.Sort(CmpUserByDisplayname);
      
      // CAREFULLY sync me with constructor and ReplaceUser
      for (int i = m_lstAll.Count - 1; i >= 0; i--) {
        // The loop walks backwards so that RemoveAt doesn't skip the element that shifts into the
        // freed slot.
        if (m_lstAll[i].eCsvProfile == ECsvProfile.User) m_lstAll.RemoveAt(i); }
      m_lstAll.AddRange(m_lstUser);
      for (int i = m_lstAllNoLID.Count - 1; i >= 0; i--) {
        if (m_lstAllNoLID[i].eCsvProfile == ECsvProfile.User) m_lstAllNoLID.RemoveAt(i); }
      m_lstAllNoLID.AddRange(m_lstUser);
      // The cached names would otherwise miss the new profile.
      m_colDisplayNamesNoLID = null; // Recreated on demand

      // Listeners are called only after both combined lists and the cache are consistent again.
      if (OnListChanged != null) { OnListChanged(); }
    }

    public void ReplaceUser(int iUser, CsvProfileUser profile)
    {
      if (profile == null) { throw new ArgumentNullException(); }
      // An out-of-range iUser throws here before anything else changes. After the sort, the
      // replacement may sit at a different index than iUser.
      m_lstUser[iUser] = profile;
      if (m_lstUser.Count > 1) m_lstUser.Sort(CmpUserByDisplayname);
      
      // CAREFULLY sync me with constructor and AddUSer
      for (int i = m_lstAll.Count - 1; i >= 0; i--) {
        if (m_lstAll[i].eCsvProfile == ECsvProfile.User) m_lstAll.RemoveAt(i); }
      m_lstAll.AddRange(m_lstUser);
      for (int i = m_lstAllNoLID.Count - 1; i >= 0; i--) {
        if (m_lstAllNoLID[i].eCsvProfile == ECsvProfile.User) m_lstAllNoLID.RemoveAt(i); }
      m_lstAllNoLID.AddRange(m_lstUser);
      m_colDisplayNamesNoLID = null; // Recreated on demand

      if (OnListChanged != null) { OnListChanged(); }
    }
    
    private static int CmpUserByDisplayname(CsvProfileBase x, CsvProfileBase y)
    {      
      // Null names sort as empty. The culture-sensitive compare ignores case, so "abc" and "ABC"
      // compare equal.
      return string.Compare(x.DisplayName ?? string.Empty, y.DisplayName ?? string.Empty, true);
    }

    /// <summary> List of profile displaynames directly usable in toolbox </summary>
    private ObservableCollection<string> m_colDisplayNamesNoLID;
    public ObservableCollection<string> GetDisplayNamesNoLID()
    {
      // The filter keeps every profile except locale-bound To-profiles. It walks m_lstAll, so the
      // names come out in the same order as m_lstAllNoLID, and a name's index equals its AllNoLID
      // index.
      if (m_colDisplayNamesNoLID == null)
      {
        m_colDisplayNamesNoLID = new ObservableCollection<string>();
        foreach (CsvProfileBase pr in m_lstAll)
        {
          if (pr.eCsvProfile != ECsvProfile.To || ((CsvProfileTo)pr).Locale == null) m_colDisplayNamesNoLID.Add(pr.DisplayName);
        }
      }
      // The same instance is returned until a user change clears it; a caller still holding the
      // old collection won't see the rebuilt one.
      return m_colDisplayNamesNoLID;
    }
  }
}
