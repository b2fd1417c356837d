/*
 * Code-behind for the login dialog. It builds the view model, acts as its password source, and
 * forwards the password box, server text box and closing events that data binding does not cover.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ZallaVo;
using vCardWizard.Resources;

namespace vCardWizard
{
  /// <summary>
  /// Interaction logic for ExchangeLoginWnd.xaml
  /// </summary>
  public partial class ExchangeLoginWnd : Window, IPasswordSource
  {
    readonly ExchangeLoginVM m_vm;
    internal ExchangeLoginVM VM { get { return m_vm; } }
    /// <summary>
    /// Lets the view model read and set the password box, whose password cannot be data bound.
    /// </summary>
    string IPasswordSource.Password { get { return ctlPassword.Password; } set { this.ctlPassword.Password = value; } }

    public ExchangeLoginWnd(Session oSession)
    {
      InitializeComponent();

      ExchangeLoginVM v = new ExchangeLoginVM(oSession, this);
      // Both delegates must be set before the window is shown, because the view model calls them
      // when a login ends or is cancelled.
      v.Close = new Action(Close);
      v.OkAction = OK;
      this.DataContext = (m_vm = v);

      this.ShowInTaskbar = false;
      this.Closing += OnClosing;
      this.ctlPassword.PasswordChanged += ctlPassword_PasswordChanged;
      this.txtServerUrl.TextChanged += txtServerUrl_TextChanged;
    }

    void txtServerUrl_TextChanged(object sender, TextChangedEventArgs e)
    {
      // Only typing in the focused box reaches the view model, passed with false so the box is not
      // rewritten. Changes made by binding while the box is unfocused are ignored.
      if (this.txtServerUrl.IsFocused)
        this.VM.SetServerUrl(this.txtServerUrl.Text, false);
    }

    void ctlPassword_PasswordChanged(object sender, RoutedEventArgs e)
    {
      VM.OnPasswordChanged();
    }

    void OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
    {
      // Lets the view model veto the close while a login is running.
      bool bCancelClose = e.Cancel;
      VM.OnClosing(ref bCancelClose);
      e.Cancel = bCancelClose;
    }

    private void OK()
    {
      // Called as OkAction after a successful login. This close passes OnClosing because the state
      // is then Done.
      this.DialogResult = true;
      this.Close();
    }
  }
}
