/*
 * Shows the Exchange OAuth2 sign-in dialog and starts its view model's authentication once the
 * content has first rendered. With a positive delay, the window is first placed far off every
 * screen. A one-shot DispatcherTimer then centres it on its owner or a screen, so a sign-in that
 * finishes before the delay may close the window before it is ever seen. Closing is routed through
 * the view model, which cancels it while authentication is in progress, and the timer is stopped
 * when a close goes ahead.
 */
using System;
using System.Windows.Threading;
using System.ComponentModel;
using System.Windows;
using System.Drawing;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Interop;
using WinForms = System.Windows.Forms;

namespace vCardWizard
{
    public partial class ExchangeOAuth2LoginWnd : Window
    {
        private const string MODULENAME = "ExchangeOAuth2LoginWnd";

        private readonly ExchangeOAuth2LoginVM m_vm;
        private readonly int m_ShowDelayMS;
        private DispatcherTimer m_tmrShowDelayed;



        public bool? Result { get { return m_vm.ResultAsBool; } }

        private bool m_bFirstOnContentRendered = true;


        public ExchangeOAuth2LoginWnd(Window owner, ZallaVo.Session session, int showDelayMS = 500)
        {
            InitializeComponent();

            ExchangeOAuth2LoginVM vm = new ExchangeOAuth2LoginVM(session)
            {
                Close = this.Close
            };
            DataContext = m_vm = vm;


            // Set Window-Position:
            if (owner != null)
                this.Owner = owner;

            // The delay is kept only if it is positive and the off-screen move succeeded.
            // Otherwise it becomes 0 and the normal startup centring below applies.
            m_ShowDelayMS = ((showDelayMS > 0) && MoveToOutOfScreen(this)) ? showDelayMS : 0;
            if (m_ShowDelayMS <= 0)
            {
                if (owner != null)
                    this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                else
                    this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            }
        }


        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);

            if (m_bFirstOnContentRendered)
            {
                m_bFirstOnContentRendered = false;

                // StartAuth is queued on the dispatcher, so this method returns and the delay
                // timer below is started before StartAuth runs.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    m_vm.StartAuth();
                }));

                if (m_ShowDelayMS > 0)
                {
                    m_tmrShowDelayed = new DispatcherTimer();
                    // Milliseconds are converted to ticks; the default 500 ms gives 5,000,000
                    // ticks.
                    m_tmrShowDelayed.Interval = new TimeSpan(m_ShowDelayMS * TimeSpan.TicksPerMillisecond);
                    m_tmrShowDelayed.Tick += OnShowDelayed;
                    m_tmrShowDelayed.Start();
                }
            }
        }

        private void OnShowDelayed(object sender, EventArgs e)
        {
            // Stopping the timer on its first tick makes it a one-shot; the window is centred in
            // either case.
            if ((m_tmrShowDelayed != null) && m_tmrShowDelayed.IsEnabled)
            {
                m_tmrShowDelayed.Stop();
                m_tmrShowDelayed = null;
            }
            CenterWindow(this);
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            m_vm.OnClosing(e);

            if (!e.Cancel)
            {
                // The timer is stopped only when the close goes ahead, so a cancelled close keeps
                // the pending show-delay.
                if ((m_tmrShowDelayed != null) && m_tmrShowDelayed.IsEnabled)
                {
                    m_tmrShowDelayed.Stop();
                    m_tmrShowDelayed = null;
                }
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            m_bFirstOnContentRendered = true;
            m_tmrShowDelayed = null;
        }


        private static bool MoveToOutOfScreen(Window wnd)
        {
            try
            {
                // Takes the smallest X and the smallest Y over all screen origins, so the window
                // lands left of and above every monitor. For example, screens at (0,0) and
                // (-1920,0) give Left -11920 and Top -10000.
                System.Drawing.Point ptmin = WinForms.Screen.PrimaryScreen.Bounds.Location;
                foreach (WinForms.Screen sc in WinForms.Screen.AllScreens)
                {
                    var pt = sc.Bounds.Location;
                    if (ptmin.X > pt.X) ptmin.X = pt.X;
                    if (ptmin.Y > pt.Y) ptmin.Y = pt.Y;
                }

                wnd.WindowStartupLocation = WindowStartupLocation.Manual;
                wnd.Top = ptmin.Y - 10000;
                wnd.Left = ptmin.X - 10000;

                return true;
            }
            catch (Exception err)
            {
                Globals.Log.Error("ExchangeOAuth2LoginWndMoveToOutOfScreen", err);
                return false;
            }
        }

        private static void CenterWindow(Window wnd)
        {
            double w = wnd.Width;
            double h = wnd.Height;

            double x, y, w2, h2;
            if (wnd.Owner == null)
            {
                // Without an owner, the working area of the screen containing point (0,0) is the
                // frame to centre in.
                var sRct = WinForms.Screen.FromPoint(new System.Drawing.Point(0, 0)).WorkingArea;

                x = sRct.X;
                y = sRct.Top;
                w2 = sRct.Width;
                h2 = sRct.Height;
            }
            else
            {
                x = wnd.Owner.Left;
                y = wnd.Owner.Top;
                w2 = wnd.Owner.Width;
                h2 = wnd.Owner.Height;
            }

            wnd.WindowStartupLocation = WindowStartupLocation.Manual;
            // Centres the window within the frame. For example, an owner at (100,50) sized 800x600
            // and a 400x200 window give Left 300 and Top 250.
            wnd.Left = x + (w2 - w) / 2;
            wnd.Top = y + (h2 - h) / 2;
        }
    }

}
