namespace BelviMex.Forms
{
    partial class Settings
    {
        private System.ComponentModel.IContainer components = null;

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.lblExit = new System.Windows.Forms.Label();
            this.btnExit = new System.Windows.Forms.PictureBox();
            this.navBackground = new System.Windows.Forms.PictureBox();
            this.label1 = new System.Windows.Forms.Label();
            this.liVolume = new LabelItem();
            this.liUpload = new LabelItem();
            this.liFirstValid = new LabelItem();
            this.liPromptForVerifyOnly = new LabelItem();
            this.liDownload = new LabelItem();
            this.liBatchStats = new LabelItem();
            this.liChangeMode = new LabelItem();
            this.SuspendLayout();
            // 
            // lblExit
            // 
            this.lblExit.BackColor = System.Drawing.Color.Black;
            this.lblExit.Font = new System.Drawing.Font("Tahoma", 7F, System.Drawing.FontStyle.Regular);
            this.lblExit.ForeColor = System.Drawing.Color.White;
            this.lblExit.Location = new System.Drawing.Point(3, 281);
            this.lblExit.Name = "lblExit";
            this.lblExit.Size = new System.Drawing.Size(38, 12);
            this.lblExit.Text = "Exit";
            this.lblExit.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // btnExit
            // 
            this.btnExit.Location = new System.Drawing.Point(6, 246);
            this.btnExit.Name = "btnExit";
            this.btnExit.Size = new System.Drawing.Size(32, 32);
            this.btnExit.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.btnExit.Click += new System.EventHandler(this.btnExit_Click);
            // 
            // navBackground
            // 
            this.navBackground.Location = new System.Drawing.Point(0, 244);
            this.navBackground.Name = "navBackground";
            this.navBackground.Size = new System.Drawing.Size(240, 50);
            this.navBackground.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            // 
            // label1
            // 
            this.label1.BackColor = System.Drawing.Color.Black;
            this.label1.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.label1.ForeColor = System.Drawing.Color.FromArgb(85, 149, 207);
            this.label1.Location = new System.Drawing.Point(192, 281);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(41, 12);
            this.label1.Text = "v6.11";
            this.label1.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // liVolume
            // 
            this.liVolume.BackColor = System.Drawing.Color.White;
            this.liVolume.Location = new System.Drawing.Point(5, 2);
            this.liVolume.Name = "liVolume";
            this.liVolume.Size = new System.Drawing.Size(228, 35);
            this.liVolume.TabIndex = 19;
            this.liVolume.Value = "Volume";
            this.liVolume.Click += new System.EventHandler(this.liVolume_Click);
            // 
            // liUpload
            // 
            this.liUpload.BackColor = System.Drawing.Color.White;
            this.liUpload.Location = new System.Drawing.Point(5, 36);
            this.liUpload.Name = "liUpload";
            this.liUpload.Size = new System.Drawing.Size(228, 35);
            this.liUpload.TabIndex = 23;
            this.liUpload.Value = "Upload All Scans";
            this.liUpload.Click += new System.EventHandler(this.liUpload_Click);
            // 
            // liFirstValid
            // 
            this.liFirstValid.BackColor = System.Drawing.Color.White;
            this.liFirstValid.Location = new System.Drawing.Point(5, 70);
            this.liFirstValid.Name = "liFirstValid";
            this.liFirstValid.Size = new System.Drawing.Size(228, 35);
            this.liFirstValid.TabIndex = 33;
            this.liFirstValid.Value = "Accept Missing Barcode";
            this.liFirstValid.Click += new System.EventHandler(this.liFirstValid_Click);
            // 
            // liPromptForVerifyOnly
            // 
            this.liPromptForVerifyOnly.BackColor = System.Drawing.Color.White;
            this.liPromptForVerifyOnly.Location = new System.Drawing.Point(5, 104);
            this.liPromptForVerifyOnly.Name = "liPromptForVerifyOnly";
            this.liPromptForVerifyOnly.Size = new System.Drawing.Size(228, 35);
            this.liPromptForVerifyOnly.TabIndex = 37;
            this.liPromptForVerifyOnly.Value = "Prompt For Verify Only ";
            this.liPromptForVerifyOnly.Click += new System.EventHandler(this.liPromptForVerifyOnly_Click);
            // 
            // liDownload
            // 
            this.liDownload.BackColor = System.Drawing.Color.White;
            this.liDownload.Location = new System.Drawing.Point(5, 138);
            this.liDownload.Name = "liDownload";
            this.liDownload.Size = new System.Drawing.Size(228, 35);
            this.liDownload.TabIndex = 24;
            this.liDownload.Value = "Download All Data";
            this.liDownload.Click += new System.EventHandler(this.liDownload_Click);
            // 
            // liBatchStats
            // 
            this.liBatchStats.BackColor = System.Drawing.Color.White;
            this.liBatchStats.Location = new System.Drawing.Point(5, 172);
            this.liBatchStats.Name = "liBatchStats";
            this.liBatchStats.Size = new System.Drawing.Size(228, 35);
            this.liBatchStats.TabIndex = 29;
            this.liBatchStats.Value = "Batch Statistics";
            this.liBatchStats.Visible = false;
            this.liBatchStats.Click += new System.EventHandler(this.liBatchStats_Click);
            // 
            // liChangeMode
            // 
            this.liChangeMode.BackColor = System.Drawing.Color.White;
            this.liChangeMode.Location = new System.Drawing.Point(5, 206);
            this.liChangeMode.Name = "liChangeMode";
            this.liChangeMode.Size = new System.Drawing.Size(228, 35);
            this.liChangeMode.TabIndex = 25;
            this.liChangeMode.Value = "Scan Mode: ";
            this.liChangeMode.Visible = false;
            this.liChangeMode.Click += new System.EventHandler(this.liChangeMode_Click);
            // 
            // Settings
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.BackColor = System.Drawing.Color.FromArgb(85, 149, 207);
            this.ClientSize = new System.Drawing.Size(240, 294);
            this.ControlBox = false;
            this.Controls.Add(this.label1);
            this.Controls.Add(this.liVolume);
            this.Controls.Add(this.lblExit);
            this.Controls.Add(this.btnExit);
            this.Controls.Add(this.liUpload);
            this.Controls.Add(this.liFirstValid);
            this.Controls.Add(this.liPromptForVerifyOnly);
            this.Controls.Add(this.liDownload);
            this.Controls.Add(this.liBatchStats);
            this.Controls.Add(this.liChangeMode);
            this.Controls.Add(this.navBackground);
            this.Name = "Settings";
            this.Text = "ATS: Settings";
            this.Load += new System.EventHandler(this.Settings_Load);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Label lblExit;
        private System.Windows.Forms.PictureBox btnExit;
        private System.Windows.Forms.PictureBox navBackground;
        private LabelItem liVolume;
        private LabelItem liUpload;
        private LabelItem liDownload;
        private LabelItem liChangeMode;
        private LabelItem liBatchStats;
        private LabelItem liFirstValid;
        private LabelItem liPromptForVerifyOnly;
        private System.Windows.Forms.Label label1;
    }
}
