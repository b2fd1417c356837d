using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using WinFormTools;
using Xunit;

namespace vCardWizard.Tests
{
    // shares Application.OpenForms with the ZallaVo dialog tests, so they must not run side by side
    [Collection("ZallaVo")]
    public class WinFormToolsTests
    {
        static bool WaitFor(Func<bool> cond, int ms = 10000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            while (!cond() && DateTime.Now < end) Thread.Sleep(20);
            return cond();
        }

        [Fact]
        public void PleaseWait_Run_ShowsForm_Abort_ClosesItAndEndsThread()
        {
            FormPleaseWaitMT wait = new FormPleaseWaitMT(null, null, "Please wait...");
            wait.Run(IntPtr.Zero, 0);
            Assert.True(WaitFor(() => Application.OpenForms.OfType<FormPleaseWait>().Any(f => f.Visible)));
            Thread.Sleep(300);
            DateTime start = DateTime.Now;
            wait.Abort();
            //  closed by the abort message, not by the forced thread abort after 3 s
            Assert.True(DateTime.Now - start < TimeSpan.FromSeconds(2.5));
            Assert.False(wait.IsRunning);
            Assert.Empty(Application.OpenForms.OfType<FormPleaseWait>());
        }
    }
}
