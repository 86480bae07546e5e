/*
 * Runs sign-in, batch refresh, live scans, uploads, downloads and statistics against
 * GateService.exe, which each test starts fresh in a Service and stops at the end. Forms are
 * driven as in the device tests: fields are set by reflection, private handlers are called through
 * Modal, and each window an action opens is handed to an answer. WaitForms close themselves when
 * their work ends, so answers return false for them and act only on the windows that follow. The
 * last test reruns itself inside new namespaces.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using BelviMex.Forms;
using Xunit;

namespace BelviMex.Tests
{
    /// <summary>
    /// The jobs that talk to the gate service, with the stand-in from stubs/ running.
    /// </summary>
    public class ServiceJobsTests
    {
        /// <summary>
        /// The fields are filled before the click, and only the click runs inside Modal.Run, so the
        /// returned list names just the windows that submitting opens, in the order they appeared.
        /// </summary>
        private static List<string> SubmitSignIn(string username, string password, string domain, Func<Form, bool> answer)
        {
            SignIn signIn = new SignIn();
            signIn.Show();
            Modal.Field<TextBox>(signIn, "txtUserName").Text = username;
            Modal.Field<TextBox>(signIn, "txtPassword").Text = password;
            Modal.Field<TextBox>(signIn, "txtDomain").Text = domain;
            List<string> opened = Modal.Run(() => Modal.Click(Modal.Field<PictureBox>(signIn, "btnSigninSubmit")), answer);
            signIn.Close();
            return opened;
        }

        /// <summary>
        /// Leaves each WaitForm to close itself and answers the message boxes its worker raises.
        /// </summary>
        private static Func<Form, bool> AnswerWorker(DialogResult result)
        {
            // Returning false for a WaitForm keeps offering it on later ticks, yet Modal.Run
            // records its name only once.
            return form =>
            {
                if (form is WaitForm)
                {
                    return false;
                }
                // Invoke runs the assignment on the thread that created the window, which for a
                // box raised by the worker is not the UI thread the timer ticks on.
                form.Invoke(new MethodInvoker(() => form.DialogResult = result));
                return true;
            };
        }

        [Fact]
        public void SignInStoresTheSessionAndListsTheUsersOrgs()
        {
            using (new Service())
            {
                Device.SignOut();
                List<string> orgs = null;
                List<string> opened = SubmitSignIn("gate", "secret", "demo", form =>
                {
                    if (form is SelectOrg)
                    {
                        // Deleting org 10's rows for the domain and then refreshing makes the list
                        // come from the service again, which must give two orgs in this order and
                        // store both, as the later Orgs_List count checks.
                        HHDB.Manager.Org_Delete(10, "demo", -1);
                        Modal.Invoke(form, "miRefresh_Click", form, EventArgs.Empty);
                        List<LabelItem> items = Modal.Field<Panel>(form, "pnlOrgs").Controls.Cast<LabelItem>().ToList();
                        orgs = items.Select(i => i.Value).ToList();
                        Modal.Click(items[0]);
                    }
                    else if (form is BatchList)
                    {
                        form.Close();
                    }
                    // Every window but a WaitForm counts as answered, giving one entry per window
                    // in the expected list.
                    return !(form is WaitForm);
                });

                HHSettings saved = new HHSettings();
                Assert.Equal(new[] { "WaitForm: ", "SelectOrg: ATS: Organizations", "BatchList: ATS: Batches" }, opened);
                Assert.Equal(new List<string> { "Riverside Arena", "Harbour Hall" }, orgs);
                Assert.Equal("demo", saved.Domain);
                Assert.Equal(10, saved.RegionalOrgID);
                Assert.Equal("http://127.0.0.1:8085/api/", saved.APIUrl);
                // Only the domain was typed; the other saved values are filled in during sign-in,
                // including a 32-character user key and terminal 31.
                Assert.Equal(32, saved.UserKey.Length);
                Assert.Equal(20, saved.UserOrg);
                Assert.Equal(31, saved.TerminalID);
                Assert.Equal(21, saved.ScanningOrg);
                Assert.Equal(2, HHDB.Manager.Orgs_List(10, "demo").Count);
            }
        }

        [Fact]
        public void WrongPasswordOrUnknownDomainStaysOnSignIn()
        {
            using (new Service())
            {
                Device.SignOut();
                // A wrong password must end with the WaitForm alone, while an unknown domain
                // raises one box, answered OK, so two windows are listed; in both cases no key is
                // saved.
                List<string> wrongPassword = SubmitSignIn("gate", "wrong", "demo", form => !(form is WaitForm));
                List<string> unknownDomain = SubmitSignIn("gate", "secret", "nowhere", AnswerWorker(DialogResult.OK));

                Assert.Equal(new[] { "WaitForm: " }, wrongPassword);
                Assert.Equal(2, unknownDomain.Count);
                Assert.Equal(string.Empty, new HHSettings().UserKey);
            }
        }

        [Fact]
        public void PasswordWithQueryCharactersSignsIn()
        {
            using (new Service())
            {
                Device.SignOut();
                // The password holds '&' and '+', which carry meaning inside a URL query, and
                // sign-in still reaches the org list, saving terminal 33 for this user.
                List<string> opened = SubmitSignIn("kiosk", "gate&go+1", "demo", form =>
                {
                    if (form is SelectOrg)
                    {
                        form.Close();
                    }
                    return !(form is WaitForm);
                });

                Assert.Equal(new[] { "WaitForm: ", "SelectOrg: ATS: Organizations" }, opened);
                Assert.Equal(33, new HHSettings().TerminalID);
            }
        }

        [Fact]
        public void RefreshListsTheOrgsBatchesAndRemovesStaleOnes()
        {
            using (Service service = new Service())
            {
                service.SignIn(501);
                // SignIn has already stored the service's batches; batch 599 is added locally for
                // the same org 21, and the refresh must drop it and list only 501, 502 and 503.
                GateControlBatch stale = new GateControlBatch();
                stale.ID = 599;
                stale.OrgID = 21;
                HHDB.Manager.Batch_Add(ref stale, "demo");
                BatchList list = new BatchList();
                list.Show();

                // Answering false to every window leaves the WaitForm to close itself.
                List<string> opened = Modal.Run(() => Modal.Invoke(list, "miRefresh_Click", list, EventArgs.Empty), form => false);
                List<int> listed = Modal.Field<Panel>(list, "pnlBatches").Controls.Cast<ClickItem>().Select(c => ((GateControlBatch)c.Tag).ID).ToList();
                list.Close();

                Assert.Equal(new[] { "WaitForm: " }, opened);
                Assert.Equal(new List<int> { 501, 502, 503 }, listed);
                Assert.Equal(22, HHDB.Manager.Message_ListForOrgID(21, "demo").Count);
            }
        }

        [Fact]
        public void LiveScansAreCheckedByTheService()
        {
            using (Service service = new Service())
            {
                Scan scan = Device.OpenScan(service.SignIn(501));
                Label result = Modal.Field<Label>(scan, "lblResults");
                Panel border = Modal.Field<Panel>(scan, "pnlBorder");
                List<string> shown = new List<string>();

                Device.Type(scan, "501000000001", '\r');
                // Each check keeps only the result label's first line and the green part of the
                // border colour.
                shown.Add(result.Text.Split('\n')[0] + " " + border.BackColor.G);
                Modal.Field<InputItem>(scan, "iiBarcode").Value = "501000000001";
                Modal.Invoke(scan, "btnVerify_Click", scan, EventArgs.Empty);
                // The verify path works through timerValidate, so the loop pumps messages until
                // that timer is off before the result is read.
                while (Modal.Field<Timer>(scan, "timerValidate").Enabled)
                {
                    Application.DoEvents();
                }
                shown.Add(result.Text.Split('\n')[0] + " " + border.BackColor.G);
                Device.Type(scan, "999", '=');
                shown.Add(result.Text.Split('\n')[0] + " " + border.BackColor.G);
                scan.Close();

                Assert.Equal(new List<string> { "Valid 255", "Rescan 232", "Not Valid 82" }, shown);
                // None of the three live scans leaves a log row on the device.
                Assert.Empty(HHDB.Manager.ScanLog_List(HHSettings.Manager.ScanningBatch.InternalID));
            }
        }

        [Fact]
        public void LostConnectionOffersVerifyOnly()
        {
            // The service is created without using because it must stop while the scan form stays
            // open; with it gone and VerifyOnlyPrompt on, the next scan raises one prompt,
            // answered Yes.
            Service service = new Service();
            GateControlBatch batch = service.SignIn(501);
            Scan scan = Device.OpenScan(batch);
            service.Dispose();
            HHSettings.Manager.VerifyOnlyPrompt = true;

            List<string> opened = Modal.Run(() => Device.Type(scan, "501000000002", '\r'), form => form.DialogResult = DialogResult.Yes);
            scan.Close();

            Assert.Single(opened);
            // Yes switches ScanMode to OnDeviceRecord, and the scan that could not reach the
            // service is still logged, with code 0.
            Assert.Equal(ValidationType.OnDeviceRecord, HHSettings.Manager.ScanMode);
            Assert.Equal(0, HHDB.Manager.ScanLog_List(batch.InternalID).Single().Code);
        }

        [Fact]
        public void UploadSendsVerifyOnlyScansAndRemovesTheirLogs()
        {
            using (Service service = new Service())
            {
                GateControlBatch batch = service.SignIn(503);
                Scan scan = Device.OpenScan(batch);
                Device.Type(scan, "503000000001", '\r');
                Device.Type(scan, "503000000001", '\r');
                Device.Type(scan, "SHORT", '\r');
                int logged = HHDB.Manager.ScanLog_List(batch.InternalID).Count;

                List<string> opened = Modal.Run(() => Modal.Invoke(scan, "btnUpload_Click", scan, EventArgs.Empty), form => false);
                scan.Close();

                // All three scans are logged, the repeat and the short barcode included; the
                // upload then removes every log, with only its WaitForm shown.
                Assert.Equal(3, logged);
                Assert.Equal(new[] { "WaitForm: " }, opened);
                Assert.Empty(HHDB.Manager.ScanLog_List(batch.InternalID));
            }
        }

        [Fact]
        public void CancelStopsTheUploadAtOnce()
        {
            using (Service service = new Service())
            {
                GateControlBatch batch = service.SignIn(503);
                for (int i = 0; i < 40; i++)
                {
                    // Forty logs, 503000000100 to 503000000139, give the upload enough rows that
                    // it is still running when the first Uploaded text appears.
                    HHDB.Manager.ScanLog_Add(batch.InternalID, "5030000001" + i.ToString("00"), DateTime.Now, 0, -1, 2, string.Empty);
                }
                Scan scan = Device.OpenScan(batch);
                Stopwatch cancel = new Stopwatch();
                bool working = true;

                Modal.Run(() => Modal.Invoke(scan, "btnUpload_Click", scan, EventArgs.Empty), form =>
                {
                    // The answer waits until lblAction starts with Uploaded, so the cancel lands
                    // after the upload has begun.
                    if (!Modal.Field<Label>(form, "lblAction").Text.StartsWith("Uploaded"))
                    {
                        return false;
                    }
                    // Only the cancel click is timed: it must return within three seconds, tWork
                    // must be finished by then, and some logs must remain unsent.
                    cancel.Start();
                    Modal.Field<Button>(form, "btnCancel").PerformClick();
                    cancel.Stop();
                    working = Modal.Field<System.Threading.Thread>(form, "tWork").IsAlive;
                    return true;
                });
                scan.Close();

                Assert.InRange(cancel.ElapsedMilliseconds, 0, 3000);
                Assert.False(working);
                Assert.NotEmpty(HHDB.Manager.ScanLog_List(batch.InternalID));
            }
        }

        [Fact]
        public void DownloadUploadsPendingScansThenStoresTheBarcodes()
        {
            using (Service service = new Service())
            {
                GateControlBatch batch = service.SignIn(502);
                // One pending log for a barcode the service knows; downloading must upload it
                // first, so no log remains and the stored copy has a redeemed time past
                // SqlMinDate.
                HHDB.Manager.ScanLog_Add(batch.InternalID, "502000000001", DateTime.Now, 0, -1, 1, string.Empty);
                Settings settings = new Settings(batch);
                settings.Show();

                // Two windows appear: the WaitForm and one box, answered Yes.
                List<string> opened = Modal.Run(() => Modal.Click(Modal.Field<LabelItem>(settings, "liDownload")), AnswerWorker(DialogResult.Yes));
                settings.Close();

                List<ValidBarcode> stored = HHDB.Manager.ValidBarcode_List(batch.InternalID, null);
                Assert.Equal(2, opened.Count);
                Assert.Empty(HHDB.Manager.ScanLog_List(batch.InternalID));
                Assert.Equal(3, stored.Count);
                Assert.True(stored.Single(b => b.Barcode == "502000000001").RedeemedDateTime > HHSettings.Manager.SqlMinDate);
                Assert.True(HHDB.Manager.Batch_Get(502, "demo").PopulatedDateTime > HHSettings.Manager.SqlMinDate);
            }

            // A second fresh service starts without its saved state, and downloading again,
            // answered OK, still leaves three stored barcodes, so a repeat download adds no
            // copies.
            using (new Service())
            {
                Settings settings = new Settings(HHDB.Manager.Batch_Get(502, "demo"));
                settings.Show();

                List<string> opened = Modal.Run(() => Modal.Click(Modal.Field<LabelItem>(settings, "liDownload")), AnswerWorker(DialogResult.OK));
                settings.Close();

                Assert.Equal(2, opened.Count);
                Assert.Equal(3, HHDB.Manager.ValidBarcode_List(HHDB.Manager.Batch_Get(502, "demo").InternalID, null).Count);
            }
        }

        [Fact]
        public void StatisticsShowOverallAndTerminalFigures()
        {
            using (Service service = new Service())
            {
                GateControlBatch batch = service.SignIn(501);
                Scan scan = Device.OpenScan(batch);
                Device.Type(scan, "501000000001", '\r');
                Device.Type(scan, "501000000001", '\r');
                Device.Type(scan, "999", '\r');
                // After ScanLog_Delete, two logs are added directly; they must give the Offline
                // Scans figures of one valid and one rescan.
                HHDB.Manager.ScanLog_Delete(batch.InternalID, 0);
                HHDB.Manager.ScanLog_Add(batch.InternalID, "501000000003", DateTime.Now, 0, -1, 2, string.Empty);
                HHDB.Manager.ScanLog_Add(batch.InternalID, "501000000004", DateTime.Now, 2, -1, 2, string.Empty);
                // Switching TerminalID to 99 for one direct validation counts that check for
                // another terminal, so Overall Valid is 3 against This Terminal's 2; 31 is the
                // terminal that sign-in saved.
                HHSettings.Manager.TerminalID = 99;
                ServiceError error;
                HHWebRequester.ValidateBarcode(batch, "501000000002", out error);
                HHSettings.Manager.TerminalID = 31;

                List<string> lines = null;
                Modal.Run(() => Modal.Invoke(scan, "btnStats_Click", scan, EventArgs.Empty), form =>
                {
                    Button close = Modal.Field<Button>(form, "btnCancel");
                    // The window is read only once btnCancel reads Close, and closing it with that
                    // button ends the first pass.
                    if (close.Text != "Close")
                    {
                        return false;
                    }
                    lines = Modal.Field<ListView>(form, "listMessages").Items.Cast<ListViewItem>().Select(i => i.Text).ToList();
                    close.PerformClick();
                    return true;
                });

                // Cancel while the figures still load: the form closes with Cancel and the
                // worker is over by then, so nothing is left to call the closed form.
                Exception lost = null;
                UnhandledExceptionEventHandler record = (sender, e) => lost = (Exception)e.ExceptionObject;
                AppDomain.CurrentDomain.UnhandledException += record;
                Form cancelled = null;
                Modal.Run(() => Modal.Invoke(scan, "btnStats_Click", scan, EventArgs.Empty), form =>
                {
                    if (Modal.Field<ListView>(form, "listMessages").Items.Count < 2)
                    {
                        return false;
                    }
                    cancelled = form;
                    Modal.Field<Button>(form, "btnCancel").PerformClick();
                    return true;
                });
                System.Threading.Thread worker = Modal.Field<System.Threading.Thread>(cancelled, "tWork");
                // The wait allows up to 15 seconds in 100 ms steps, pumping messages so that any
                // call the worker makes back to the form can run and be caught by record.
                for (int waited = 0; waited < 15000 && worker.IsAlive; waited += 100)
                {
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(100);
                }
                AppDomain.CurrentDomain.UnhandledException -= record;
                scan.Close();
                Assert.Null(lost);
                Assert.Equal(DialogResult.Cancel, cancelled.DialogResult);

                Assert.Equal(new List<string>
                {
                    "Main Gate", " Overall", "  Valid: 3", "  ReScan: 2", "  InValid: 1", "  Error: 0",
                    " This Terminal", "  Valid: 2", "  ReScan: 2", "  InValid: 1", "  Error: 0",
                    " Offline Scans:", "  Valid: 1", "  ReScan: 1", "  InValid: 0", "  Error: 0", "        "
                }, lines);
            }
        }

        [Fact]
        public void LocalSignInFindsTheControllerOnTheSubnet()
        {
            // Without BELVIMEX_NETNS the test runs netns.sh under unshare in new network, UTS and
            // mount namespaces and passes or fails on that script's exit code, showing its output
            // on failure; the checks below run only where the variable is set.
            if (Environment.GetEnvironmentVariable("BELVIMEX_NETNS") == null)
            {
                ProcessStartInfo start = new ProcessStartInfo("unshare", "--net --uts --mount bash netns.sh");
                start.UseShellExecute = false;
                start.RedirectStandardOutput = true;
                start.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
                Process run = Process.Start(start);
                string output = run.StandardOutput.ReadToEnd();
                run.WaitForExit();
                Assert.True(run.ExitCode == 0, output);
                return;
            }

            // TrustAllCerts is installed as the certificate policy for the HTTPS API address
            // expected below.
            ServicePointManager.CertificatePolicy = new TrustAllCerts();
            Device.SignOut();
            // The user name local:2 must lead to a domain saved as LOC:demo, an HTTPS API address
            // and terminal 41, with two orgs stored under that domain.
            List<string> opened = SubmitSignIn("local:2", "password", "demo", form =>
            {
                if (form is SelectOrg)
                {
                    Modal.Click(Modal.Field<Panel>(form, "pnlOrgs").Controls[0]);
                }
                else if (form is BatchList)
                {
                    form.Close();
                }
                return !(form is WaitForm);
            });

            HHSettings saved = new HHSettings();
            Assert.Equal(new[] { "WaitForm: ", "SelectOrg: ATS: Organizations", "BatchList: ATS: Batches" }, opened);
            Assert.Equal("LOC:demo", saved.Domain);
            Assert.Equal("https://10.77.0.2/api/", saved.APIUrl);
            Assert.Equal(41, saved.TerminalID);
            Assert.Equal(2, HHDB.Manager.Orgs_List(10, "LOC:demo").Count);
        }
    }
}
