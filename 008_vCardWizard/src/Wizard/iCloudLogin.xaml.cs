/*
 * Code-behind for the iCloud sign-in window: the account (LoginName) and its password
 * (ctlPassword); OK closes it with a true result once both are filled in.
 */
using System.Windows;

namespace vCardWizard.Wizard
{
  /// <summary>
  /// Interaction logic for CloudLoginWnd.xaml
  /// </summary>
  public partial class iCloudLogin : Window
  {
    public iCloudLogin()
    {
      InitializeComponent();
    }

    private void OnOK(object sender, RoutedEventArgs e)
    {
      if (LoginName.Text.Trim().Length == 0 || ctlPassword.Password.Length == 0)
        return;
      DialogResult = true;
    }
  }
}
