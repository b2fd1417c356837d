/*
 * Bit flags for a folder picker: the lowest byte holds Allow flags per item kind, the next byte
 * the matching Restrict flags, and higher bits the selection and button options. Two preset
 * combinations serve contact export and import.
 */
using System;
using Microsoft.Exchange.WebServices.Data;

namespace ZallaVo
{
  [Flags]
  public enum EPickFolderFlags : int
  {
    AllowMails = 0x00001,
    AllowAppointments = 0x00002,
    AllowContacts = 0x00004,
    AllowTasks = 0x00008,
    AllowJournals = 0x00010,
    AllowNotes = 0x00020,
    AllowPosts = 0x00040,
    AllowDistLists = 0x00080,
    /// <summary>
    /// Equals 0xFF.
    /// </summary>
    AllowAll = AllowMails | AllowAppointments | AllowContacts | AllowTasks | AllowJournals | AllowNotes | AllowPosts | AllowDistLists,

    RestrictMails = 0x00100,
    RestrictAppointments = 0x00200,
    RestrictContacts = 0x00400,
    RestrictTasks = 0x00800,
    RestrictJournals = 0x01000,
    RestrictNotes = 0x02000,
    RestrictPosts = 0x04000,
    RestrictDistLists = 0x08000,
    /// <summary>
    /// Equals 0xFF00.
    /// </summary>
    RestrictAll = RestrictMails | RestrictAppointments | RestrictContacts | RestrictTasks | RestrictJournals | RestrictNotes | RestrictPosts | RestrictDistLists,

    MultiSelect = 0x10000,
    ShowNewButton = 0x80000,
    ShowRefreshButton = 0x100000,

    ShowHiddenFolders = 0x1000000,

    /// <summary>
    /// Equals 0x110404.
    /// </summary>
    DefaultContactsExport = AllowContacts | RestrictContacts | MultiSelect | ShowRefreshButton,
    /// <summary>
    /// Equals 0x180404; same as export but with the new button instead of multi-select.
    /// </summary>
    DefaultContactsImport = AllowContacts | RestrictContacts | ShowNewButton | ShowRefreshButton,
  };
}
