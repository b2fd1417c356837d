// Shows the please-wait window over a form for two seconds, then aborts it and closes.
using System;
using System.Windows.Forms;
using WinFormTools;

static class Program
{
    [STAThread]
    static void Main()
    {
        Form main = new Form { Text = "WinFormTools example" };
        FormPleaseWaitMT wait = new FormPleaseWaitMT(null, null, "Please wait...");
        Timer timer = new Timer { Interval = 2000 };
        timer.Tick += (s, e) => { timer.Stop(); wait.Abort(); Console.WriteLine("aborted, running: " + wait.IsRunning); main.Close(); };
        main.Shown += (s, e) => { wait.Run(main.Handle, 0); timer.Start(); };
        Application.Run(main);
    }
}
