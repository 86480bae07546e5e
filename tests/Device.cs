using System;
using System.IO;
using System.Windows.Forms;
using BelviMex.Forms;

namespace BelviMex.Tests
{
    /// <summary>
    /// The handheld's own state: each run starts with no database, and sessions and batches are
    /// set up as the program stores them.
    /// </summary>
    internal static class Device
    {
        private static int nextBatchID = 100;

        static Device()
        {
            File.Delete(Path.Combine(HHSettings.Manager.AppPath, "HHData.sdf"));
        }

        public static void StoreSession(string domain, int scanningOrg)
        {
            HHSettings.Manager.APIUrl = "http://127.0.0.1:1/api/";
            HHSettings.Manager.RegionalOrgID = 1;
            HHSettings.Manager.Domain = domain;
            HHSettings.Manager.UserKey = "stored";
            HHSettings.Manager.TerminalID = 1;
            HHSettings.Manager.UserOrg = 1;
            HHSettings.Manager.ScanningOrg = scanningOrg;
            HHSettings.Manager.Save();
        }

        public static void SignOut()
        {
            HHSettings.Manager.Reset();
        }

        public static GateControlBatch AddBatch(int validationType)
        {
            StoreSession("device", 7);
            GateControlBatch batch = new GateControlBatch();
            batch.ID = nextBatchID++;
            batch.OrgID = 7;
            batch.Description = "Batch " + batch.ID;
            batch.EventName = "Gala";
            batch.EventDate = DateTime.Today;
            batch.ValidationType = validationType;
            HHDB.Manager.Batch_Add(ref batch, HHSettings.Manager.Domain);
            return batch;
        }

        /// <summary>
        /// Opens the scan screen on a batch, as a pick in the batch list does.
        /// </summary>
        public static Scan OpenScan(GateControlBatch batch)
        {
            HHSettings.Manager.ScanningBatch = batch;
            Scan scan = new Scan();
            scan.Show();
            return scan;
        }

        /// <summary>
        /// Types a barcode into the scan screen's field and ends it with a key, as the wedge
        /// scanner does.
        /// </summary>
        public static void Type(Scan scan, string barcode, char end)
        {
            Modal.Field<InputItem>(scan, "iiBarcode").Value = barcode;
            Modal.Invoke(scan, "Scan_KeyPress", scan, new KeyPressEventArgs(end));
        }
    }
}
