using System;
using System.Drawing;
using System.Windows.Forms;

namespace WinFormTools
{
    /// <summary> Borderless "please wait" window with a spinner, closed by CloseForce or the abort message </summary>
    public class FormPleaseWait : Form
    {
        internal const int WM_ABORT = 0x0400 + 100;
        readonly IntPtr m_hwndCenterOn;
        readonly FormPleaseWaitRender m_render;
        readonly Timer m_timer;

        public bool CanClose { get; set; }

        public FormPleaseWait(IntPtr hwndCenterOn, Icon icon16, Icon icon32, string pleaseWait)
        {
            SizeF dpiF = WinApi.PrimaryDPIScaleFactor;
            m_hwndCenterOn = hwndCenterOn;
            CanClose = true;
            Text = pleaseWait;
            Icon = icon32 ?? icon16;
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            DoubleBuffered = true;
            ClientSize = new Size(WinApi.ScaleY(220, dpiF), WinApi.ScaleY(90, dpiF));
            m_render = new FormPleaseWaitRender(pleaseWait, ClientRectangle, Font);
            m_timer = new Timer { Interval = 100 };
            m_timer.Tick += (s, e) => { m_render.IncFrame(); Invalidate(); };
        }

        protected override void OnLoad(EventArgs e)
        {
            Control owner = m_hwndCenterOn != IntPtr.Zero ? Control.FromHandle(m_hwndCenterOn) : null;
            if (owner != null)
            {
                Rectangle rc = owner.RectangleToScreen(owner.ClientRectangle);
                StartPosition = FormStartPosition.Manual;
                Location = new Point(rc.Left + (rc.Width - Width) / 2, rc.Top + (rc.Height - Height) / 2);
            }
            base.OnLoad(e);
            m_timer.Start();
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            if (m_render != null)
                m_render.ClientRect = ClientRectangle;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            m_render.Draw(e.Graphics);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            e.Cancel = !CanClose;
            base.OnFormClosing(e);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            m_timer.Stop();
            base.OnFormClosed(e);
        }

        /// <summary> Closes the form even when CanClose is false </summary>
        public void CloseForce()
        {
            CanClose = true;
            Close();
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_ABORT)
            {
                CloseForce();
                return;
            }
            base.WndProc(ref m);
        }
    }
}
