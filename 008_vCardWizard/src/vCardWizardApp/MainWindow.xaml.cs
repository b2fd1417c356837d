using Microsoft.Win32;
using PickFolder4Team;
using Redemption;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using vCardWizardApp.Interfaces;
using vCardWizardApp.vCardExport.Main;
using WinFormTools;

using JaldaRelLicense.Distribution.Common;
using JaldaRelLicense.Wpf;
using JaldaRelLicense.Wpf.Controls.LicenseActivation;
using vCardWizardApp.Licensing;
using Team.MVVM.Web;

namespace vCardWizardApp
{
    public partial class MainWindow : Window, vCardStdAttachments4Team.Wizard.IWizardCallBacks
    {  
       
    }
}
