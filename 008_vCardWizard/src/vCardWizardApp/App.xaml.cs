using System.Windows;
using JaldaRelLicense;
using JaldaRelLicense.Wpf.Controls.LicenseActivation;
using vCardWizardApp.Licensing;

namespace vCardWizardApp
{
    /// <summary>
    /// Логика взаимодействия для App.xaml
    /// </summary>
    public partial class App : Application
    {
    }
}
