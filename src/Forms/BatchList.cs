/*
 * Rebuilds its list of batches on load and again after each modal dialog closes: the refresh wait
 * form, settings, and the scan screen. Each rebuild queries the database with the shared scanning
 * org and domain from HHSettings.Manager and stores the result back there as BatchList. Every row
 * is a ClickItem whose Tag holds its batch. Clicking a row sets ScanningBatch and opens Scan
 * modally. Sign Out resets the shared settings and closes the form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace BelviMex.Forms
{
    /// <summary>
    /// Lists the stored batches of the scanning org. Picking one makes it the scanning batch and
    /// opens the scan screen, whose Exit comes back here.
    /// </summary>
    public class BatchList : Form
    {
        public BatchList()
        {
            this.InitializeComponent();
        }

        #region Events

        private void BatchList_Load(object sender, EventArgs e)
        {
            this.ListBatches();
        }

        private void miRefresh_Click(object sender, EventArgs e)
        {
            WaitForm wf = new WaitForm(WaitForm.MyAction.RefreshBatches, null);
            wf.ShowDialog();
            // ShowDialog blocks until the wait form closes, so the list is rebuilt only after the
            // refresh has ended.
            this.ListBatches();
        }

        private void miSettings_Click(object sender, EventArgs e)
        {
            Settings settings = new Settings(null);
            settings.ShowDialog();
            // ListBatches reads the scanning org and domain afresh, so the list follows any change
            // made while the settings dialog was open.
            this.ListBatches();
        }

        private void miSignOut_Click(object sender, EventArgs e)
        {
            // The settings are reset before Close, so they are already cleared when this form's
            // closing events run.
            HHSettings.Manager.Reset();
            this.Close();
        }

        private void ciBatch_Click(object sender, EventArgs e)
        {
            // The sender is the ClickItem itself, because ClickItem re-raises clicks on its parts
            // as its own Click. Its Tag is the batch that ListBatches stored, so no index lookup
            // is needed.
            HHSettings.Manager.ScanningBatch = (GateControlBatch)((ClickItem)sender).Tag;
            Scan scan = new Scan();
            scan.ShowDialog();
            // The list is rebuilt after the scan screen closes.
            this.ListBatches();
        }

        #endregion

        #region Methods

        private void ListBatches()
        {
            HHSettings.Manager.BatchList = HHDB.Manager.Batch_ListForOrgID(HHSettings.Manager.ScanningOrg, HHSettings.Manager.Domain);
            // Clearing first keeps each rebuild from stacking new rows over the old ones.
            this.pnlBatches.Controls.Clear();
            for (int i = 0; i < HHSettings.Manager.BatchList.Count; i++)
            {
                ClickItem ciBatch = new ClickItem();
                // Rows sit 50 px apart and each item is 49 px high, leaving a 1 px gap; the third
                // batch (i = 2) lands at y = 100. Rows past the 244 px panel height are reached
                // through AutoScroll.
                ciBatch.Location = new Point(0, i * 50);
                ciBatch.Tag = HHSettings.Manager.BatchList[i];
                ciBatch.UpdateDisplay(HHSettings.Manager.BatchList[i], true);
                ciBatch.Click += new EventHandler(this.ciBatch_Click);
                this.pnlBatches.Controls.Add(ciBatch);
            }
        }

        #endregion

        #region Windows Form Designer generated code

        private System.Windows.Forms.Label lblTitle;
        private System.Windows.Forms.Panel pnlBatches;
        private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.MenuItem miRefresh;
        private System.Windows.Forms.MenuItem miSettings;
        private System.Windows.Forms.MenuItem miSignOut;

        private void InitializeComponent()
        {
            this.lblTitle = new System.Windows.Forms.Label();
            this.pnlBatches = new System.Windows.Forms.Panel();
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.miRefresh = new System.Windows.Forms.MenuItem();
            this.miSettings = new System.Windows.Forms.MenuItem();
            this.miSignOut = new System.Windows.Forms.MenuItem();
            this.SuspendLayout();
            // 
            // lblTitle
            // 
            this.lblTitle.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.lblTitle.ForeColor = System.Drawing.Color.White;
            this.lblTitle.Location = new System.Drawing.Point(5, 3);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new System.Drawing.Size(228, 18);
            this.lblTitle.Text = "Select Batch";
            this.lblTitle.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // pnlBatches
            // 
            this.pnlBatches.AutoScroll = true;
            this.pnlBatches.Location = new System.Drawing.Point(5, 24);
            this.pnlBatches.Name = "pnlBatches";
            this.pnlBatches.Size = new System.Drawing.Size(230, 244);
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.miRefresh);
            this.mainMenu1.MenuItems.Add(this.miSettings);
            this.mainMenu1.MenuItems.Add(this.miSignOut);
            // 
            // miRefresh
            // 
            this.miRefresh.Text = "Refresh";
            this.miRefresh.Click += new System.EventHandler(this.miRefresh_Click);
            // 
            // miSettings
            // 
            this.miSettings.Text = "Settings";
            this.miSettings.Click += new System.EventHandler(this.miSettings_Click);
            // 
            // miSignOut
            // 
            this.miSignOut.Text = "Sign Out";
            this.miSignOut.Click += new System.EventHandler(this.miSignOut_Click);
            // 
            // BatchList
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.FromArgb(85, 149, 207);
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.pnlBatches);
            this.Controls.Add(this.lblTitle);
            this.Menu = this.mainMenu1;
            this.MinimizeBox = false;
            this.Name = "BatchList";
            this.Text = "ATS: Batches";
            this.Load += new System.EventHandler(this.BatchList_Load);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
