/*
 * A row with an icon and one line of text. MyIcon and Value pass straight through to the child
 * controls. Clicks on either part are re-raised as the row's own Click with the row as sender,
 * which SelectOrg relies on to read the row's Tag.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace BelviMex.Forms
{
    /// <summary>
    /// A row with an icon and one line of text. Click fires wherever the row is clicked.
    /// </summary>
    public class LabelItem : UserControl
    {
        public LabelItem()
        {
            this.InitializeComponent();
        }

        #region Properties

        public Image MyIcon
        {
            get { return this.picIcon.Image; }
            set { this.picIcon.Image = value; }
        }

        public string Value
        {
            get { return this.lblValue.Text; }
            set { this.lblValue.Text = value; }
        }

        #endregion

        #region Events

        private void Part_Click(object sender, EventArgs e)
        {
            // This raises Click with the row as sender, not the picture or label that was clicked.
            this.OnClick(e);
        }

        #endregion

        #region Windows Form Designer generated code

        private System.Windows.Forms.PictureBox picIcon;
        private System.Windows.Forms.Label lblValue;

        private void InitializeComponent()
        {
            this.picIcon = new System.Windows.Forms.PictureBox();
            this.lblValue = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // picIcon
            // 
            this.picIcon.Location = new System.Drawing.Point(3, 1);
            this.picIcon.Name = "picIcon";
            this.picIcon.Size = new System.Drawing.Size(32, 32);
            this.picIcon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.picIcon.Click += new System.EventHandler(this.Part_Click);
            // 
            // lblValue
            // 
            this.lblValue.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.lblValue.Location = new System.Drawing.Point(41, 8);
            this.lblValue.Name = "lblValue";
            this.lblValue.Size = new System.Drawing.Size(184, 18);
            this.lblValue.Click += new System.EventHandler(this.Part_Click);
            // 
            // LabelItem
            // 
            this.Controls.Add(this.lblValue);
            this.Controls.Add(this.picIcon);
            this.Name = "LabelItem";
            this.Size = new System.Drawing.Size(228, 35);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
