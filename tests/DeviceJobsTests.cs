/*
 * Drives the handheld's forms in-process with no gate service. Each test sets up settings and
 * batches through Device, opens forms directly or calls their private handlers through Modal, and
 * lets Modal.Run answer the windows an action opens. It then checks the shared HHSettings.Manager,
 * a fresh HHSettings read and HHDB.Manager rows. All tests share those static managers and one
 * database file, so parallel runs are turned off for the assembly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BelviMex.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BelviMex.Tests
{
    /// <summary>
    /// The jobs that need no gate service: start, use previous, batch list, on-device scans,
    /// manual entry, settings, leaving the scan screen and close.
    /// </summary>
    public class DeviceJobsTests
    {
        /// <summary>
        /// Log rows are ordered by ID, which the SQLite stub makes an autoincrement key, so the
        /// list follows insert order with one stored code per scan.
        /// </summary>
        private static List<int> Codes(GateControlBatch batch)
        {
            return HHDB.Manager.ScanLog_List(batch.InternalID).OrderBy(l => l.ID).Select(l => l.Code).ToList();
        }

        [Fact]
        public void StartShowsSignInAndCloseCreatesAndClosesTheDatabase()
        {
            // With the session cleared, the entry point's first window is expected to be the
            // sign-in form, whose three text boxes still hold their placeholder words.
            Device.SignOut();
            string fields = null;
            bool submit = false;
            Modal.Run(() => typeof(HHSettings).Assembly.EntryPoint.Invoke(null, null), form =>
            {
                fields = string.Join(",", new[] { "txtUserName", "txtPassword", "txtDomain" }.Select(f => Modal.Field<TextBox>(form, f).Text));
                submit = Modal.Field<PictureBox>(form, "btnSigninSubmit").Image != null;
                form.Close();
            });

            Assert.Equal("username,password,domain", fields);
            Assert.True(submit);
            Assert.Equal("BELVIMEX-HANDHELD", HHSettings.Manager.AppKey);
            Assert.True(File.Exists(Path.Combine(HHSettings.Manager.AppPath, "HHData.sdf")));
            // maintConnection is a private field read by reflection; it may never have been
            // created, hence the null case, and otherwise must be closed once the entry point has
            // returned.
            System.Data.SqlServerCe.SqlCeConnection maint = Modal.Field<System.Data.SqlServerCe.SqlCeConnection>(HHDB.Manager, "maintConnection");
            Assert.True(maint == null || maint.State == System.Data.ConnectionState.Closed);
        }

        [Fact]
        public void StoredSessionOpensTheBatchListAtStart()
        {
            Device.StoreSession("device", 7);
            HHSettings.Manager.Load();

            // Showing the sign-in form with a stored session is expected to open the batch list;
            // the answer closes each window it is handed.
            List<string> opened = Modal.Run(() =>
            {
                SignIn signIn = new SignIn();
                signIn.Show();
                signIn.Close();
            }, form => form.Close());

            Assert.Contains("BatchList: ATS: Batches", opened);
        }

        [Fact]
        public void BatchListPicksABatchOpensSettingsAndSignsOut()
        {
            GateControlBatch batch = Device.AddBatch(2);
            BatchList list = new BatchList();
            list.Show();
            ClickItem item = Modal.Field<Panel>(list, "pnlBatches").Controls.Cast<ClickItem>().Single(c => ((GateControlBatch)c.Tag).ID == batch.ID);

            // The tap goes to the item's first child control, and picking the batch must open
            // exactly one scan window and make that batch the ScanningBatch.
            List<string> opened = Modal.Run(() => Modal.Click(item.Controls[0]), form => form.Close());
            Assert.Equal(new[] { "Scan: ATS: Scan" }, opened);
            Assert.Equal(batch.InternalID, HHSettings.Manager.ScanningBatch.InternalID);

            string upload = null;
            opened = Modal.Run(() => Modal.Invoke(list, "miSettings_Click", list, EventArgs.Empty), form =>
            {
                upload = Modal.Field<LabelItem>(form, "liUpload").Value;
                form.Close();
            });
            Assert.Equal(new[] { "Settings: ATS: Settings" }, opened);
            Assert.Equal("Upload All Scans", upload);

            // Signing out disposes the list, and a new HHSettings reads the saved key back as
            // empty, so more than the in-memory Manager is cleared.
            Modal.Invoke(list, "miSignOut_Click", list, EventArgs.Empty);
            Assert.True(list.IsDisposed);
            Assert.Equal(string.Empty, new HHSettings().UserKey);
        }

        [Fact]
        public void DownloadedBatchValidatesAgainstStoredBarcodes()
        {
            GateControlBatch batch = Device.AddBatch(1);
            HHDB.Manager.ValidBarcode_Add(new List<ValidBarcode>
            {
                new ValidBarcode(batch.InternalID, batch.ID, "1111", HHSettings.Manager.SqlMinDate, 42, string.Empty),
                new ValidBarcode(batch.InternalID, batch.ID, "2222", HHSettings.Manager.SqlMinDate, 0, string.Empty)
            });
            // DownloadFirstScanValid is off for the first four scans and on for the last two, so
            // the unknown 3333 and 4444 are handled differently.
            HHSettings.Manager.DownloadFirstScanValid = false;
            Scan scan = Device.OpenScan(batch);

            Device.Type(scan, "1111", '\r');
            Device.Type(scan, "1111", '=');
            Device.Type(scan, "2222", '\r');
            Device.Type(scan, "3333", '\r');
            HHSettings.Manager.DownloadFirstScanValid = true;
            Device.Type(scan, "4444", '\r');
            Device.Type(scan, "4444", '\r');
            scan.Close();

            // One code per typed barcode in order: 1111 ended with Enter gives 0, 1111 ended with
            // '=' gives 1, 2222 gives 5, 3333 gives 3, then 4444 gives 0 and its repeat 1.
            Assert.Equal(new[] { 0, 1, 5, 3, 0, 1 }, Codes(batch));
            // The unknown 4444, scanned with the setting on, is stored once as a valid barcode
            // even though it was scanned twice.
            Assert.Single(HHDB.Manager.ValidBarcode_List(batch.InternalID, "4444"));
        }

        [Fact]
        public void BatchUpdateCutsLongTextAsInsertDoes()
        {
            GateControlBatch batch = Device.AddBatch(2);
            batch.Description = new string('d', 230);
            batch.EventName = new string('e', 60);

            HHDB.Manager.Batch_Update(batch, HHSettings.Manager.Domain);
            GateControlBatch stored = HHDB.Manager.Batch_Get(batch.ID, HHSettings.Manager.Domain);

            // Update cuts text to the same limits as insert: a 230-character description is stored
            // as 200 characters and a 60-character event name as 50.
            Assert.Equal(200, stored.Description.Length);
            Assert.Equal(50, stored.EventName.Length);
        }

        [Fact]
        public void VerifyOnlyBatchRecordsScansOnTheDevice()
        {
            GateControlBatch batch = Device.AddBatch(2);
            Scan scan = Device.OpenScan(batch);

            // An 11-digit barcode is logged with 0 and with 1 on its repeat, while a 10-digit one
            // gets 3 and still appears in the result label.
            Device.Type(scan, "12345678901", '\r');
            Device.Type(scan, "12345678901", '\r');
            Device.Type(scan, "1234567890", '\r');
            string shown = Modal.Field<Label>(scan, "lblResults").Text;
            scan.Close();

            Assert.Equal(new[] { 0, 1, 3 }, Codes(batch));
            Assert.Contains("1234567890", shown);
            Assert.Equal(ValidationType.OnDeviceRecord, HHSettings.Manager.ScanMode);
        }

        [Fact]
        public void ManualEntryValidatesTheTypedBarcode()
        {
            GateControlBatch batch = Device.AddBatch(2);
            Scan scan = Device.OpenScan(batch);
            InputItem field = Modal.Field<InputItem>(scan, "iiBarcode");

            // Clicking the icon inside the barcode field opens the manual entry window; the answer
            // fills its text box and presses OK, and the single log row holds the typed barcode.
            List<string> opened = Modal.Run(() => Modal.Click(Modal.Field<PictureBox>(field, "picIcon")), form =>
            {
                Modal.Field<TextBox>(form, "txtBarcode").Text = "MANUAL12345";
                Modal.Field<Button>(form, "btnOK").PerformClick();
            });
            scan.Close();

            Assert.Equal(new[] { "ManualEntry: ATS: Manual Entry" }, opened);
            Assert.Equal("MANUAL12345", HHDB.Manager.ScanLog_List(batch.InternalID).Single().Barcode);
        }

        [Fact]
        public void SettingsTogglesAreSavedToSettingsFile()
        {
            GateControlBatch batch = Device.AddBatch(0);
            HHSettings.Manager.ScanningBatch = batch;
            HHSettings.Manager.ScanMode = ValidationType.Live;
            HHSettings.Manager.ResultVolume = Volume.MEDIUM;
            HHSettings.Manager.DownloadFirstScanValid = false;
            HHSettings.Manager.VerifyOnlyPrompt = true;
            HHSettings.Manager.UserKey = "padded==";
            File.WriteAllText(Path.Combine(HHSettings.Manager.AppPath, "settings_backup.txt"), string.Empty);
            Settings settings = new Settings(batch);
            settings.Show();

            List<Volume> volumes = new List<Volume>();
            // Volume starts at MEDIUM, and each of four taps is read back from a fresh HHSettings,
            // so the saved cycle is HIGH, OFF, LOW and back to MEDIUM.
            for (int i = 0; i < 4; i++)
            {
                Modal.Click(Modal.Field<LabelItem>(settings, "liVolume").Controls[0]);
                volumes.Add(new HHSettings().ResultVolume);
            }
            // Each tap flips its saved flag: DownloadFirstScanValid goes from false to true and
            // VerifyOnlyPrompt from true to false.
            Modal.Click(Modal.Field<LabelItem>(settings, "liFirstValid"));
            Modal.Click(Modal.Field<LabelItem>(settings, "liPromptForVerifyOnly"));
            // The change-mode tap opens one window, answered Yes, which moves ScanMode from Live
            // to OnDeviceRecord.
            List<string> opened = Modal.Run(() => Modal.Click(Modal.Field<LabelItem>(settings, "liChangeMode")), form => form.DialogResult = DialogResult.Yes);
            settings.Close();

            Assert.Equal(new List<Volume> { Volume.HIGH, Volume.OFF, Volume.LOW, Volume.MEDIUM }, volumes);
            HHSettings saved = new HHSettings();
            Assert.True(saved.DownloadFirstScanValid);
            Assert.False(saved.VerifyOnlyPrompt);
            Assert.Equal("padded==", saved.UserKey);
            Assert.Single(opened);
            Assert.Equal(ValidationType.OnDeviceRecord, HHSettings.Manager.ScanMode);
        }

        [Fact]
        public void ExitAsksAndOffersUploadOfPendingScans()
        {
            GateControlBatch batch = Device.AddBatch(2);
            Scan scan = Device.OpenScan(batch);
            Device.Type(scan, "12345678901", '\r');

            // Leaving opens two windows in turn, answered Yes and then No; the scan form ends
            // disposed and the one scan log is still stored.
            Queue<DialogResult> answers = new Queue<DialogResult>(new[] { DialogResult.Yes, DialogResult.No });
            List<string> opened = Modal.Run(() => Modal.Invoke(scan, "btnExit_Click", scan, EventArgs.Empty), form => form.DialogResult = answers.Dequeue());

            Assert.Equal(2, opened.Count);
            Assert.True(scan.IsDisposed);
            Assert.Single(HHDB.Manager.ScanLog_List(batch.InternalID));
        }
    }
}
