using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using BelviMex.Forms;

namespace BelviMex.Tests
{
    /// <summary>
    /// The gate service stand-in from stubs/, started fresh (without the state it kept) on the
    /// port settings.txt names and stopped on Dispose.
    /// </summary>
    internal sealed class Service : IDisposable
    {
        private Process process;

        public Service()
        {
            File.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GateService.state.xml"));
            ProcessStartInfo start = new ProcessStartInfo("mono", "GateService.exe");
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            start.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
            this.process = Process.Start(start);
            this.process.StandardOutput.ReadLine();
        }

        /// <summary>
        /// Signs in and refreshes the batches through the program's own WaitForm actions, then
        /// returns the stored batch with that ID.
        /// </summary>
        public GateControlBatch SignIn(int batchID)
        {
            Device.SignOut();
            WaitForm signIn = new WaitForm(WaitForm.MyAction.Authenticate, null, false);
            signIn.Username = "gate";
            signIn.Password = "secret";
            signIn.Domain = "demo";
            signIn.ShowDialog();
            HHSettings.Manager.ScanningOrg = 21;
            new WaitForm(WaitForm.MyAction.RefreshBatches, null).ShowDialog();
            return HHSettings.Manager.BatchList.Single(b => b.ID == batchID);
        }

        public void Dispose()
        {
            if (!this.process.HasExited)
            {
                this.process.Kill();
            }
            this.process.WaitForExit();
        }
    }
}
