/*
 * Runs the scanning screen for the batch in HHSettings.Manager.ScanningBatch. Each scanned or
 * typed barcode ends in ValidateBarcode, which checks it by ScanMode: against the downloaded
 * barcode table, against earlier scan logs of the batch, or through the web service. It then shows
 * a colour, image, message and sound for the result. Load picks the mode from the batch, fills the
 * shared ScanMessages table and seeds the counters from stored logs. Timers share the form's state
 * with the PowerUp handler, skipPowerUp and poweredUpCheck, which decide whether a live scan after
 * a resume first reruns the connection wait.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using OpenNETCF.WindowsCE;
using BelviMex.Properties;

namespace BelviMex.Forms
{
    public class Scan : Form
    {
        /// <summary>
        /// Per-result counters: ValidateBarcode raises them by result group, and ResetScanLogCounts
        /// rebuilds them from stored logs after load, upload and stats.
        /// </summary>
        private int ValidScanCount;
        private int ReScanCount;
        private int NotValidScanCount;
        private int TotalStoredScanLogs;

        /// <summary>
        /// Set by the PowerUp handler when the device resumes while the idle timer is off. A live
        /// scan that then gets error 9999 restarts the connection wait instead of prompting.
        /// Cleared after each live attempt and by PowerUpConnectionCheck.
        /// </summary>
        private bool poweredUpCheck;
        /// <summary>
        /// Start of the current connection wait; timerPowerUp gives up once 50 seconds have passed
        /// since it.
        /// </summary>
        private DateTime powerupDateTime;
        /// <summary>
        /// True only for a wait started from Load. timerPowerUp then shows the wait text without
        /// the resume text, and the flag is cleared when the wait ends either way.
        /// </summary>
        private bool checkConnection;
        /// <summary>
        /// Set at the end of every validation, so the next PowerUp event only clears it and does
        /// not flag a resume check.
        /// </summary>
        private bool skipPowerUp;
        /// <summary>
        /// Refreshed on every validation attempt, including dropped ones; the idle tick stops
        /// keeping the device awake 119 minutes after it.
        /// </summary>
        private DateTime LastValidation = DateTime.Now;
        /// <summary>
        /// Cycles from 1 to 100, and its parity alternates the colour of lblScanType on each idle
        /// tick.
        /// </summary>
        private int idleCheck = 1;
        private string powerupText = "Resumed From Power Off";
        private string waitConnText = "Waiting For Internet Connection";
        /// <summary>
        /// Progress stars for the connection wait, one added per timerPowerUp tick, from one up to
        /// ten and then back to one.
        /// </summary>
        private string powerupAdd = String.Empty;

        /// <summary>
        /// The button and result images are set here from Resources, because InitializeComponent
        /// leaves every PictureBox without an image.
        /// </summary>
        public Scan()
        {
            InitializeComponent();

            navBack.Image = Resources.NavBG;
            btnExit.Image = Resources.exit;
            btnVerify.Image = Resources.ok;
            btnSettings.Image = Resources.settings;
            btnUpload.Image = Resources.UploadBar;
            btnStats.Image = Resources.StatsBar;
            pictureBox1.Image = Resources.ResultBackReady;
        }

        #region Events

        private void btnExit_Click(object sender, EventArgs e)
        {
            // Button2 is the default, so an accidental Enter answers No and keeps the form open.
            DialogResult result = MessageBox.Show("Are you sure you want return to Batch Selection?", "Question", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
            if (DialogResult.Yes == result)
            {
                // Any stored scan logs for the batch lead to the upload offer. The form closes
                // whether or not the user uploads.
                List<ScanLogData> uploadWaitingList = HHDB.Manager.ScanLog_List(HHSettings.Manager.ScanningBatch.InternalID);

                if (uploadWaitingList.Count > 0)
                {
                    DialogResult dialogResult = MessageBox.Show("There are scans to be uploaded. Would you like to upload now?", "Question", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
                    if (DialogResult.Yes == dialogResult)
                    {
                        BelviMex.Forms.WaitForm wf = new BelviMex.Forms.WaitForm(BelviMex.Forms.WaitForm.MyAction.UploadData, HHSettings.Manager.ScanningBatch);
                        wf.ShowDialog();
                    }
                }

                timerIdleReset.Enabled = false;
                this.Close();
            }
        }

        /// <summary>
        /// Runs once per display. It needs a batch; without one the form closes at once. The steps
        /// fix ScanMode, the message table, the counters and the timers before the first scan.
        /// </summary>
        private void Scan_Load(object sender, EventArgs e)
        {
            // The Windows CE power notification with a nonzero value requests unattended mode;
            // Closed and the idle-timeout path pass 0 to release it.
            NativeMethods.PowerPolicyNotify(NativeMethods.PPNMessage.PPN_UNATTENDEDMODE, -1);

            // Removing before adding leaves exactly one subscription to the static PowerUp event,
            // even if Load runs again.
            OpenNETCF.WindowsCE.PowerManagement.PowerUp -= PowerManagement_PowerUp;
            OpenNETCF.WindowsCE.PowerManagement.PowerUp += PowerManagement_PowerUp;

            pnlBorder.BackColor = Color.Transparent;
            if (HHSettings.Manager.ScanningBatch != null)
            {
                this.ciTopper.UpdateDisplay(HHSettings.Manager.ScanningBatch, true);

                List<GateControlMessage> msgs = HHDB.Manager.Message_ListForOrgID(HHSettings.Manager.ScanningOrg, HHSettings.Manager.Domain);
                // The message table is replaced only when the list has entries; a null or empty
                // list leaves the previous ScanMessages untouched. A repeated Code overwrites the
                // earlier message.
                if (msgs != null && msgs.Count > 0)
                {
                    if (HHSettings.Manager.ScanMessages != null)
                    {
                        HHSettings.Manager.ScanMessages.Clear();
                    }
                    else
                    {
                        HHSettings.Manager.ScanMessages = new Hashtable();
                    }

                    foreach (GateControlMessage msg in msgs)
                    {
                        HHSettings.Manager.ScanMessages[msg.Code] = msg;
                    }
                }

                // Any batch ValidationType other than the two on-device values falls through to
                // Live mode.
                if (HHSettings.Manager.ScanningBatch.ValidationType == (int)ValidationType.OnDeviceRecord)
                {
                    HHSettings.Manager.ScanMode = ValidationType.OnDeviceRecord;
                    lblScanType.Text = "Validation Type : Verify Only";
                }
                else if (HHSettings.Manager.ScanningBatch.ValidationType == (int)ValidationType.OnDeviceValidate)
                {
                    HHSettings.Manager.ScanMode = ValidationType.OnDeviceValidate;
                    lblScanType.Text = "Validation Type : Download";
                }
                else
                {
                    HHSettings.Manager.ScanMode = ValidationType.Live;
                    lblScanType.Text = "Validation Type : Live";
                    // If the web check fails at start, a connection wait begins. Turning the timer
                    // off before on restarts its one-second interval from now.
                    if (!CheckConnection.Web(HHSettings.Manager.APITestURL, HHSettings.Manager.APIUrl))
                    {
                        checkConnection = true;
                        powerupDateTime = DateTime.Now;
                        powerupAdd = String.Empty;
                        this.lblResults.Text = waitConnText;

                        if (timerPowerUp.Enabled)
                        {
                            timerPowerUp.Enabled = false;
                        }
                        timerPowerUp.Enabled = true;
                    }
                }

                ResetScanLogCounts();

                this.iiBarcode.Focus();
                // The idle timer only starts once a batch is loaded, so it never runs on a form
                // that is closing from the else branch.
                timerIdleReset.Enabled = true;
            }
            else
            {
                this.Close();
            }
        }

        private void Scan_Closing(object sender, CancelEventArgs e)
        {
            // Stopping every timer here keeps ticks from touching controls or settings while the
            // form shuts down.
            this.timerAction.Enabled = false;
            this.timerBlinker.Enabled = false;
            this.timerIdleReset.Enabled = false;
            this.timerPowerUp.Enabled = false;
            this.timerValidate.Enabled = false;

            OpenNETCF.WindowsCE.PowerManagement.PowerUp -= PowerManagement_PowerUp;
        }


        /// <summary>
        /// Leaves unattended mode with 0, undoing the nonzero requests made by Load, Activated and
        /// ValidateBarcode.
        /// </summary>
        void Scan_Closed(object sender, EventArgs e)
        {
            OpenNETCF.WindowsCE.PowerManagement.PowerUp -= PowerManagement_PowerUp;
            NativeMethods.PowerPolicyNotify(NativeMethods.PPNMessage.PPN_UNATTENDEDMODE, 0);
        }

        private void Scan_Activated(object sender, EventArgs e)
        {
            // The idle timer is off after the form lost activation or passed the 119-minute limit.
            // It is restarted here, and PeachPuff marks the restart until the next tick sets White
            // or Gainsboro.
            if (!timerIdleReset.Enabled)
            {
                timerIdleReset.Enabled = true;
                lblScanType.ForeColor = Color.PeachPuff;
            }

            NativeMethods.PowerPolicyNotify(NativeMethods.PPNMessage.PPN_UNATTENDEDMODE, -1);
        }

        /// <summary>
        /// KeyPreview is set in InitializeComponent, so every key reaches this handler before the
        /// focused control. Focus is forced back to the barcode field on each key.
        /// </summary>
        private void Scan_KeyPress(object sender, KeyPressEventArgs e)
        {
            this.iiBarcode.Focus();

            if (e.KeyChar == Convert.ToChar(193))
            {
                e.Handled = true;
                return;
            }

            // Letters, digits and backspace (8) pass on unhandled so the barcode field can take
            // them; other characters not matched below pass on as well.
            if (Char.IsLetterOrDigit(e.KeyChar))
            {
                return;
            }
            if (e.KeyChar == 8)
            {
                return;
            }

            // "=" or carriage return ends the entry: the key is swallowed and the text now in
            // iiBarcode is validated.
            if (e.KeyChar == Convert.ToChar("=") || e.KeyChar == Convert.ToChar("\r"))
            {
                e.Handled = true;
                ValidateBarcode();
            }
        }

        private void iiBarcode_InputTextChanged(object sender, EventArgs e)
        {
        }

        #endregion Events

        #region Methods

        /// <summary>
        /// Central path for all scans, from keys, the Verify button via timerValidate, manual
        /// entry, and its own retry in Verify Only mode. It builds a GateControlResult by mode,
        /// logs on-device results, then renders the result and rearms the idle and power state.
        /// </summary>
        private void ValidateBarcode()
        {
            LastValidation = DateTime.Now;

            // During a connection wait every scan is cleared and dropped; LastValidation was still
            // refreshed above.
            if (timerPowerUp.Enabled)
            {
                this.iiBarcode.Value = String.Empty;
                return;
            }

            // The idle timer is paused while validating and turned back on at the end; early
            // returns leave that to the path they take.
            timerIdleReset.Enabled = false;
            GateControlResult newCheck = null;
            String barcodeValidate = this.iiBarcode.Value;

            this.lblResults.Text = "Validating:\n" + barcodeValidate;
            // Only the first matching row is used. A row already stamped later than SqlMinDate
            // gives code 1 and is left as is. Otherwise it gets code 5 if TicketPrintLogID <= 0,
            // else 0, and is stamped now. For example, a row with TicketPrintLogID 42 scanned
            // twice gives 0, then 1.
            if (HHSettings.Manager.ScanMode == ValidationType.OnDeviceValidate)
            {
                newCheck = new GateControlResult();
                List<ValidBarcode> barcodes = HHDB.Manager.ValidBarcode_List(HHSettings.Manager.ScanningBatch.InternalID, barcodeValidate);
                if ( barcodes!=null && barcodes.Count > 0)
                {
                    ValidBarcode code = barcodes[0];
                    newCheck.Message = code.Message;

                    if (code.RedeemedDateTime > HHSettings.Manager.SqlMinDate)
                    {
                        newCheck.Code = 1;
                    }
                    else
                    {
                        if (code.TicketPrintLogID <= 0)
                        {
                            newCheck.Code = 5;
                        }
                        else
                        {
                            newCheck.Code = 0;
                        }
                        code.RedeemedDateTime = DateTime.Now;
                        HHDB.Manager.ValidBarcode_UpdateRedeemedDT(code);
                    }
                }
                else
                {
                    // When DownloadFirstScanValid is set, an unknown barcode is stored as a row
                    // already stamped now, so this scan gives code 0 and a repeat of the same
                    // barcode finds the stamp and gives code 1. Otherwise the result is code 3.
                    if (HHSettings.Manager.DownloadFirstScanValid)
                    {
                        if (barcodes == null || barcodes.Count == 0)
                        {
                            ValidBarcode code = new ValidBarcode(HHSettings.Manager.ScanningBatch.InternalID, HHSettings.Manager.ScanningBatch.ID, barcodeValidate, DateTime.Now, Int64.MaxValue, "Download Not Found");
                            List<ValidBarcode> addCode = new List<ValidBarcode>(1);
                            addCode.Add(code);
                            HHDB.Manager.ValidBarcode_Add(addCode);
                        }

                        newCheck.Message = "Download Not Found";
                        newCheck.Code = 0;
                    }
                    else
                    {
                        newCheck.Code = 3;
                    }
                }

                // Every on-device result is written to the scan log, which is what
                // ResetScanLogCounts and the upload later read.
                HHDB.Manager.ScanLog_Add(HHSettings.Manager.ScanningBatch.InternalID, barcodeValidate, DateTime.Now, newCheck.Code, -1, (int)HHSettings.Manager.ScanMode, newCheck.Message);
            }
            else if (HHSettings.Manager.ScanMode == ValidationType.OnDeviceRecord)
            {
                newCheck = new GateControlResult();
                // Only barcodes longer than 10 characters are looked up. The lookup runs before
                // this scan is logged, so a 12-character barcode scanned twice gives 0 and then 1,
                // while one of 10 or fewer characters always gives 3.
                if (barcodeValidate.Length > 10)
                {
                    List<ScanLogData> logs = HHDB.Manager.ScanLog_List(HHSettings.Manager.ScanningBatch.InternalID, barcodeValidate);
                    if (logs.Count > 0)
                    {
                        newCheck.Code = 1;
                    }
                    else
                    {
                        newCheck.Code = 0;
                    }
                }
                else
                {
                    newCheck.Code = 3;
                }

                HHDB.Manager.ScanLog_Add(HHSettings.Manager.ScanningBatch.InternalID, barcodeValidate, DateTime.Now, newCheck.Code, -1, (int)HHSettings.Manager.ScanMode, newCheck.Message);
            }
            else
            {
                ServiceError err = null;
                // Live results come from the web service and are not written to the scan log here.
                newCheck = HHWebRequester.ValidateBarcode(HHSettings.Manager.ScanningBatch, barcodeValidate, out err);

                if (err != null)
                {
                    if (err.Code == 9999)
                    {
                        // After a resume, a connection error does not prompt. It starts the
                        // connection wait and returns before the result display and the final
                        // power and timer steps.
                        if (poweredUpCheck)
                        {
                            PowerUpConnectionCheck();
                            return;
                        }
                        else
                        {
                            // With VerifyOnlyPrompt off the result is None and the else branch
                            // runs. On Yes the mode switches, and the same call runs again with
                            // the barcode still in iiBarcode; that run does the display and
                            // rearming.
                            DialogResult verifyResult = HHSettings.Manager.VerifyOnlyPrompt ? MessageBox.Show("A connection error occurred. Would you like to switch to Verify Only Mode?", "Question", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) : DialogResult.None;
                            if (verifyResult == DialogResult.Yes)
                            {
                                HHSettings.Manager.ScanMode = ValidationType.OnDeviceRecord;
                                this.lblScanType.Text = "Validation Type : Verify Only";
                                this.ciTopper.UpdateImage(Resources.ondevicerecord);
                                ValidateBarcode();
                                return;
                            }
                            else
                            {
                                // Code 20 is shown, with the table's short text and the error's
                                // message, only when ScanMessages holds an entry for it.
                                newCheck.Code = 20;
                                if (HHSettings.Manager.ScanMessages[newCheck.Code] != null)
                                {
                                    newCheck.ShortMessage = ((GateControlMessage)HHSettings.Manager.ScanMessages[newCheck.Code]).ShortMessage;
                                    newCheck.Message = err.Message;
                                }
                            }
                        }

                    }
                    else
                    {
                        // Other service errors are shown in a message box. Whatever result the
                        // requester returned is still rendered below if it is not null.
                        MessageBox.Show( err.Message, "Attention", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                    }
                }
                poweredUpCheck = false;
            }

            if (newCheck != null)
            {
                HHSoundPlayer player;
                SoundType sound = SoundType.invalid;
                // The defaults are the red not-valid look and sound; each group below overrides
                // only what differs.
                Color c = Color.FromArgb(251, 82, 82);
                System.Drawing.Image backImg = Resources.ResultBackNotValid;
                switch ((ScanResultCode)newCheck.Code)
                {
                    case ScanResultCode.ValidForEntry:
                    case ScanResultCode.ValidMembershipWithAccess:
                        backImg = Resources.ResultBackValid;
                        c = Color.FromArgb(107, 255, 119);
                        sound = SoundType.valid;
                        // Only the valid, rescan and not-valid groups raise counters; error
                        // results are shown but not counted.
                        ValidScanCount++;
                        TotalStoredScanLogs++;
                        break;
                    case ScanResultCode.AlreadyRedeemed:
                    case ScanResultCode.ValidMembershipBenefitUsed:
                        backImg = Resources.ResultBackReScan;
                        c = Color.FromArgb(236, 232, 95);
                        sound = SoundType.rescan;
                        ReScanCount++;
                        TotalStoredScanLogs++;
                        break;
                    case ScanResultCode.VoidOrCanceled:
                    case ScanResultCode.NotValidForEntry:
                    case ScanResultCode.ValidMembershipWithoutAccess:
                    case ScanResultCode.MembershipInActive:
                    case ScanResultCode.MembershipNotApproved:
                    case ScanResultCode.MembershipExpired:
                    case ScanResultCode.MembershipEventNotAvailable:
                    case ScanResultCode.MembershipTicketAddFailed:
                        backImg = Resources.ResultBackNotValid;
                        sound = SoundType.invalid;
                        NotValidScanCount++;
                        TotalStoredScanLogs++;
                        break;
                    case ScanResultCode.ErrorMembership:
                        backImg = Resources.ResultBackError;
                        c = Color.FromArgb(193, 198, 248);
                        sound = SoundType.invalid;
                        break;
                    default:
                        backImg = Resources.ResultBackError;
                        c = Color.FromArgb(193, 198, 248);
                        sound = SoundType.invalid;
                        break;
                }

                // For on-device modes the table's short text replaces ShortMessage, and its
                // message is put before the result's own. For example, "Used" and table message
                // "Already scanned" become "Already scanned Download Not Found". Live results keep
                // the service's texts.
                if (HHSettings.Manager.ScanMode != ValidationType.Live && HHSettings.Manager.ScanMessages[newCheck.Code]!=null)
                {
                    newCheck.ShortMessage = ((GateControlMessage)HHSettings.Manager.ScanMessages[newCheck.Code]).ShortMessage;
                    newCheck.Message = ((GateControlMessage)HHSettings.Manager.ScanMessages[newCheck.Code]).Message + " " + newCheck.Message;
                }

                this.lblResults.Text = newCheck.ShortMessage + "\n\n" + barcodeValidate + "\n\n" + newCheck.Message;
                this.pictureBox1.Image = backImg;
                this.pnlBorder.BackColor = c;
                this.lblResults.BackColor = c;

                // Off then on restarts the 500 ms blink, so the result image and label colour
                // always last one full interval after the latest scan. pnlBorder keeps the result
                // colour afterwards.
                timerBlinker.Enabled = false;
                timerBlinker.Enabled = true;

                player = HHSoundPlayer.GetSoundPlayer(sound, HHSettings.Manager.ResultVolume);
                if (player != null)
                {
                    player.PlayAsync();
                }

                // Clearing and refocusing readies the field for the next scan.
                this.iiBarcode.Value = String.Empty;
                this.iiBarcode.Focus();
            }

            timerIdleReset.Enabled = true;
            // skipPowerUp lets the next PowerUp event pass without flagging a resume check.
            // SetOnState then turns the device back on, and unattended mode is requested again.
            skipPowerUp = true;
            OpenNETCF.WindowsCE.PowerManagement.SetOnState();
            NativeMethods.PowerPolicyNotify(NativeMethods.PPNMessage.PPN_UNATTENDEDMODE, -1);
        }

        /// <summary>
        /// One-shot: restores the ready image and white label, then stops itself. pnlBorder keeps
        /// the result colour.
        /// </summary>
        private void timerBlinker_Tick(object sender, EventArgs e)
        {
            this.lblResults.BackColor = Color.White;
            this.pictureBox1.Image = Resources.ResultBackReady;
            timerBlinker.Enabled = false;
        }

        /// <summary>
        /// The display is reset at once, and validation is deferred to timerValidate so it runs
        /// from a timer tick after this click handler returns.
        /// </summary>
        private void btnVerify_Click(object sender, EventArgs e)
        {
            this.pnlBorder.BackColor = Color.White;
            this.lblResults.BackColor = Color.White;
            this.pictureBox1.Image = Resources.ResultBackReady;
            timerBlinker.Enabled = false;
            this.timerValidate.Enabled = true;
        }

        /// <summary>
        /// The idle timer is paused while the modal entry dialog is open. Only an OK result copies
        /// the typed barcode into iiBarcode and validates it.
        /// </summary>
        private void iiBarcode_IconClick(object sender, EventArgs e)
        {
            timerIdleReset.Enabled = false;

            BelviMex.Forms.ManualEntry mEntry = new BelviMex.Forms.ManualEntry();
            DialogResult result = mEntry.ShowDialog();
            this.BringToFront();
            if (DialogResult.OK == result)
            {
                this.iiBarcode.Value = mEntry.Barcode;
                ValidateBarcode();
            }
            timerIdleReset.Enabled = true;
        }

        private void btnSettings_Click(object sender, EventArgs e)
        {
            timerIdleReset.Enabled = false;

            BelviMex.Forms.Settings settings = new BelviMex.Forms.Settings(HHSettings.Manager.ScanningBatch);
            settings.ShowDialog();

            // After the settings dialog, the label follows the mode it left. OnDeviceValidate
            // leaves the label and image unchanged.
            if (HHSettings.Manager.ScanMode == ValidationType.Live)
            {
                lblScanType.Text = "Validation Type : Live";
                ciTopper.UpdateImage(Resources.live);
            }
            else if (HHSettings.Manager.ScanMode == ValidationType.OnDeviceRecord)
            {
                HHSettings.Manager.ScanMode = ValidationType.OnDeviceRecord;
                lblScanType.Text = "Validation Type : Verify Only";
            }
            this.BringToFront();
            timerIdleReset.Enabled = true;
        }

        private void timerValidate_Tick(object sender, EventArgs e)
        {
            // One-shot: the timer disables itself before validating, so each Verify click
            // validates once.
            timerValidate.Enabled = false;
            ValidateBarcode();
        }

        /// <summary>
        /// Ticks every 45 seconds. While the form is active it resets the system idle timer so the
        /// device stays awake, and toggles the label colour as a sign of life.
        /// </summary>
        private void timerIdleReset_Tick(object sender, EventArgs e)
        {
            // An inactive form stops the timer; Scan_Activated restarts it.
            if (!NativeMethods.AmIActive(this.Handle))
            {
                timerIdleReset.Enabled = false;
                return;
            }

            NativeMethods.SystemIdleTimerReset();

            // For example, idleCheck 1 gives Gainsboro and becomes 2, and the next tick gives
            // White. After 100 it wraps back to 1.
            if (idleCheck % 2 == 0)
            {
                lblScanType.ForeColor = Color.White;
            }
            else
            {
                lblScanType.ForeColor = Color.Gainsboro;
            }
            idleCheck++;
            if (idleCheck > 100)
            {
                idleCheck = 1;
            }

            // About two hours without a validation stops the timer, blanks the result text and
            // releases unattended mode, so the device may idle again.
            if (DateTime.Now > LastValidation.AddMinutes(119))
            {
                timerIdleReset.Enabled = false;
                this.lblResults.Text = "..........";
                NativeMethods.PowerPolicyNotify(NativeMethods.PPNMessage.PPN_UNATTENDEDMODE, 0);
            }
        }

        /// <summary>
        /// Brings the form back to the front on resume. A resume check is flagged only when no
        /// validation just ran, none is already pending, and the idle timer is off. Any other event
        /// just clears skipPowerUp.
        /// </summary>
        void PowerManagement_PowerUp()
        {
            if (!NativeMethods.AmIActive(this.Handle))
            {
                this.Activate();
            }

            if (!skipPowerUp && !poweredUpCheck && !timerIdleReset.Enabled)
            {
                NativeMethods.PowerPolicyNotify(NativeMethods.PPNMessage.PPN_UNATTENDEDMODE, -1);
                poweredUpCheck = true;
            }
            else
            {
                skipPowerUp = false;
            }
        }

        /// <summary>
        /// Restarts the connection wait after a resume, only in Live mode. checkConnection is left
        /// as it is, so the tick shows the resume text above the wait text.
        /// </summary>
        private void PowerUpConnectionCheck()
        {
            this.poweredUpCheck = false;

            if (HHSettings.Manager.ScanMode == ValidationType.Live)
            {
                this.iiBarcode.Value = String.Empty;
                powerupDateTime = DateTime.Now;
                powerupAdd = String.Empty;
                this.lblResults.Text = powerupText;

                if (timerPowerUp.Enabled)
                {
                    timerPowerUp.Enabled = false;
                }
                timerPowerUp.Enabled = true;
            }
        }

        /// <summary>
        /// Ticks each second during a connection wait. If the mode has become Verify Only, for
        /// example from Settings, the wait simply ends.
        /// </summary>
        private void timerPowerUp_Tick(object sender, EventArgs e)
        {
            if (HHSettings.Manager.ScanMode == ValidationType.OnDeviceRecord)
            {
                timerPowerUp.Enabled = false;
                lblScanType.Text = "Validation Type : Verify Only";
                ciTopper.UpdateImage(Resources.ondevicerecord);
                this.lblResults.Text = String.Empty;
            }
            else
            {
                // After 50 seconds the wait ends. With VerifyOnlyPrompt on, Yes switches to Verify
                // Only; otherwise Live mode stays with a failure message and scans are accepted
                // again.
                if (powerupDateTime.AddSeconds(50) < DateTime.Now)
                {
                    timerPowerUp.Enabled = false;
                    checkConnection = false;

                    if (HHSettings.Manager.VerifyOnlyPrompt)
                    {

                        DialogResult verifyResult = MessageBox.Show("Unable to establish a connection. Would you like to switch to Verify Only Mode?", "Question", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
                        if (verifyResult == DialogResult.Yes)
                        {
                            HHSettings.Manager.ScanMode = ValidationType.OnDeviceRecord;
                            lblScanType.Text = "Validation Type : Verify Only";
                            ciTopper.UpdateImage(Resources.ondevicerecord);
                            this.lblResults.Text = String.Empty;
                            return;
                        }
                    }

                    HHSettings.Manager.ScanMode = ValidationType.Live;
                    lblScanType.Text = "Validation Type : Live";
                    this.lblResults.Text = "Unable To Establish Connection";
                }
                else
                {
                    // Lengths run 1 to 10 and then restart at 1, so the star line never grows past
                    // ten.
                    if (powerupAdd.Length >= 10)
                    {
                        powerupAdd = "*";
                    }
                    else
                    {
                        powerupAdd += "*";
                    }

                    if (checkConnection)
                    {
                        this.lblResults.Text = waitConnText + "\n\n" + powerupAdd;
                    }
                    else
                    {
                        this.lblResults.Text = powerupText + "\n\n" + waitConnText + "\n" + powerupAdd;
                    }

                    // The service is probed only when the star count is 5 or 10, so every fifth
                    // tick, with a 1000 timeout. Ticks 1 to 4 only update the text, and a success
                    // stops the wait.
                    if (powerupAdd.Length % 5 == 0 && CheckConnection.Web(HHSettings.Manager.APIUrl + "gatecontrol.svc", HHSettings.Manager.APIUrl, 1000))
                    {
                        this.lblResults.Text = "Connection Ready";
                        timerPowerUp.Enabled = false;
                        checkConnection = false;
                    }
                }
            }
        }

        private void btnUpload_Click(object sender, EventArgs e)
        {
            // Same upload dialog as on exit; counters are rebuilt from the logs afterwards, since
            // the upload may change what ScanLog_List returns.
            BelviMex.Forms.WaitForm wf = new BelviMex.Forms.WaitForm(BelviMex.Forms.WaitForm.MyAction.UploadData, HHSettings.Manager.ScanningBatch);
            wf.ShowDialog();

            ResetScanLogCounts();
            this.BringToFront();
        }

        private void btnStats_Click(object sender, EventArgs e)
        {
            // The counters are rebuilt after the stats dialog as well, from whatever logs are
            // stored when it closes.
            BelviMex.Forms.WaitForm wf = new BelviMex.Forms.WaitForm(BelviMex.Forms.WaitForm.MyAction.BatchStats, HHSettings.Manager.ScanningBatch);
            wf.ShowDialog();

            ResetScanLogCounts();
            this.BringToFront();
        }

        private void timerAction_Tick(object sender, EventArgs e)
        {
        }

        #endregion Methods

        /// <summary>
        /// Counts again from zero: one in TotalStoredScanLogs for every stored log of the batch.
        /// Only codes 0, 1 and 3 also feed the valid, rescan and not-valid counts.
        /// </summary>
        private void ResetScanLogCounts()
        {
            ValidScanCount = 0;
            ReScanCount = 0;
            NotValidScanCount = 0;
            TotalStoredScanLogs = 0;
            // Null or empty logs leave all four at zero. Codes 0, 0, 1 and 5 give Valid 2, ReScan
            // 1, NotValid 0 and Total 4.
            List<ScanLogData> logs = HHDB.Manager.ScanLog_List(HHSettings.Manager.ScanningBatch.InternalID );
            if (logs != null && logs.Count > 0)
            {
                foreach (ScanLogData data in logs)
                {
                    if (data.Code == 0)
                    {
                        ValidScanCount++;
                    }
                    else if (data.Code == 1)
                    {
                        ReScanCount++;
                    }
                    else if (data.Code == 3)
                    {
                        NotValidScanCount++;
                    }
                    TotalStoredScanLogs++;
                }
            }
        }

        /// <summary>
        /// Standard form disposal: the components container is disposed only when disposing and not
        /// null, then the base form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.PictureBox btnExit;
        private System.Windows.Forms.PictureBox navBack;
        private System.Windows.Forms.Label lblScanType;
        private System.Windows.Forms.Timer timerBlinker;
        private System.Windows.Forms.PictureBox btnVerify;
        private System.Windows.Forms.Label lblExit;
        private System.Windows.Forms.Label label1;
        private ClickItem ciTopper;
        private InputItem iiBarcode;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.PictureBox btnSettings;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label lblResults;
        private System.Windows.Forms.Timer timerValidate;
        private System.Windows.Forms.Panel pnlBorder;
        private System.Windows.Forms.Timer timerIdleReset;
        private System.Windows.Forms.Timer timerPowerUp;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.PictureBox btnUpload;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.PictureBox btnStats;
        private System.Windows.Forms.Timer timerAction;

        /// <summary>
        /// Designer layout for a 240 by 294 screen. Intervals are 500 ms for the blinker, 45000 for
        /// idle reset and 1000 for power up; timerValidate and timerAction keep the default.
        /// lblResults sits inside pnlBorder at (4,4) with size 207 by 102 in a 215 by 110 panel,
        /// leaving a 4-pixel frame in the result colour. Controls added earlier lie on top, so
        /// pnlBorder covers pictureBox1 and navBack lies under the buttons.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnExit = new System.Windows.Forms.PictureBox();
            this.navBack = new System.Windows.Forms.PictureBox();
            this.lblScanType = new System.Windows.Forms.Label();
            this.timerBlinker = new System.Windows.Forms.Timer();
            this.btnVerify = new System.Windows.Forms.PictureBox();
            this.lblExit = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.btnSettings = new System.Windows.Forms.PictureBox();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.lblResults = new System.Windows.Forms.Label();
            this.timerValidate = new System.Windows.Forms.Timer();
            this.pnlBorder = new System.Windows.Forms.Panel();
            this.timerIdleReset = new System.Windows.Forms.Timer();
            this.timerPowerUp = new System.Windows.Forms.Timer();
            this.label3 = new System.Windows.Forms.Label();
            this.btnUpload = new System.Windows.Forms.PictureBox();
            this.label4 = new System.Windows.Forms.Label();
            this.btnStats = new System.Windows.Forms.PictureBox();
            this.timerAction = new System.Windows.Forms.Timer();
            this.iiBarcode = new InputItem();
            this.ciTopper = new ClickItem();
            this.pnlBorder.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnExit
            // 
            this.btnExit.Location = new System.Drawing.Point(6, 246);
            this.btnExit.Name = "btnExit";
            this.btnExit.Size = new System.Drawing.Size(32, 32);
            this.btnExit.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.btnExit.Click += new System.EventHandler(this.btnExit_Click);
            // 
            // navBack
            // 
            this.navBack.Location = new System.Drawing.Point(0, 244);
            this.navBack.Name = "navBack";
            this.navBack.Size = new System.Drawing.Size(240, 50);
            this.navBack.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            // 
            // lblScanType
            // 
            this.lblScanType.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.lblScanType.ForeColor = System.Drawing.Color.White;
            this.lblScanType.Location = new System.Drawing.Point(3, 93);
            this.lblScanType.Name = "lblScanType";
            this.lblScanType.Size = new System.Drawing.Size(228, 18);
            this.lblScanType.Text = "Validation Type : Verify Only";
            this.lblScanType.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // timerBlinker
            // 
            this.timerBlinker.Interval = 500;
            this.timerBlinker.Tick += new System.EventHandler(this.timerBlinker_Tick);
            // 
            // btnVerify
            // 
            this.btnVerify.Location = new System.Drawing.Point(204, 246);
            this.btnVerify.Name = "btnVerify";
            this.btnVerify.Size = new System.Drawing.Size(32, 32);
            this.btnVerify.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.btnVerify.Click += new System.EventHandler(this.btnVerify_Click);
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
            // label1
            // 
            this.label1.BackColor = System.Drawing.Color.Black;
            this.label1.Font = new System.Drawing.Font("Tahoma", 7F, System.Drawing.FontStyle.Regular);
            this.label1.ForeColor = System.Drawing.Color.White;
            this.label1.Location = new System.Drawing.Point(201, 281);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(38, 12);
            this.label1.Text = "Validate";
            this.label1.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // label2
            // 
            this.label2.BackColor = System.Drawing.Color.Black;
            this.label2.Font = new System.Drawing.Font("Tahoma", 7F, System.Drawing.FontStyle.Regular);
            this.label2.ForeColor = System.Drawing.Color.White;
            this.label2.Location = new System.Drawing.Point(135, 281);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(38, 12);
            this.label2.Text = "Settings";
            this.label2.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // btnSettings
            // 
            this.btnSettings.Location = new System.Drawing.Point(138, 246);
            this.btnSettings.Name = "btnSettings";
            this.btnSettings.Size = new System.Drawing.Size(32, 32);
            this.btnSettings.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.btnSettings.Click += new System.EventHandler(this.btnSettings_Click);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Location = new System.Drawing.Point(5, 114);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(228, 124);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            // 
            // lblResults
            // 
            this.lblResults.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lblResults.BackColor = System.Drawing.Color.White;
            this.lblResults.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.lblResults.Location = new System.Drawing.Point(4, 4);
            this.lblResults.Name = "lblResults";
            this.lblResults.Size = new System.Drawing.Size(207, 102);
            this.lblResults.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // timerValidate
            // 
            this.timerValidate.Tick += new System.EventHandler(this.timerValidate_Tick);
            // 
            // pnlBorder
            // 
            this.pnlBorder.BackColor = System.Drawing.SystemColors.ControlDarkDark;
            this.pnlBorder.Controls.Add(this.lblResults);
            this.pnlBorder.Location = new System.Drawing.Point(11, 121);
            this.pnlBorder.Name = "pnlBorder";
            this.pnlBorder.Size = new System.Drawing.Size(215, 110);
            // 
            // timerIdleReset
            // 
            this.timerIdleReset.Interval = 45000;
            this.timerIdleReset.Tick += new System.EventHandler(this.timerIdleReset_Tick);
            // 
            // timerPowerUp
            // 
            this.timerPowerUp.Interval = 1000;
            this.timerPowerUp.Tick += new System.EventHandler(this.timerPowerUp_Tick);
            // 
            // label3
            // 
            this.label3.BackColor = System.Drawing.Color.Black;
            this.label3.Font = new System.Drawing.Font("Tahoma", 7F, System.Drawing.FontStyle.Regular);
            this.label3.ForeColor = System.Drawing.Color.White;
            this.label3.Location = new System.Drawing.Point(47, 281);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(38, 12);
            this.label3.Text = "Upload";
            this.label3.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // btnUpload
            // 
            this.btnUpload.Location = new System.Drawing.Point(50, 246);
            this.btnUpload.Name = "btnUpload";
            this.btnUpload.Size = new System.Drawing.Size(32, 32);
            this.btnUpload.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.btnUpload.Click += new System.EventHandler(this.btnUpload_Click);
            // 
            // label4
            // 
            this.label4.BackColor = System.Drawing.Color.Black;
            this.label4.Font = new System.Drawing.Font("Tahoma", 7F, System.Drawing.FontStyle.Regular);
            this.label4.ForeColor = System.Drawing.Color.White;
            this.label4.Location = new System.Drawing.Point(91, 281);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(38, 12);
            this.label4.Text = "Stats";
            this.label4.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // btnStats
            // 
            this.btnStats.Location = new System.Drawing.Point(94, 246);
            this.btnStats.Name = "btnStats";
            this.btnStats.Size = new System.Drawing.Size(32, 32);
            this.btnStats.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.btnStats.Click += new System.EventHandler(this.btnStats_Click);
            // 
            // timerAction
            // 
            this.timerAction.Tick += new System.EventHandler(this.timerAction_Tick);
            // 
            // iiBarcode
            // 
            this.iiBarcode.Location = new System.Drawing.Point(5, 53);
            this.iiBarcode.Name = "iiBarcode";
            this.iiBarcode.Size = new System.Drawing.Size(228, 35);
            this.iiBarcode.TabIndex = 14;
            this.iiBarcode.InputTextChanged += new System.EventHandler(this.iiBarcode_InputTextChanged);
            this.iiBarcode.IconClick += new System.EventHandler(this.iiBarcode_IconClick);
            // 
            // ciTopper
            // 
            this.ciTopper.Location = new System.Drawing.Point(5, 3);
            this.ciTopper.Name = "ciTopper";
            this.ciTopper.Size = new System.Drawing.Size(228, 49);
            this.ciTopper.TabIndex = 13;
            // 
            // Scan
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.BackColor = System.Drawing.Color.FromArgb(85, 149, 207);
            this.ClientSize = new System.Drawing.Size(240, 294);
            this.ControlBox = false;
            this.Controls.Add(this.label4);
            this.Controls.Add(this.btnStats);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.btnUpload);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.btnSettings);
            this.Controls.Add(this.iiBarcode);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.lblExit);
            this.Controls.Add(this.btnVerify);
            this.Controls.Add(this.lblScanType);
            this.Controls.Add(this.btnExit);
            this.Controls.Add(this.ciTopper);
            this.Controls.Add(this.pnlBorder);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.navBack);
            this.KeyPreview = true;
            this.Name = "Scan";
            this.Text = "ATS: Scan";
            this.Load += new System.EventHandler(this.Scan_Load);
            this.Closed += new System.EventHandler(this.Scan_Closed);
            this.Activated += new System.EventHandler(this.Scan_Activated);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.Scan_Closing);
            this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.Scan_KeyPress);
            this.pnlBorder.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
