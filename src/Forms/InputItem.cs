/*
 * Wraps a text box and an icon in one control. Text changes and icon clicks are forwarded as
 * InputTextChanged and IconClick, with the item as sender. Focus that reaches the item is passed
 * on to the text box, so typed or scanned input always lands there.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace BelviMex.Forms
{
    /// <summary>
    /// The barcode field with an icon beside it. Focus given to the item lands in its text field,
    /// so a keyboard-wedge scanner types there.
    /// </summary>
    public class InputItem : UserControl
    {
        public event EventHandler InputTextChanged;
        public event EventHandler IconClick;

        public InputItem()
        {
            this.InitializeComponent();
            // Making the text box the active child gives it focus when focus enters the control.
            this.ActiveControl = this.txtValue;
        }

        #region Properties

        public string Value
        {
            get { return this.txtValue.Text; }
            set { this.txtValue.Text = value; }
        }

        #endregion

        #region Events

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            // The base call runs first, so GotFocus subscribers still fire before focus moves on
            // to the text box.
            this.txtValue.Focus();
        }

        private void txtValue_TextChanged(object sender, EventArgs e)
        {
            // With no subscribers the event is null, and invoking it would throw.
            if (this.InputTextChanged != null)
            {
                // The item, not the inner text box, is passed as sender.
                this.InputTextChanged(this, e);
            }
        }

        private void picIcon_Click(object sender, EventArgs e)
        {
            if (this.IconClick != null)
            {
                this.IconClick(this, e);
            }
        }

        #endregion

        #region Windows Form Designer generated code

        private System.Windows.Forms.PictureBox picIcon;
        private System.Windows.Forms.TextBox txtValue;

        private void InitializeComponent()
        {
            this.picIcon = new System.Windows.Forms.PictureBox();
            this.txtValue = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // picIcon
            // 
            this.picIcon.BackColor = System.Drawing.Color.White;
            this.picIcon.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.picIcon.Location = new System.Drawing.Point(1, 1);
            this.picIcon.Name = "picIcon";
            this.picIcon.Size = new System.Drawing.Size(32, 32);
            this.picIcon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.picIcon.Click += new System.EventHandler(this.picIcon_Click);
            // 
            // txtValue
            // 
            this.txtValue.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
            this.txtValue.Location = new System.Drawing.Point(39, 5);
            this.txtValue.Name = "txtValue";
            this.txtValue.Size = new System.Drawing.Size(186, 23);
            this.txtValue.TabIndex = 0;
            this.txtValue.TextChanged += new System.EventHandler(this.txtValue_TextChanged);
            // 
            // InputItem
            // 
            this.Controls.Add(this.txtValue);
            this.Controls.Add(this.picIcon);
            this.Name = "InputItem";
            this.Size = new System.Drawing.Size(228, 35);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
