/*
 * Shows the paid-edition limits dialog, with its content driven by a ProLimitsVM data context.
 */
using System;
using System.Windows;
using System.Windows.Controls;
namespace vCardWizard
{
// ===================================================================================================================
public partial class ProLimitsWnd : Window
{
/// <summary>
/// The view model gets bLinkII and a delegate bound to this window's Close, which lets it close the
/// dialog. The window stays out of the taskbar.
/// </summary>
public ProLimitsWnd(bool bLinkII = false)
{ InitializeComponent(); DataContext = new ProLimitsVM(bLinkII) { Close = new Action(Close) }; ShowInTaskbar = false; }
// -------------------------------------------------------------------------------------------------------------------
void OK() { DialogResult = true; Close(); }
// ===================================================================================================================
} // end of class ProLimitsWnd
// ===================================================================================================================
} // end of namespace vCardWizard
// ===================================================================================================================
