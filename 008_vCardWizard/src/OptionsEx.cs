/*
 * Keeps the wizard's per-user settings on top of Options. These are usage counters per service and
 * direction, on/off flags, a generated GUID, a version string decoded from a stored number, and
 * two values that fall back from the CU read methods to the LM read methods and then to a built-in
 * default. The counters and the max-stores value are cached after their first read, while the
 * flags read storage every time. Every setter writes only through the CU methods.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using JaldaRel.IO;
namespace vCardWizard
{
// ===================================================================================================================
class OptionsEx : Options
{
// ===================================================================================================================
public class UsageCount {
/// <summary>
/// After the first read of a service, its count is served from here. Values written to storage by
/// other means are then not seen.
/// </summary>
Dictionary<EWizardService, int> m_mapCache;
public UsageCount(OptionsEx parent, bool bSrc) { m_parent = parent; m_bSrc = bSrc; m_mapCache = new Dictionary<EWizardService, int>(); }
OptionsEx  m_parent;
bool       m_bSrc;
/// <summary>
/// Example: on the source side, service X is stored under "UsageSrcCount[X]"; on the destination
/// side, under "UsageDstCount[X]".
/// </summary>
string RegName(EWizardService eService) { return string.Format("Usage{0}Count[{1}]", m_bSrc ? "Src" : "Dst", eService.ToString()); }
public int this[EWizardService eService] { get {
        // On a cache miss, reads the stored count with a default of 0, raises a negative value to
        // 0 and caches the result. A missing or negative entry therefore counts as 0.
        int value = 0; if(!m_mapCache.TryGetValue(eService, out value)) { value = m_parent.ReadDWORDOptionCU(RegName(eService), 0); if (value < 0) { value = 0; } m_mapCache[eService] = value; }
        return value;
    } set { m_mapCache[eService] = value; m_parent.WriteDWORDOptionCU(RegName(eService), value); } }
/// <summary>
/// Reads the count, adds one and writes it back through the setter, which updates the cache and
/// storage together.
/// </summary>
public void Increment(EWizardService eService) { this[eService] = this[eService] + 1; }
}
// -------------------------------------------------------------------------------------------------------------------
UsageCount m_usageSrcCount;
/// <summary>
/// One counter per direction, created in the constructor with bSrc true for source and false for
/// destination, so their stored names never collide.
/// </summary>
UsageCount m_usageDstCount;
public UsageCount UsageSrcCount => m_usageSrcCount;
public UsageCount UsageDstCount => m_usageDstCount;
// -------------------------------------------------------------------------------------------------------------------
public bool CsvMapping_ShowDemo { get { return ReadDWORDOptionCULM("CsvMapping_ShowDemo", 1) != 0; } set { WriteDWORDOptionCU("CsvMapping_ShowDemo", value ? 1 : 0); } }
public bool FinishRemapWnd_DontShowAgain  { get { return ReadDWORDOptionCULM("FinishRemapWnd_DontShowAgain", 0) != 0; } set { WriteDWORDOptionCU("FinishRemapWnd_DontShowAgain", value ? 1 : 0); } }
public bool CsvMapping_HideEmpties        { get { return ReadDWORDOptionCULM("CsvMapping_HideEmpties"       , 1) != 0; } set { WriteDWORDOptionCU("CsvMapping_HideEmpties"       , value ? 1 : 0); } }
public bool CardEditor_HideEmpties        { get { return ReadDWORDOptionCULM("CardEditor_HideEmpties"       , 1) != 0; } set { WriteDWORDOptionCU("CardEditor_HideEmpties"       , value ? 1 : 0); } }
// -------------------------------------------------------------------------------------------------------------------
public string GUID { get { return ReadStringOptionCU("GUID", string.Empty); } }
public string GUID_Recreate()
{
string sNew = System.Guid.NewGuid().ToString(); WriteStringOptionCU("GUID", sNew);
return sNew;
}
public string Dat3Version { get {
try {
string sDat3Value = ReadStringOptionCU("dat[3]", string.Empty);
int    nDat3Value = 0; int nMaj=0, nMin=0, nRev=0;
if(string.IsNullOrEmpty(sDat3Value                 )) { return null; }
if(!int.TryParse(sDat3Value, out nDat3Value        )) { return null; }
// After the fixed offset is subtracted, a missing, non-numeric or non-positive value gives null,
// as does any exception.
nDat3Value -= 1094324810; if(nDat3Value <= 0) { return null; }
// Example: a remainder of 1020345 gives nMaj 1, leaving 20345; nMin 2, leaving 345; so
// "1.02.0345". nMin stays below 100, so it always pads to two digits.
nMaj = nDat3Value / 1000000; nDat3Value -= nMaj * 1000000;
nMin = nDat3Value /   10000; nDat3Value -= nMin *   10000;
nRev = nDat3Value;
return string.Format("{0}.{1}.{2}", nMaj, nMin.ToString("00"), nRev.ToString("0000"));
} catch { return null; }
} }
// -------------------------------------------------------------------------------------------------------------------
public bool PostEvents2GoogleAnalytics { get { return ReadDWORDOptionCU("PostEvents2GoogleAnalytics", 1) != 0; } set { WriteDWORDOptionCU("PostEvents2GoogleAnalytics", value ? 1 : 0); } }
public bool GoogleLogin_UseExternalBrowser {
get { string RegKEY = GOOGLE_LOGIN_USEEXTERNALBROWSER; string RegKEY_V = GOOGLE_LOGIN_USEEXTERNALBROWSER_V;
// int.MaxValue marks a missing value. A stored flag whose version stamp is 425 or less is treated
// as stale, and the LM values are tried instead.
int n = ReadDWORDOptionCU(RegKEY, int.MaxValue); int nV = ReadDWORDOptionCU(RegKEY_V, 0);
if(n==int.MaxValue || nV<=425) { n = ReadDWORDOptionLM(RegKEY, int.MaxValue); nV = ReadDWORDOptionLM(RegKEY_V, 0);
// If the LM values are also missing or stale, the default is true. The result is written back
// through the setter, which stamps ProductMajorMinorAsInt. Later reads stop at the CU values only
// when that stamp exceeds 425.
if(n==int.MaxValue || nV<=425) { n = 1; } GoogleLogin_UseExternalBrowser = (n!=0); }
return n!=0; }
set { string RegKEY = GOOGLE_LOGIN_USEEXTERNALBROWSER; string RegKEY_V = GOOGLE_LOGIN_USEEXTERNALBROWSER_V;
WriteDWORDOptionCU(RegKEY, value ? 1 : 0); WriteDWORDOptionCU(RegKEY_V, ProductMajorMinorAsInt); } }
public bool Import_SkipIdenticals         { get { return ReadDWORDOptionCULM(IMPORT_SKIPIDENTICALS, 0) != 0; } set { WriteDWORDOptionCU(IMPORT_SKIPIDENTICALS, value ? 1 : 0); } }
public int  SessionEnsureInitMaxStores {
// -1 means not yet loaded. A negative stored value is also treated as absent, while a stored 0 is
// accepted.
get { if(SessionEnsureInitMaxStores_nCachedValue < 0) {
      SessionEnsureInitMaxStores_nCachedValue = ReadDWORDOptionCU(SessionEnsureInitMaxStores_RegName, -1);
      if(SessionEnsureInitMaxStores_nCachedValue < 0) {
      SessionEnsureInitMaxStores_nCachedValue = ReadDWORDOptionLM(SessionEnsureInitMaxStores_RegName, -1);
      if(SessionEnsureInitMaxStores_nCachedValue < 0) {
      SessionEnsureInitMaxStores_nCachedValue = SessionEnsureInitMaxStores_DefaultValue;
      // Stores the default of 3 for the current user through the setter, which also keeps the
      // cache at 3.
      SessionEnsureInitMaxStores              = SessionEnsureInitMaxStores_nCachedValue;
    } } }
    return SessionEnsureInitMaxStores_nCachedValue; }
// Negative input is stored as 0, so after any set the cache never returns to the -1 "not loaded"
// state.
set { SessionEnsureInitMaxStores_nCachedValue = value >= 0 ? value : 0; WriteDWORDOptionCU(SessionEnsureInitMaxStores_RegName, SessionEnsureInitMaxStores_nCachedValue); } }
const  string       SessionEnsureInitMaxStores_RegName          = "RDOSession.EnsureInitialized.MaxStores";
const  int          SessionEnsureInitMaxStores_DefaultValue     = 3;
// Google Login        
const  string   GOOGLE_LOGIN_USEEXTERNALBROWSER   = "Google.Login.UseExternalBrowser"  ;
const  string   GOOGLE_LOGIN_USEEXTERNALBROWSER_V = "Google.Login.UseExternalBrowser_" ;
const  string   IMPORT_SKIPIDENTICALS = "Import.SkipIdenticals";
int    SessionEnsureInitMaxStores_nCachedValue = -1;
// ===================================================================================================================
public OptionsEx(string sAssemblyLocation, string sCompanyShortName, string sProductShortName, Log log=null, Icon icoMain=null, string sRegPath=null, string sCompanyLongName=null, string sProductLongName = null) : base(sAssemblyLocation, sCompanyShortName, sProductShortName, log, icoMain, sRegPath, sCompanyLongName, sProductLongName)
{ m_usageSrcCount = new UsageCount(this, true); m_usageDstCount = new UsageCount(this, false); }
// ===================================================================================================================
} // end of class OptionsEx
// ===================================================================================================================
} // end of namespace vCardWizard
// ===================================================================================================================
