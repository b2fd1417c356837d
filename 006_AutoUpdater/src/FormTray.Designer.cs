using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Auto_Updater
{
    partial class FormTray
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

        private NotifyIcon ntfIcon;
        private ContextMenuStrip ctxMenuTray;
        private Timer tmrNotification;
        
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormTray));
            ntfIcon = new System.Windows.Forms.NotifyIcon(components);
            ctxMenuTray = new System.Windows.Forms.ContextMenuStrip(components);
            tmrNotification = new System.Windows.Forms.Timer(components);
            SuspendLayout();
            // 
            // ntfIcon
            // 
            ntfIcon.BalloonTipIcon = System.Windows.Forms.ToolTipIcon.Warning;
            ntfIcon.ContextMenuStrip = ctxMenuTray;
            ntfIcon.Icon = Properties.Resources.AutoUpdater;
            ntfIcon.Text = "Auto-Updater";
            ntfIcon.Visible = true;
            ntfIcon.BalloonTipClicked += new System.EventHandler(NtfIconBalloonTipClicked);
            ntfIcon.BalloonTipClosed += new System.EventHandler(NtfIconBalloonTipClosed);
            ntfIcon.BalloonTipShown += new System.EventHandler(NtfIconBalloonTipShown);
            ntfIcon.MouseUp += new System.Windows.Forms.MouseEventHandler(NtfIconMouseUp);
            // 
            // ctxMenuTray
            // 
            ctxMenuTray.Name = "ctxMenuTray";
            ctxMenuTray.Size = new System.Drawing.Size(61, 4);
            // 
            // tmrNotification
            // 
            tmrNotification.Interval = 15000;
            // 
            // FormTray
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(432, 289);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            Icon = Properties.Resources.AutoUpdater;
            Name = "FormTray";
            ShowInTaskbar = false;
            Text = "FormTray";
            Load += new System.EventHandler(FormTrayLoad);
            ResumeLayout(false);
        }

        #endregion
    }
}
