/*
 * Shows a settings screen whose items reflect HHSettings.Manager and change it. The constructor
 * reads the current settings once to choose each item's icon and caption, and lays the items out
 * according to the batch it is given. Clicking an item does one of two things. It may cycle or
 * toggle a setting, update that item's caption or icon, and save, or it may open a modal WaitForm
 * that uploads, downloads or shows statistics for that batch. Every item reads and writes the
 * shared singleton, so changes made here are seen by the rest of the program at once.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace BelviMex.Forms
{
    public partial class Settings : Form
    {
        /// <summary>
        /// Batch passed to the constructor, possibly null. It decides which items are shown and is
        /// handed to every WaitForm opened from this screen.
        /// </summary>
        private GateControlBatch currentBatch;

        /// <summary>
        /// Icons and captions are set from the settings only here; after that each click handler
        /// keeps its own item in step. With a null batch the designer defaults stay: Download
        /// shows, while Batch Statistics and Scan Mode stay hidden.
        /// </summary>
        public Settings(GateControlBatch batch)
        {
            InitializeComponent();
            btnExit.Image = Properties.Resources.exit;
            navBackground.Image = Properties.Resources.NavBG;

            //setup volume
            if (HHSettings.Manager.ResultVolume == Volume.HIGH)
            {
                liVolume.MyIcon = Properties.Resources.volumehigh;
                liVolume.Value = "Volume : High";
            }
            else if (HHSettings.Manager.ResultVolume == Volume.MEDIUM)
            {
                liVolume.MyIcon = Properties.Resources.volumemedium;
                liVolume.Value = "Volume : Medium";
            }
            else if (HHSettings.Manager.ResultVolume == Volume.LOW)
            {
                liVolume.MyIcon = Properties.Resources.volumelow;
                liVolume.Value = "Volume : Low";
            }
            else
            {
                //OFF
                liVolume.MyIcon = Properties.Resources.volumemute;
                // Covers Volume.OFF and any other value not matched above.
                liVolume.Value = "Volume : Mute";
            }
            if (HHSettings.Manager.DownloadFirstScanValid)
            {
                liFirstValid.MyIcon = Properties.Resources.ThumbsUp;
            }
            else
            {
                liFirstValid.MyIcon = Properties.Resources.ThumbsDown;
            }
            if (HHSettings.Manager.VerifyOnlyPrompt)
            {
                liPromptForVerifyOnly.MyIcon = Properties.Resources.ThumbsUp;
            }
            else
            {
                liPromptForVerifyOnly.MyIcon = Properties.Resources.ThumbsDown;
            }
            liUpload.MyIcon = Properties.Resources.upload;
            liDownload.MyIcon = Properties.Resources.download;
            liBatchStats.MyIcon = Properties.Resources.stats;

            this.currentBatch = batch;
            if (this.currentBatch != null)
            {
                liUpload.Value = "Upload Scans";

                // Only an OnDeviceValidate batch keeps Download, relabelled with the batch's
                // populated time. Any other type hides Download and moves the items below up one
                // slot. With the designer positions, Scan Mode goes from y=206 to 172 and Batch
                // Statistics from 172 to 138. Scan Mode must copy the stats position before stats
                // moves, or both would end up at 138.
                if (this.currentBatch.ValidationType == (int)ValidationType.OnDeviceValidate)
                {
                    //DB
                    liDownload.Value = "Downloaded: " + currentBatch.PopulatedDateTime.ToString("M/d/yy h:mmt");
                }
                else
                {
                    //Swap chg mode and batch stats
                    this.liChangeMode.Location = new Point(this.liBatchStats.Location.X, this.liBatchStats.Location.Y);
                    this.liBatchStats.Location = new Point(this.liDownload.Location.X, this.liDownload.Location.Y);
                    this.liDownload.Visible = false;

                }

                // Only Live batches offer the mode switch. The caption follows the global
                // ScanMode, not anything stored on the batch.
                if (this.currentBatch.ValidationType == (int)ValidationType.Live)
                {
                    this.liChangeMode.Visible = true;
                    if (HHSettings.Manager.ScanMode == ValidationType.Live)
                    {
                        liChangeMode.MyIcon = Properties.Resources.live;
                        liChangeMode.Value = "Scan Mode: Live";
                    }
                    else
                    {
                        liChangeMode.MyIcon = Properties.Resources.ondevicerecord;
                        liChangeMode.Value = "Scan Mode: Verify Only";
                    }
                }
                else
                {
                    //webonly
                    this.liChangeMode.Visible = false;
                }
                // Statistics are offered for any non-null batch, so liBatchStats_Click only runs
                // when currentBatch is set.
                this.liBatchStats.Visible = true;
            }

        }

        #region Protected Helpers

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Event Handlers
        private void btnExit_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void Settings_Load(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Steps through MEDIUM → HIGH → OFF → LOW → MEDIUM, one step per click, keeping icon and
        /// caption matched to the new value.
        /// </summary>
        private void liVolume_Click(object sender, EventArgs e)
        {
            if (HHSettings.Manager.ResultVolume == Volume.MEDIUM)
            {
                HHSettings.Manager.ResultVolume = Volume.HIGH;
                liVolume.MyIcon = Properties.Resources.volumehigh;
                liVolume.Value = "Volume : High";
            }
            else if (HHSettings.Manager.ResultVolume == Volume.HIGH)
            {
                HHSettings.Manager.ResultVolume = Volume.OFF;
                liVolume.MyIcon = Properties.Resources.volumemute;
                liVolume.Value = "Volume : Mute";
            }
            else if (HHSettings.Manager.ResultVolume == Volume.OFF)
            {
                HHSettings.Manager.ResultVolume = Volume.LOW;
                liVolume.MyIcon = Properties.Resources.volumelow;
                liVolume.Value = "Volume : Low";
            }
            else if (HHSettings.Manager.ResultVolume == Volume.LOW)
            {
                HHSettings.Manager.ResultVolume = Volume.MEDIUM;
                liVolume.MyIcon = Properties.Resources.volumemedium;
                liVolume.Value = "Volume : Medium";
            }
            // Runs even when no branch matched, in which case the unchanged volume is written
            // back.
            HHSettings.Manager.Save();
        }

        /// <summary>
        /// ShowDialog blocks until the wait form closes. The Upload item is always visible, so
        /// currentBatch may be null here.
        /// </summary>
        private void liUpload_Click(object sender, EventArgs e)
        {
            WaitForm wf = new WaitForm(WaitForm.MyAction.UploadData, this.currentBatch);
            wf.ShowDialog();
        }

        private void liDownload_Click(object sender, EventArgs e)
        {
            WaitForm wf = new WaitForm(WaitForm.MyAction.DownloadData, this.currentBatch);
            wf.ShowDialog();

        }

        /// <summary>
        /// Checks the global ScanningBatch, not currentBatch. ScanMode is neither read nor written
        /// by HHSettings.Load or Save, so there is no Save call. The chosen mode lasts only while
        /// the process runs.
        /// </summary>
        private void liChangeMode_Click(object sender, EventArgs e)
        {
            if (HHSettings.Manager.ScanningBatch.ValidationType == (int)ValidationType.Live)
            {
                //Web Mode
                if (HHSettings.Manager.ScanMode == ValidationType.OnDeviceRecord)
                {
                    // Goes Live only after CheckConnection.Web succeeds with the test and API
                    // URLs. On failure ScanMode is left as it was.
                    if (CheckConnection.Web(HHSettings.Manager.APITestURL, HHSettings.Manager.APIUrl))
                    {
                        ///switch to live automatically
                        HHSettings.Manager.ScanMode = ValidationType.Live;
                        liChangeMode.MyIcon = Properties.Resources.live;
                        liChangeMode.Value = "Scan Mode: Live";
                    }
                    else
                    {
                        MessageBox.Show("Unable to establish a connection.");
                    }
                }
                else
                {
                    // Reached for any mode other than OnDeviceRecord. Answering No leaves the mode
                    // and the item unchanged.
                    if (DialogResult.Yes == MessageBox.Show("Are you sure you want to switch to Offline Verify Only Mode?", "Question", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1))
                    {
                        HHSettings.Manager.ScanMode = ValidationType.OnDeviceRecord;
                        liChangeMode.MyIcon = Properties.Resources.ondevicerecord;
                        liChangeMode.Value = "Scan Mode: Verify Only";
                    }
                }
            }
        }

        private void liBatchStats_Click(object sender, EventArgs e)
        {
            WaitForm wf = new WaitForm(WaitForm.MyAction.BatchStats, this.currentBatch);
            wf.ShowDialog();
        }

        /// <summary>
        /// Flips the flag, sets the icon from the new value and saves at once.
        /// </summary>
        private void liFirstValid_Click(object sender, EventArgs e)
        {
            HHSettings.Manager.DownloadFirstScanValid = !HHSettings.Manager.DownloadFirstScanValid;
            if (HHSettings.Manager.DownloadFirstScanValid)
            {
                liFirstValid.MyIcon = Properties.Resources.ThumbsUp;
            }
            else
            {
                liFirstValid.MyIcon = Properties.Resources.ThumbsDown;
            }
            HHSettings.Manager.Save();
        }

        /// <summary>
        /// Same toggle, icon and save steps as liFirstValid_Click, applied to VerifyOnlyPrompt.
        /// </summary>
        private void liPromptForVerifyOnly_Click(object sender, EventArgs e)
        {
            HHSettings.Manager.VerifyOnlyPrompt = !HHSettings.Manager.VerifyOnlyPrompt;
            if (HHSettings.Manager.VerifyOnlyPrompt)
            {
                liPromptForVerifyOnly.MyIcon = Properties.Resources.ThumbsUp;
            }
            else
            {
                liPromptForVerifyOnly.MyIcon = Properties.Resources.ThumbsDown;
            }
            HHSettings.Manager.Save();
        }
        #endregion
    }
}
