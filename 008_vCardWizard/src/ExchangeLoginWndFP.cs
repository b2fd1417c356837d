/*
 * Code-behind for the forgot-password dialog. It wires the view model's Close to the window and
 * sets the view model as the data context.
 */
using System.Windows;

namespace vCardWizard
{
  /// <summary>
  /// Interaction logic for ExchangeLoginWndFP.xaml
  /// </summary>
  public partial class ExchangeLoginWndFP : Window
  {
    readonly ExchangeLoginVMFP m_vm;

    public ExchangeLoginWndFP()
    {
      InitializeComponent();

      ExchangeLoginVMFP v = new ExchangeLoginVMFP();
      // The view model's close command calls this delegate.
      v.Close = new System.Action(Close);
      this.DataContext = (m_vm = v);

      this.ShowInTaskbar = false;
    }
  }
}
