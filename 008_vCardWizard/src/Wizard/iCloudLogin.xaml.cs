/*
 * Code-behind for a login window that only loads its XAML layout.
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
  }
}
