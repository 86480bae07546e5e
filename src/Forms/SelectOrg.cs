/*
 * Builds its rows from Orgs_List, using the shared RegionalOrgID and Domain, on load and after a
 * refresh. Unlike BatchList, the fetched list is kept only in the rows' Tags, not in the settings.
 * Clicking a row stores only the org's ID as ScanningOrg, saves the settings, raises OrgSelected
 * and closes the form, in that order.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace BelviMex.Forms
{
    /// <summary>
    /// Lists the stored organizations of the signed-in region and domain. Picking one makes it the
    /// scanning org, saves the settings, raises OrgSelected and closes.
    /// </summary>
    public class SelectOrg : Form
    {
        public event EventHandler OrgSelected;

        public SelectOrg()
        {
            this.InitializeComponent();
        }

        #region Events

        private void SelectOrg_Load(object sender, EventArgs e)
        {
            this.ListOrgs();
        }

        private void miRefresh_Click(object sender, EventArgs e)
        {
            WaitForm wf = new WaitForm(WaitForm.MyAction.RefreshOrgs, null);
            wf.ShowDialog();
            // ShowDialog blocks until the refresh ends, and only then are the rows rebuilt.
            this.ListOrgs();
        }

        private void liOrg_Click(object sender, EventArgs e)
        {
            // Only the OrgID of the tagged Organization is kept in the settings.
            HHSettings.Manager.ScanningOrg = ((Organization)((LabelItem)sender).Tag).OrgID;
            // The new org is set and saved before OrgSelected fires and before the form closes.
            HHSettings.Manager.Save();
            // With no subscribers the event is null, and invoking it would throw.
            if (this.OrgSelected != null)
            {
                this.OrgSelected(this, e);
            }
            this.Close();
        }

        #endregion

        #region Methods

        private void ListOrgs()
        {
            List<Organization> orgs = HHDB.Manager.Orgs_List(HHSettings.Manager.RegionalOrgID, HHSettings.Manager.Domain);
            // An empty result leaves the panel blank after this clear.
            this.pnlOrgs.Controls.Clear();
            for (int i = 0; i < orgs.Count; i++)
            {
                LabelItem liOrg = new LabelItem();
                // LabelItem sets no back colour of its own, so white is set here to stand the rows
                // apart from the blue form.
                liOrg.BackColor = Color.White;
                // Rows sit 36 px apart and each item is 35 px high, leaving a 1 px gap; the fourth
                // org (i = 3) lands at y = 108.
                liOrg.Location = new Point(0, i * 36);
                liOrg.Tag = orgs[i];
                liOrg.Value = orgs[i].Name;
                liOrg.Click += new EventHandler(this.liOrg_Click);
                this.pnlOrgs.Controls.Add(liOrg);
            }
        }

        #endregion

        #region Windows Form Designer generated code

        private System.Windows.Forms.Label lblTitle;
        private System.Windows.Forms.Panel pnlOrgs;
        private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.MenuItem miRefresh;

        private void InitializeComponent()
        {
            this.lblTitle = new System.Windows.Forms.Label();
            this.pnlOrgs = new System.Windows.Forms.Panel();
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.miRefresh = new System.Windows.Forms.MenuItem();
            this.SuspendLayout();
            // 
            // lblTitle
            // 
            this.lblTitle.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.lblTitle.ForeColor = System.Drawing.Color.White;
            this.lblTitle.Location = new System.Drawing.Point(5, 3);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new System.Drawing.Size(228, 18);
            this.lblTitle.Text = "Select Organization";
            this.lblTitle.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // pnlOrgs
            // 
            this.pnlOrgs.AutoScroll = true;
            this.pnlOrgs.Location = new System.Drawing.Point(5, 24);
            this.pnlOrgs.Name = "pnlOrgs";
            this.pnlOrgs.Size = new System.Drawing.Size(230, 244);
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.miRefresh);
            // 
            // miRefresh
            // 
            this.miRefresh.Text = "Refresh";
            this.miRefresh.Click += new System.EventHandler(this.miRefresh_Click);
            // 
            // SelectOrg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.FromArgb(85, 149, 207);
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.pnlOrgs);
            this.Controls.Add(this.lblTitle);
            this.Menu = this.mainMenu1;
            this.MinimizeBox = false;
            this.Name = "SelectOrg";
            this.Text = "ATS: Organizations";
            this.Load += new System.EventHandler(this.SelectOrg_Load);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
