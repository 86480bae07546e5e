/*
 * A dialog whose AcceptButton is OK, so pressing Enter in the field also closes it with
 * DialogResult.OK. Barcode reads the text box directly, so callers read it after ShowDialog
 * returns.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace BelviMex.Forms
{
    /// <summary>
    /// Takes a barcode typed by hand. OK closes the dialog with DialogResult.OK.
    /// </summary>
    public class ManualEntry : Form
    {
        public ManualEntry()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// This reads the text box directly, so it holds whatever was typed, including an empty
        /// string.
        /// </summary>
        public string Barcode
        {
            get { return this.txtBarcode.Text; }
        }

        #region Windows Form Designer generated code

        private System.Windows.Forms.Label lblBarcode;
        private System.Windows.Forms.TextBox txtBarcode;
        private System.Windows.Forms.Button btnOK;

        private void InitializeComponent()
        {
            this.lblBarcode = new System.Windows.Forms.Label();
            this.txtBarcode = new System.Windows.Forms.TextBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblBarcode
            // 
            this.lblBarcode.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.lblBarcode.ForeColor = System.Drawing.Color.White;
            this.lblBarcode.Location = new System.Drawing.Point(5, 10);
            this.lblBarcode.Name = "lblBarcode";
            this.lblBarcode.Size = new System.Drawing.Size(228, 18);
            this.lblBarcode.Text = "Enter Barcode";
            // 
            // txtBarcode
            // 
            this.txtBarcode.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
            this.txtBarcode.Location = new System.Drawing.Point(5, 32);
            this.txtBarcode.Name = "txtBarcode";
            this.txtBarcode.Size = new System.Drawing.Size(228, 23);
            this.txtBarcode.TabIndex = 0;
            // 
            // btnOK
            // 
            this.btnOK.BackColor = System.Drawing.Color.White;
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular);
            this.btnOK.Location = new System.Drawing.Point(161, 62);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(72, 20);
            this.btnOK.TabIndex = 1;
            this.btnOK.Text = "OK";
            // 
            // ManualEntry
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.FromArgb(85, 149, 207);
            this.ClientSize = new System.Drawing.Size(240, 294);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.txtBarcode);
            this.Controls.Add(this.lblBarcode);
            this.MinimizeBox = false;
            this.Name = "ManualEntry";
            this.Text = "ATS: Manual Entry";
            this.ResumeLayout(false);
        }

        #endregion
    }
}
