/*
 * An enum of item kinds and a delegate for folder-change notifications carrying a folder id and
 * change type.
 */
using System.Windows.Forms;
using Microsoft.Exchange.WebServices.Data;

namespace ZallaVo
{
  enum EItemType
  { 
    Unknown,
    Appointment,
    Contact,
    Journal,
    Mail,
    Note,
    Task,
  }
  internal delegate void OnPersonalFolderChangeHandler( string folderId, ChangeType eChange );
}
