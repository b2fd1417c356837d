/*
 * Reads and writes product options in the registry under one path, either given or built from
 * company and product names. Reads can come from the current user or the local machine hive, while
 * writes always go to the current user. Read failures give the caller's default and write failures
 * are dropped, with both logged when a Log was passed.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using Microsoft.Win32;

namespace JaldaRel.IO
{
  /// <summary>
  /// Options from the configuration file
  /// </summary>
  public class Options
  {
    public String LangID { get; set; }
    public String LangFilename { get; set; } // default language to use

    public Options()
    {
    }

    /// <summary>
    /// Options of a product, kept in the registry under sRegPath (default Software\company\product),
    /// per user (CU) and per machine (LM).
    /// </summary>
    public Options(string sAssemblyLocation, string sCompanyShortName, string sProductShortName, Log log = null, Icon icoMain = null, string sRegPath = null, string sCompanyLongName = null, string sProductLongName = null)
    {
      m_log = log;
      // For example company "Acme" and product "Tool" give Software\Acme\Tool.
      RegPath = !string.IsNullOrEmpty(sRegPath) ? sRegPath : string.Format(@"Software\{0}\{1}", sCompanyShortName, sProductShortName);
      FileVersionInfo vi = string.IsNullOrEmpty(sAssemblyLocation) ? null : FileVersionInfo.GetVersionInfo(sAssemblyLocation);
      // Stays 0 when no assembly location is given.
      ProductMajorMinorAsInt = vi == null ? 0 : vi.ProductMajorPart * 100 + vi.ProductMinorPart;
    }

    /// <summary>
    /// Optional; without it registry errors are silent.
    /// </summary>
    private readonly Log m_log;

    public string RegPath { get; private set; }
    /// <summary>major * 100 + minor of the product version, e.g. 425 for 4.25</summary>
    public int ProductMajorMinorAsInt { get; private set; }
    public bool IsDebug { get { return Log.IsDebug; } }

    /// <summary>
    /// The user's GUID, made and stored on first use.
    /// </summary>
    public string UserGUID
    {
      get
      {
        // A missing, empty or non-string value counts as absent, so a new GUID is made and written
        // back.
        string s = ReadStringOptionCU("UserGUID", string.Empty);
        if (string.IsNullOrEmpty(s))
        {
          s = Guid.NewGuid().ToString();
          WriteStringOptionCU("UserGUID", s);
        }
        return s;
      }
    }

    public int ReadDWORDOptionCU(string sName, int nDefault) { return ReadDWORD(Registry.CurrentUser, sName, nDefault); }
    public int ReadDWORDOptionLM(string sName, int nDefault) { return ReadDWORD(Registry.LocalMachine, sName, nDefault); }
    /// <summary>the user's value, else the machine's value, else the default</summary>
    public int ReadDWORDOptionCULM(string sName, int nDefault) { return ReadDWORD(Registry.CurrentUser, sName, ReadDWORD(Registry.LocalMachine, sName, nDefault)); }
    /// <summary>
    /// Writes only reach the current user hive.
    /// </summary>
    public void WriteDWORDOptionCU(string sName, int nValue) { Write(sName, nValue, RegistryValueKind.DWord); }
    /// <summary>
    /// A value of any other registry type returns the default.
    /// </summary>
    public string ReadStringOptionCU(string sName, string sDefault) { object o = Read(Registry.CurrentUser, sName); return o is string ? (string)o : sDefault; }
    public void WriteStringOptionCU(string sName, string sValue) { Write(sName, sValue ?? string.Empty, RegistryValueKind.String); }

    /// <summary>
    /// Only a DWORD value, boxed as int, is used; a QWORD or string value returns the default.
    /// </summary>
    private int ReadDWORD(RegistryKey root, string sName, int nDefault)
    {
      object o = Read(root, sName);
      return o is int ? (int)o : nDefault;
    }

    /// <summary>
    /// Returns null when the key or the value is missing, or after a logged exception.
    /// </summary>
    private object Read(RegistryKey root, string sName)
    {
      try
      {
        using (RegistryKey key = root.OpenSubKey(RegPath))
          return key == null ? null : key.GetValue(sName);
      }
      catch (Exception e)
      {
        if (m_log != null) m_log.Error("Options.Read", e, sName);
        return null;
      }
    }

    private void Write(string sName, object value, RegistryValueKind kind)
    {
      try
      {
        // Creates the key path if it does not yet exist.
        using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RegPath))
          key.SetValue(sName, value, kind);
      }
      catch (Exception e)
      {
        if (m_log != null) m_log.Error("Options.Write", e, sName);
      }
    }
  }
}
