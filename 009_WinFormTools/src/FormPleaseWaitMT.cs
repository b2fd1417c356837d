using System;
using System.Windows.Forms;
using System.Threading;
using System.Drawing;

namespace WinFormTools
{
    public class FormPleaseWaitMT
    {
        const string MODULENAME = "FormPleaseWaitMT";
        Thread      m_thread;
        ThreadData  m_data;
        Icon        m_icon16;
        Icon        m_icon32;
        string      m_pleaseWait;

        public FormPleaseWaitMT(Icon icon16, Icon icon32, string pleaseWait)
        {
            this.m_icon16 = icon16;
            this.m_icon32 = icon32;
            this.m_pleaseWait = pleaseWait;
        }

        class ThreadData
        {
            public int      showDelay;
            public bool     IsAborting;
            public IntPtr   hwndCenterOn;   // the HWND that we're centering (or zero)
            public Form     frmCenterOn;    // the form we're centering upon the fist time
            public IntPtr   hwnd;           // the HWND that we're passing back for later use
            public Icon     icon16;         // 16x16 icon for the diaog
            public Icon     icon32;         // 32x32 icon for the dialog
            public string   pleaseWait;
            public ThreadData(Form frmCenterOn, IntPtr hwndCenterOn, int showDelay, Icon icon16, Icon icon32, string pleaseWait)
            {
                this.showDelay = showDelay;
                this.hwndCenterOn = hwndCenterOn;
                this.frmCenterOn = frmCenterOn;
                this.hwnd = IntPtr.Zero;    // Will be set later
                this.IsAborting = false;
                this.icon16 = icon16;
                this.icon32 = icon32;
                this.pleaseWait = pleaseWait;
            }
        }

        public bool IsRunning { get { return m_thread != null && m_thread.IsAlive; } }

        /// <summary> Abort the wait form </summary>
        public void Abort()
        {
            if (!this.IsRunning) return;

            lock (this.m_data)
            {
                this.m_data.IsAborting = true;
                if (m_data.hwnd != IntPtr.Zero)
                    WinApi.PostMessage(m_data.hwnd, (uint)FormPleaseWait.WM_ABORT, IntPtr.Zero, IntPtr.Zero);
            }

            this.m_thread.Join(3000);
            if (this.m_thread.IsAlive)
                this.m_thread.Abort();
        }

        /// <summary> Show the wait form </summary>
        /// <param name="hwndCenterOn">Window that hwnd (if any) we will center when the form is first shown</param>
        public void Run(IntPtr hwndCenterOn, int showDelay = 500)
        {
            if (this.IsRunning) throw new Exception("Already running");

            this.m_thread = new Thread(ThreadProc);
            this.m_thread.Start(this.m_data = new ThreadData
                (null, hwndCenterOn, showDelay, this.m_icon16, this.m_icon32, this.m_pleaseWait));
        }


        /// <summary> Actually launch the form and wait till it closes</summary>
        static void ThreadProc(object data_)
        {
            try
            {
                ThreadData data = (ThreadData)data_;

                {
                    // If Abort is called within the show delay, we'll just close immediately w/o
                    // showing the form so that The UI doesn't appear to flash for fast actions.
                    DateTime quit = DateTime.Now + TimeSpan.FromMilliseconds(data.showDelay);
                    do { Thread.Sleep(1); if (data.IsAborting) return; }
                    while (DateTime.Now < quit);
                }

                FormPleaseWait frmWait = new FormPleaseWait(data.hwndCenterOn, data.icon16, data.icon32, data.pleaseWait);
                if (data.frmCenterOn != null)
                    frmWait.Owner = data.frmCenterOn;

                frmWait.Tag = data;
                frmWait.Load += ThreadProc_OnFormLoad;
                frmWait.CanClose = false;
                frmWait.ShowDialog();

                lock (data)
                    data.hwnd = IntPtr.Zero;
            }
            catch (Exception)
            {

            }
        }
        static void ThreadProc_OnFormLoad(object sender, EventArgs ea)
        {
            try
            {
                FormPleaseWait frmWait = (FormPleaseWait)sender;
                ThreadData data = (ThreadData)frmWait.Tag;
                frmWait.ShowInTaskbar = true;

                lock (data)
                    if (!data.IsAborting)
                        data.hwnd = frmWait.Handle;
                    else
                        frmWait.CloseForce();
            }
            catch (Exception)
            {
            }
        }

    }
}
