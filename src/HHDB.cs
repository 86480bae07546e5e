/*
 * Stores and reads the handheld's local SQL Server Compact data: organizations, result messages,
 * gate-control batches, valid barcodes and scan logs, filtered by domain, org or internal batch
 * ID. One shared instance is built from the application path on first use of Manager, and it
 * creates the database file and runs the rebuild script when the file is missing. Each method that
 * runs SQL opens its own connection from the stored connection string, binds named parameters into
 * one of the SQL strings held in fields, runs it and closes the connection. Reads fill a DataTable
 * first and map rows to model objects only after that connection is closed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlServerCe;
using System.Data.Common;
using BelviMex.Properties;

namespace BelviMex
{
    class HHDB
    {
        /// <summary>
        /// Shared instance handed out by Manager; it stays null until Manager is first read.
        /// </summary>
        private static HHDB _manager = null;
        
        /// <summary>
        /// Opened only by the constructor, and only when it has just created the database file. It
        /// stays open until CloseMaintConnection is called, and stays null when the file already
        /// existed.
        /// </summary>
        private SqlCeConnection maintConnection;
        public static HHDB Manager
        {
            get
            {
                // The first access builds the instance from HHSettings.Manager.AppPath, which runs
                // the constructor's create-if-missing check. Later accesses return that same
                // object, so the check is not repeated.
                if (HHDB._manager == null) HHDB._manager = new HHDB(HHSettings.Manager.AppPath);
                return _manager;
            }
        }

        #region variables
        /// <summary>
        /// Set by the constructor to point at HHData.sdf under the given folder. Every data method
        /// builds its connections from this string.
        /// </summary>
        private string connStr = string.Empty;
        #endregion

        #region commands
        private string cmdOrgsList = "Select * from Orgs WHERE RegionalOrgID = @RegionalOrgID AND Domain = @Domain";
        
        private string cmdOrgAdd = "Insert Into Orgs(ID, Name, RegionalOrgID, Domain) " +
                                    "VALUES(@ID, @Name, @RegionalOrgID, @Domain)";
        
        private string cmdOrgDelete = "Delete From Orgs WHERE RegionalOrgID = @RegionalOrgID AND Domain = @Domain " +
                                      "AND ID = COALESCE(@ID, ID)";

        private string cmdMessagesListForOrg = "Select * from ResultMessages Where OrgID = @OrgID AND Domain = @Domain";
        
        private string cmdMessageAdd = "Insert Into ResultMessages(OrgID, Code, ShortMessage, Message, Domain)" +
                                       "VALUES(@OrgID, @Code, @ShortMessage, @Message, @Domain)";
        
        private string cmdMessagesDelete = "Delete from ResultMessages Where OrgID = @OrgID AND Domain = @Domain";

        private string cmdBatchesListForOrg = "Select * From GateControlBatch Where OrgID = @OrgID AND Domain = @Domain";
        /// <summary>
        /// Batch_Get keeps only the last row if more than one matches BatchID and Domain.
        /// </summary>
        private string cmdBatchGetByID = "Select * from GateControlBatch WHERE BatchID = @BatchID AND Domain = @Domain";

        private string cmdBatchAdd = "Insert Into GateControlBatch(BatchID, OrgID, Description, IsDailyBatch, EventID, EventName, EventDate, " +
                                                                    "TierID, PopulatedDateTime, ValidationType, Domain)" +
                                                                    "VALUES(@BatchID, @OrgID, @Description, @IsDailyBatch, @EventID, @EventName, " +
                                                                    "@EventDate, @TierID, @PopulatedDateTime, @ValidationType, @Domain)";

        /// <summary>
        /// OrgID, IsDailyBatch and EventID are not in the SET list, so they keep the values written
        /// by cmdBatchAdd.
        /// </summary>
        private string cmdBatchUpdate = "Update GateControlBatch SET Description = @Description, PopulatedDateTime = @PopulatedDateTime," +
                                        "EventName = @EventName, EventDate = @EventDate, TierID = @TierID, ValidationType = @ValidationType" + 
                                        " WHERE BatchID = @BatchID AND Domain = @Domain";

        private string cmdBatchDelete = "Delete From GateControlBatch Where BatchID = @BatchID AND Domain = @Domain";


        /// <summary>
        /// Both valid-barcode selects filter on InternalBatchID alone, with no domain condition.
        /// </summary>
        private string cmdValidBarcodeSelectForBatch = "Select * From ValidBarcodes Where InternalBatchID = @InternalBatchID";

        private string cmdValidBarcodeSelectForBarcode = "Select * From ValidBarcodes Where InternalBatchID = @InternalBatchID AND Barcode = @Barcode";

        private string cmdValidBarcodeDeleteForBatch = "Delete From ValidBarcodes WHERE InternalBatchID = @InternalBatchID";

        private string cmdValidBarcodeInsertForBatch = "Insert Into ValidBarcodes(Barcode, InternalBatchID, RedeemedDateTime, TicketPrintLogID, Message) " +
                                                        "VALUES(@Barcode, @InternalBatchID, @RedeemedDateTime, @TicketPrintLogID, @Message)";

        /// <summary>
        /// The row is keyed by ValidBarcodeID, so the ValidBarcode passed to
        /// ValidBarcode_UpdateRedeemedDT must carry the ID read back from the table.
        /// </summary>
        private string cmdValidBarcodeUpdateScanDT = "Update ValidBarcodes SET RedeemedDateTime = @RedeemedDateTime WHERE ValidBarcodeID = @ValidBarcodeID";

        /// <summary>
        /// The private ScanLog_List overload chooses one of these three selects, depending on which
        /// filter it is given.
        /// </summary>
        private string cmdScanLogsSelectForBatch = "Select * from ScanLogs Where InternalBatchID = @InternalBatchID";
        private string cmdScanLogsSelectForBatchReturnCode = "Select * from ScanLogs Where InternalBatchID = @InternalBatchID AND Code = @Code";
        private string cmdScanLogsSelectForBatchBarcode = "Select * from ScanLogs WHERE InternalBatchID = @InternalBatchID AND Barcode = @Barcode";

        private string cmdScanLogInsert = "Insert Into ScanLogs(InternalBatchID, Barcode, ScanDateTime, Code, TicketPrintLogID, ScanMode, Message) " +
        "Values(@InternalBatchID, @Barcode, @ScanDateTime, @Code, @TicketPrintLogID, @ScanMode, @Message)";

        /// <summary>
        /// ScanLog_Delete uses this whole-batch delete only when it is given no positive scanLogID.
        /// </summary>
        private string cmdScanLogsDeleteForBatch = "Delete From ScanLogs WHERE InternalBatchID = @InternalBatchID";

        private string cmdScanLogDelete = "Delete From ScanLogs WHERE ScanLogID = @ScanLogID";
        #endregion


        public HHDB(string path)
        {
            // The connection string, the existence check and the engine all name the same path
            // plus HHData.sdf, so they refer to one file.
            connStr = "data source=" + path + "\\HHData.sdf";
            // Creation and schema setup run only when the file is missing. An existing file is
            // opened as it is, and the script is not run against it.
            if(!System.IO.File.Exists(path + "\\HHData.sdf"))
            {
                SqlCeEngine en = new SqlCeEngine("data source=" + path + "\\HHData.sdf");
                // Right after the empty database is created, the maintenance connection is opened
                // and kept in the field instead of being closed here.
                en.CreateDatabase();
                maintConnection = new SqlCeConnection(connStr);
                maintConnection.Open();

                SqlCeConnection conn = new SqlCeConnection(connStr);
                conn.Open();
                SqlCeCommand cmd = new SqlCeCommand();
                cmd.Connection = conn;
                // The rebuild script is one resource string with statements separated by '~'. The
                // pieces run in script order, so a later statement can use tables made by earlier
                // ones. For example, "A~~B~" splits into A, empty, B, empty, and only A and B are
                // executed.
                string[] statements = Resources.HHDBRebuild.Split('~');
                foreach (string sql in statements)
                {
                    // Only pieces that are exactly empty are skipped. A piece holding just
                    // whitespace or a line break is still sent to ExecuteNonQuery.
                    if (sql != string.Empty)
                    {
                        cmd.CommandText = sql;
                        cmd.ExecuteNonQuery();
                    }
                }
                conn.Close();
            }
        }
        /// <summary>
        /// Does nothing when the maintenance connection was never opened. Otherwise it closes the
        /// connection if it is not already closed, then disposes it.
        /// </summary>
        public void CloseMaintConnection()
        {
            if (maintConnection != null) 
            {
                if(maintConnection.State != System.Data.ConnectionState.Closed) maintConnection.Close();
                maintConnection.Dispose();
            }
        }

        //ORGS
        public List<Organization> Orgs_List(int regionalOrgID, string domain)
        {
            List<Organization> orgs = new List<Organization>();

            SqlCeConnection conn = new SqlCeConnection(connStr);
            conn.Open();
            SqlCeCommand cmd = new SqlCeCommand();
            cmd.CommandText = cmdOrgsList;
            cmd.Parameters.Add(new SqlCeParameter("@RegionalOrgID", regionalOrgID));
            cmd.Parameters.Add(new SqlCeParameter("@Domain", domain));
            cmd.Connection = conn;
            SqlCeDataAdapter da = new SqlCeDataAdapter(cmd);
            DataTable dt = new DataTable();
            // Fill loads every matching row before the connection is closed. Each Organization is
            // then built from its DataRow alone, with no open connection.
            da.Fill(dt);
            conn.Close();
            foreach (DataRow dr in dt.Rows)
            {
                orgs.Add(new Organization(dr));
            }
            return orgs;
        }
        /// <summary>
        /// Writes the caller's own id. The ID is not generated here, so adding the same id twice
        /// depends on how the table treats duplicates.
        /// </summary>
        public void Org_Add(int id, string name, int regionalOrgID, string domain)
        {
            SqlCeConnection conn = new SqlCeConnection(connStr);
            conn.Open();
            SqlCeCommand cmd = new SqlCeCommand();
            cmd.CommandText = cmdOrgAdd;
            cmd.Parameters.Add(new SqlCeParameter("@ID", id));
            cmd.Parameters.Add(new SqlCeParameter("@Name", name));
            cmd.Parameters.Add(new SqlCeParameter("@RegionalOrgID", regionalOrgID));
            cmd.Parameters.Add(new SqlCeParameter("@Domain", domain));
            cmd.Connection = conn;
            cmd.ExecuteNonQuery();
            conn.Close();
        }
        /// <summary>
        /// An id of 0 or below deletes every org under the regional org and domain. For example,
        /// (7, d, 0) binds DBNull and clears all orgs of region 7 in domain d, while (7, d, 12)
        /// removes only org 12.
        /// </summary>
        public void Org_Delete(int regionalOrgID, string domain, int id)
        {
            SqlCeConnection conn = new SqlCeConnection(connStr);
            conn.Open();
            SqlCeCommand cmd = new SqlCeCommand();
            cmd.CommandText = cmdOrgDelete;
            cmd.Parameters.Add(new SqlCeParameter("@RegionalOrgID", regionalOrgID));
            cmd.Parameters.Add(new SqlCeParameter("@Domain", domain));
            if (id > 0)cmd.Parameters.Add(new SqlCeParameter("@ID", id));
            else cmd.Parameters.Add(new SqlCeParameter("@ID", DBNull.Value));
            cmd.Connection = conn;
            cmd.ExecuteNonQuery();
            conn.Close();
        }
        
        //MESSAGES
        public List<GateControlMessage> Message_ListForOrgID(int orgID, string domain)
        {
            List<GateControlMessage> rmList = new List<GateControlMessage>();

            SqlCeConnection conn = new SqlCeConnection(connStr);
            conn.Open();
            SqlCeCommand cmd = new SqlCeCommand();
            cmd.CommandText = cmdMessagesListForOrg;
            cmd.Parameters.Add(new SqlCeParameter("@OrgID", orgID));
            cmd.Parameters.Add(new SqlCeParameter("@Domain", domain));
            cmd.Connection = conn;
            SqlCeDataAdapter da = new SqlCeDataAdapter(cmd);
            DataTable dt = new DataTable();
            da.Fill(dt);
            conn.Close();
            foreach (DataRow dr in dt.Rows)
            {
                rmList.Add(new GateControlMessage(dr));
            }
            return rmList;
        }
        /// <summary>
        /// The domain is taken from the argument, not from the message object. The other four
        /// columns are copied from mess without trimming.
        /// </summary>
        public void Message_Add(GateControlMessage mess, string domain)
        {
            SqlCeConnection conn = new SqlCeConnection(connStr);
            conn.Open();
            SqlCeCommand cmd = new SqlCeCommand();
            cmd.CommandText = cmdMessageAdd;
            cmd.Parameters.Add(new SqlCeParameter("@OrgID", mess.OrgID));
            cmd.Parameters.Add(new SqlCeParameter("@Code", mess.Code));
            cmd.Parameters.Add(new SqlCeParameter("@ShortMessage", mess.ShortMessage));
            cmd.Parameters.Add(new SqlCeParameter("@Message", mess.Message));
            cmd.Parameters.Add(new SqlCeParameter("@Domain", domain));
            cmd.Connection = conn;
            cmd.ExecuteNonQuery();
            conn.Close();
        }
        /// <summary>
        /// Removes every message of the org in that domain at once, whatever its code.
        /// </summary>
        public void Message_Delete(int orgID, string domain)
        {
            SqlCeConnection conn = new SqlCeConnection(connStr);
            conn.Open();
            SqlCeCommand cmd = new SqlCeCommand();
            cmd.CommandText = cmdMessagesDelete;
            cmd.Parameters.Add(new SqlCeParameter("@OrgID", orgID));
            cmd.Parameters.Add(new SqlCeParameter("@Domain", domain));
            cmd.Connection = conn;
            cmd.ExecuteNonQuery();
            conn.Close();
        }
        
        //BATCHES
        public List<GateControlBatch> Batch_ListForOrgID(int scanningOrgID, string domain)
        {
            List<GateControlBatch> batches = new List<GateControlBatch>();

            SqlCeConnection conn = new SqlCeConnection(connStr);
            conn.Open();
            SqlCeCommand cmd = new SqlCeCommand();
            cmd.CommandText = cmdBatchesListForOrg;
            cmd.Parameters.Add(new SqlCeParameter("@OrgID", scanningOrgID));
            cmd.Parameters.Add(new SqlCeParameter("@Domain", domain));
            cmd.Connection = conn;
            SqlCeDataAdapter da = new SqlCeDataAdapter(cmd);
            DataTable dt = new DataTable();
            da.Fill(dt);
            conn.Close();
            foreach (DataRow dr in dt.Rows)
            {
                batches.Add(new GateControlBatch(dr));
            }
            return batches;
        }
        /// <summary>
        /// Returns null when no row matches. If several rows match, each pass overwrites gb, so the
        /// last row read is returned.
        /// </summary>
        public GateControlBatch Batch_Get(int batchID, string domain)
        {
            GateControlBatch gb = null;

            SqlCeConnection conn = new SqlCeConnection(connStr);
            conn.Open();
            SqlCeCommand cmd = new SqlCeCommand();
            cmd.CommandText = cmdBatchGetByID;
            cmd.Parameters.Add(new SqlCeParameter("@BatchID", batchID));
            cmd.Parameters.Add(new SqlCeParameter("@Domain", domain));
            cmd.Connection = conn;
            SqlCeDataAdapter da = new SqlCeDataAdapter(cmd);
            DataTable dt = new DataTable();
            da.Fill(dt);
            conn.Close();
            foreach (DataRow dr in dt.Rows)
            {
                gb = new GateControlBatch(dr);
            }
            return gb;
        }
        public void Batch_Add(List<GateControlBatch> batches, string domain)
        {
            SqlCeConnection conn = new SqlCeConnection(connStr);
            conn.Open();
            SqlCeCommand cmd = new SqlCeCommand();
            cmd.CommandText = cmdBatchAdd;
            cmd.Connection = conn;
            foreach (GateControlBatch gb in batches)
            {
                cmd.Parameters.Clear();
                cmd.Parameters.Add(new SqlCeParameter("@BatchID", gb.ID));
                cmd.Parameters.Add(new SqlCeParameter("@OrgID", gb.OrgID));
                // Description is cut to at most 200 characters and EventName to at most 50. For
                // example, a 230-character description is stored as its first 200. Both must be
                // non-null because their Length is read.
                cmd.Parameters.Add(new SqlCeParameter("@Description", gb.Description.Substring(0, Math.Min(gb.Description.Length, 200))));
                cmd.Parameters.Add(new SqlCeParameter("@IsDailyBatch", gb.IsDailyBatch));
                cmd.Parameters.Add(new SqlCeParameter("@EventID", gb.EventID));
                cmd.Parameters.Add(new SqlCeParameter("@EventName", gb.EventName.Substring(0, Math.Min(gb.EventName.Length, 50))));
                cmd.Parameters.Add(new SqlCeParameter("@EventDate", gb.EventDate));
                cmd.Parameters.Add(new SqlCeParameter("@TierID", gb.TierID));
                cmd.Parameters.Add(new SqlCeParameter("@PopulatedDateTime", gb.PopulatedDateTime));
                cmd.Parameters.Add(new SqlCeParameter("@ValidationType", gb.ValidationType));
                cmd.Parameters.Add(new SqlCeParameter("@Domain", domain));
                // Each item is inserted by its own ExecuteNonQuery. If one item fails, the items
                // before it are already in the table when the exception leaves the loop.
                cmd.ExecuteNonQuery();
            }
            conn.Close();
        }
        /// <summary>
        /// Inserts one batch with the same trimming as the list overload, then reads the row back.
        /// </summary>
        public void Batch_Add(ref GateControlBatch gb, string domain)
        {
            SqlCeConnection conn = new SqlCeConnection(connStr);
            conn.Open();
            SqlCeCommand cmd = new SqlCeCommand();
            cmd.CommandText = cmdBatchAdd;
            cmd.Parameters.Add(new SqlCeParameter("@BatchID", gb.ID));
            cmd.Parameters.Add(new SqlCeParameter("@OrgID", gb.OrgID));
            cmd.Parameters.Add(new SqlCeParameter("@Description", gb.Description.Substring(0, Math.Min(gb.Description.Length, 200))));
            cmd.Parameters.Add(new SqlCeParameter("@IsDailyBatch", gb.IsDailyBatch));
            cmd.Parameters.Add(new SqlCeParameter("@EventID", gb.EventID));
            cmd.Parameters.Add(new SqlCeParameter("@EventName", gb.EventName.Substring(0, Math.Min(gb.EventName.Length, 50))));
            cmd.Parameters.Add(new SqlCeParameter("@EventDate", gb.EventDate));
            cmd.Parameters.Add(new SqlCeParameter("@TierID", gb.TierID));
            cmd.Parameters.Add(new SqlCeParameter("@PopulatedDateTime", gb.PopulatedDateTime));
            cmd.Parameters.Add(new SqlCeParameter("@ValidationType", gb.ValidationType));
            cmd.Parameters.Add(new SqlCeParameter("@Domain", domain));
            cmd.Connection = conn;
            cmd.ExecuteNonQuery();
            conn.Close();
            // The caller's variable is replaced by the row Batch_Get reads back using gb.ID and
            // the domain. The caller therefore ends up holding a new object built from the table,
            // not the one it passed in.
            gb = Batch_Get(gb.ID, domain);
        }
        /// <summary>
        /// Each batch is matched on BatchID and domain. A batch with no matching row updates
        /// nothing and raises no error, and the loop moves on.
        /// </summary>
        public void Batch_Update(List<GateControlBatch> batches, string domain)
        {
            SqlCeConnection conn = new SqlCeConnection(connStr);
            conn.Open();
            SqlCeCommand cmd = new SqlCeCommand();
            cmd.CommandText = cmdBatchUpdate;
            cmd.Connection = conn;
            foreach (GateControlBatch gb in batches)
            {
                cmd.Parameters.Clear();
                cmd.Parameters.Add(new SqlCeParameter("@BatchID", gb.ID));
                // The same 200- and 50-character limits as Batch_Add apply, so updated text can
                // never be longer than inserted text.
                cmd.Parameters.Add(new SqlCeParameter("@Description", gb.Description.Substring(0, Math.Min(gb.Description.Length, 200))));
                cmd.Parameters.Add(new SqlCeParameter("@EventName", gb.EventName.Substring(0, Math.Min(gb.EventName.Length, 50))));
                cmd.Parameters.Add(new SqlCeParameter("@EventDate", gb.EventDate));
                cmd.Parameters.Add(new SqlCeParameter("@TierID", gb.TierID));
                cmd.Parameters.Add(new SqlCeParameter("@PopulatedDateTime", gb.PopulatedDateTime));
                cmd.Parameters.Add(new SqlCeParameter("@ValidationType", gb.ValidationType));
                cmd.Parameters.Add(new SqlCeParameter("@Domain", domain));
                cmd.ExecuteNonQuery();
            }
            conn.Close();
        }
        /// <summary>
        /// Single-batch form of the list update: same SET columns and trimming, but with its own
        /// connection.
        /// </summary>
        public void Batch_Update(GateControlBatch gb, string domain)
        {
            SqlCeConnection conn = new SqlCeConnection(connStr);
            conn.Open();
            SqlCeCommand cmd = new SqlCeCommand();
            cmd.CommandText = cmdBatchUpdate;
            cmd.Parameters.Add(new SqlCeParameter("@BatchID", gb.ID));
            cmd.Parameters.Add(new SqlCeParameter("@Description", gb.Description.Substring(0, Math.Min(gb.Description.Length, 200))));
            cmd.Parameters.Add(new SqlCeParameter("@EventName", gb.EventName.Substring(0, Math.Min(gb.EventName.Length, 50))));
            cmd.Parameters.Add(new SqlCeParameter("@EventDate", gb.EventDate));
            cmd.Parameters.Add(new SqlCeParameter("@TierID", gb.TierID));
            cmd.Parameters.Add(new SqlCeParameter("@PopulatedDateTime", gb.PopulatedDateTime));
            cmd.Parameters.Add(new SqlCeParameter("@ValidationType", gb.ValidationType));
            cmd.Parameters.Add(new SqlCeParameter("@Domain", domain));
            cmd.Connection = conn;
            cmd.ExecuteNonQuery();
            conn.Close();
        }
        /// <summary>
        /// Removes the GateControlBatch row that matches both the batch ID and the domain.
        /// </summary>
        public void Batch_Delete(int batchID, string domain)
        {
            SqlCeConnection conn = new SqlCeConnection(connStr);
            conn.Open();
            SqlCeCommand cmd = new SqlCeCommand();
            cmd.CommandText = cmdBatchDelete;
            cmd.Parameters.Add(new SqlCeParameter("@BatchID", batchID));
            cmd.Parameters.Add(new SqlCeParameter("@Domain", domain));
            cmd.Connection = conn;
            cmd.ExecuteNonQuery();
            conn.Close();
        }

        //VALID BARCODES
        public List<ValidBarcode> ValidBarcode_List(int internalBatchID, string barcode)
        {
            List<ValidBarcode> vbList = new List<ValidBarcode>();

            SqlCeConnection conn = new SqlCeConnection(connStr);
            conn.Open();
            SqlCeCommand cmd = new SqlCeCommand();

            cmd.CommandText = cmdValidBarcodeSelectForBatch;
            cmd.Parameters.Add(new SqlCeParameter("@InternalBatchID", internalBatchID));
            if(barcode != null)
            {
                cmd.CommandText = cmdValidBarcodeSelectForBarcode;
                cmd.Parameters.Add(new SqlCeParameter("@Barcode", barcode));
            }

            cmd.Connection = conn;
            SqlCeDataAdapter da = new SqlCeDataAdapter(cmd);
            DataTable dt = new DataTable();
            da.Fill(dt);
            conn.Close();
            foreach (DataRow dr in dt.Rows)
            {
                vbList.Add(new ValidBarcode(dr));
            }
            return vbList;
        }
        /// <summary>
        /// Deletes every valid barcode stored under the internal batch ID in one statement.
        /// </summary>
        public void ValidBarcode_Delete(int internalBatchID)
        {
            SqlCeConnection conn = new SqlCeConnection(connStr);
            conn.Open();
            SqlCeCommand cmd = new SqlCeCommand();

            cmd.CommandText = cmdValidBarcodeDeleteForBatch;
            cmd.Parameters.Add(new SqlCeParameter("@InternalBatchID", internalBatchID));

            cmd.Connection = conn;
            cmd.ExecuteNonQuery();
            conn.Close();
        }
        /// <summary>
        /// Inserts the list on one connection, clearing parameters per item as Batch_Add does.
        /// </summary>
        public void ValidBarcode_Add(List<ValidBarcode> vbList)
        {
            SqlCeConnection conn = new SqlCeConnection(connStr);
            conn.Open();
            SqlCeCommand cmd = new SqlCeCommand();
            cmd.CommandText = cmdValidBarcodeInsertForBatch;
            cmd.Connection = conn;
            foreach (ValidBarcode vb in vbList)
            {
                cmd.Parameters.Clear();
                // Barcode is kept to 50 characters and Message to 100. For example, a 60-character
                // barcode is stored as its first 50. Both must be non-null because their Length is
                // read.
                cmd.Parameters.Add(new SqlCeParameter("@Barcode", vb.Barcode.Substring(0, Math.Min(vb.Barcode.Length, 50))));
                cmd.Parameters.Add(new SqlCeParameter("@InternalBatchID", vb.InternalBatchID));
                cmd.Parameters.Add(new SqlCeParameter("@RedeemedDateTime", vb.RedeemedDateTime));
                cmd.Parameters.Add(new SqlCeParameter("@TicketPrintLogID", vb.TicketPrintLogID));
                cmd.Parameters.Add(new SqlCeParameter("@Message", vb.Message.Substring(0, Math.Min(vb.Message.Length,100))));
                cmd.ExecuteNonQuery();
            }
            conn.Close();
        }
        /// <summary>
        /// Writes only RedeemedDateTime, taken from vb, to the row whose ID matches vb.ID. All
        /// other columns are left as they are.
        /// </summary>
        public void ValidBarcode_UpdateRedeemedDT(ValidBarcode vb)
        {
            SqlCeConnection conn = new SqlCeConnection(connStr);
            conn.Open();
            SqlCeCommand cmd = new SqlCeCommand();
            cmd.CommandText = cmdValidBarcodeUpdateScanDT;
            cmd.Parameters.Add(new SqlCeParameter("@ValidBarcodeID", vb.ID));
            cmd.Parameters.Add(new SqlCeParameter("@RedeemedDateTime", vb.RedeemedDateTime));
            cmd.Connection = conn;
            cmd.ExecuteNonQuery();
            conn.Close();
        }

        //SCAN LOGS
        public List<ScanLogData> ScanLog_List(int internalBatchID)
        {
            return ScanLog_List(internalBatchID, -1, null);
        }
        public List<ScanLogData> ScanLog_List(int internalBatchID, int returnCode)
        {
            return ScanLog_List(internalBatchID, returnCode, null);
        }
        public List<ScanLogData> ScanLog_List(int internalBatchID, string barcode)
        {
            return ScanLog_List(internalBatchID, -1, barcode);
        }
        /// <summary>
        /// A non-empty barcode takes priority over returnCode. For example, (5, 2, "A1") runs the
        /// barcode query and ignores code 2, (5, 2, null) runs the code query, and (5, -1, null)
        /// lists the whole batch. Code 0 counts as a filter, while any code below -1 also lists the
        /// whole batch.
        /// </summary>
        private List<ScanLogData> ScanLog_List(int internalBatchID, int returnCode, string barcode)
        {
            List<ScanLogData> scanLogList = new List<ScanLogData>();

            SqlCeConnection conn = new SqlCeConnection(connStr);
            conn.Open();
            SqlCeCommand cmd = new SqlCeCommand();
            if (barcode != null && barcode != string.Empty)
            {
                cmd.CommandText = cmdScanLogsSelectForBatchBarcode;
                cmd.Parameters.Add(new SqlCeParameter("@InternalBatchID", internalBatchID));
                cmd.Parameters.Add(new SqlCeParameter("@Barcode", barcode));
            }
            else if (returnCode > -1)
            {
                cmd.CommandText = cmdScanLogsSelectForBatchReturnCode;
                cmd.Parameters.Add(new SqlCeParameter("@InternalBatchID", internalBatchID));
                cmd.Parameters.Add(new SqlCeParameter("@Code", returnCode));
            }
            else
            {
                cmd.CommandText = cmdScanLogsSelectForBatch;
                cmd.Parameters.Add(new SqlCeParameter("@InternalBatchID", internalBatchID));
            }

            cmd.Connection = conn;
            SqlCeDataAdapter da = new SqlCeDataAdapter(cmd);
            DataTable dt = new DataTable();
            da.Fill(dt);
            conn.Close();
            foreach (DataRow dr in dt.Rows)
            {
                scanLogList.Add(new ScanLogData(dr));
            }
            return scanLogList;
        }
        /// <summary>
        /// Barcode is cut to 50 characters and message to 100 before insertion, so neither may be
        /// null. The scan time is stored exactly as passed in.
        /// </summary>
        public void ScanLog_Add(int internalBatchID, string barcode, DateTime scanDateTime, int code, long ticketPrintLogID, int scanMode, string message)
        {
            SqlCeConnection conn = new SqlCeConnection(connStr);
            conn.Open();
            SqlCeCommand cmd = new SqlCeCommand();
            cmd.CommandText = cmdScanLogInsert;

            cmd.Parameters.Add(new SqlCeParameter("@InternalBatchID", internalBatchID));
            cmd.Parameters.Add(new SqlCeParameter("@Barcode", barcode.Substring(0, Math.Min(barcode.Length, 50))));
            cmd.Parameters.Add(new SqlCeParameter("@ScanDateTime", scanDateTime));
            cmd.Parameters.Add(new SqlCeParameter("@Code", code));
            cmd.Parameters.Add(new SqlCeParameter("@TicketPrintLogID", ticketPrintLogID));
            cmd.Parameters.Add(new SqlCeParameter("@ScanMode", scanMode));
            cmd.Parameters.Add(new SqlCeParameter("@Message", message.Substring(0, Math.Min(message.Length, 100))));

            cmd.Connection = conn;

            cmd.ExecuteNonQuery();
            conn.Close();
        }
        public void ScanLog_Delete(int internalBatchID, long scanLogID)
        {
            // When both IDs are 0 or below there is nothing to target, so the method returns
            // before opening a connection.
            if (internalBatchID <= 0 && scanLogID <= 0) return;
            SqlCeConnection conn = new SqlCeConnection(connStr);
            conn.Open();
            SqlCeCommand cmd = new SqlCeCommand();

            // A positive scanLogID takes priority. (3, 40) and (0, 40) both delete only log 40,
            // while (3, 0) deletes every scan log of internal batch 3.
            if (scanLogID > 0)
            {
                cmd.CommandText = cmdScanLogDelete;
                cmd.Parameters.Add(new SqlCeParameter("@ScanLogID", scanLogID));
            }
            else
            {
                cmd.CommandText = cmdScanLogsDeleteForBatch;
                cmd.Parameters.Add(new SqlCeParameter("@InternalBatchID", internalBatchID));
            }
            cmd.Connection = conn;

            cmd.ExecuteNonQuery();
            conn.Close();
        }
    }
}
