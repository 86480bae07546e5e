/*
 * Shows one batch as a row. UpdateDisplay fills the two labels from the batch and picks the icon
 * from its ValidationType. Clicks on the picture or either label are re-raised as the control's
 * own Click, with the control as sender. That lets BatchList read the batch back from Tag.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using BelviMex.Properties;

namespace BelviMex.Forms
{
    /// <summary>
    /// Shows a batch: its description, event name and date, beside the image of its validation
    /// type. Click fires wherever the item is clicked.
    /// </summary>
    public class ClickItem : UserControl
    {
        public ClickItem()
        {
            this.InitializeComponent();
        }

        #region Methods

        public void UpdateDisplay(GateControlBatch batch, bool showImage)
        {
            this.lblDescription.Text = batch.Description;
            // The event name and the formatted date are joined by a newline, so they fill the two
            // lines of the 28 px label. The date shows month, day, a two-digit year and a 12-hour
            // time with AM or PM.
            this.lblEvent.Text = batch.EventName + "\n" + batch.EventDate.ToString("M/d/yy h:mm tt");
            this.picType.Visible = showImage;
            // Only 2 and 1 get their own images; Live (0) and any other value fall through to the
            // live image.
            if (batch.ValidationType == (int)ValidationType.OnDeviceRecord)
            {
                this.UpdateImage(Resources.ondevicerecord);
            }
            else if (batch.ValidationType == (int)ValidationType.OnDeviceValidate)
            {
                this.UpdateImage(Resources.download);
            }
            else
            {
                this.UpdateImage(Resources.live);
            }
        }

        public void UpdateImage(Image image)
        {
            this.picType.Image = image;
        }

        #endregion

        #region Events

        private void Part_Click(object sender, EventArgs e)
        {
            // OnClick raises Click with this control as sender, not the label or picture that was
            // actually clicked.
            this.OnClick(e);
        }

        #endregion

        #region Windows Form Designer generated code

        private System.Windows.Forms.PictureBox picType;
        private System.Windows.Forms.Label lblDescription;
        private System.Windows.Forms.Label lblEvent;

        private void InitializeComponent()
        {
            this.picType = new System.Windows.Forms.PictureBox();
            this.lblDescription = new System.Windows.Forms.Label();
            this.lblEvent = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // picType
            // 
            this.picType.Location = new System.Drawing.Point(3, 8);
            this.picType.Name = "picType";
            this.picType.Size = new System.Drawing.Size(32, 32);
            this.picType.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.picType.Click += new System.EventHandler(this.Part_Click);
            // 
            // lblDescription
            // 
            this.lblDescription.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.lblDescription.Location = new System.Drawing.Point(41, 2);
            this.lblDescription.Name = "lblDescription";
            this.lblDescription.Size = new System.Drawing.Size(184, 16);
            this.lblDescription.Click += new System.EventHandler(this.Part_Click);
            // 
            // lblEvent
            // 
            this.lblEvent.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.lblEvent.Location = new System.Drawing.Point(41, 18);
            this.lblEvent.Name = "lblEvent";
            this.lblEvent.Size = new System.Drawing.Size(184, 28);
            this.lblEvent.Click += new System.EventHandler(this.Part_Click);
            // 
            // ClickItem
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.lblEvent);
            this.Controls.Add(this.lblDescription);
            this.Controls.Add(this.picType);
            this.Name = "ClickItem";
            this.Size = new System.Drawing.Size(228, 49);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
