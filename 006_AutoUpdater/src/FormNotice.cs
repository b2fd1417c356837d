/*
 * Base of the notice dialogs FormUpdate and FormUpgrade: a fixed dialog in the middle of the
 * screen, sized to its content, whose main button opens the product's link and returns OK.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;
using MainData.Classes;

namespace Auto_Updater
{
    public class FormNotice : Form
    {
        private readonly NotifyObject notify;

        protected FormNotice(NotifyObject notify, string title)
        {
            this.notify = notify;
            Text = title;
            Icon = Properties.Resources.AutoUpdater;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
        }

        /// <summary> Opens the product's link and closes the dialog with OK. </summary>
        protected void BtnOpenLinkClick(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(notify.Link))
            {
                try
                {
                    Process.Start(notify.Link);
                }
                catch (Win32Exception)
                {
                    // No handler for links on this machine (no browser); the choice still counts.
                }
            }
            DialogResult = DialogResult.OK;
        }
    }
}
