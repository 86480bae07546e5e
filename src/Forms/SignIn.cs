/*
 * A Windows CE sign-in form that collects a username, password and domain and hands them to a
 * WaitForm for authentication. On success it shows SelectOrg modally. Its OrgSelected event sets
 * showBatchList, and selOrg_Closed then checks the HHSettings values to decide whether "Use
 * Previous" stays in the menu and whether BatchList opens. On load, the same settings check lets a
 * device with saved settings go straight to BatchList. Hardware application keys are routed to the
 * form and swallowed, and closing the form closes the HHDB maintenance connection.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Drawing;
using System.Windows.Forms;
using System.Net;
using Microsoft.WindowsCE.Forms;

namespace BelviMex.Forms
{
    /// <summary>
    /// Summary description for SignIn.
    /// </summary>
    public class SignIn : System.Windows.Forms.Form
    {
        /// <summary>
        /// Created in SetupHButts; each one routes one of ApplicationKey1 to ApplicationKey6 to
        /// this form, so the presses arrive at the key handlers below.
        /// </summary>
        HardwareButton hwb1, hwb2, hwb3, hwb4, hwb5, hwb6;
        
        /// <summary>
        /// Set only by selOrg_OrgSelected, then read and reset by selOrg_Closed, so BatchList opens
        /// at most once per org selection.
        /// </summary>
        bool showBatchList = false;
        #region Form Variables
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TextBox txtUserName;
        private System.Windows.Forms.TextBox txtPassword;
        private System.Windows.Forms.TextBox txtDomain;
        private System.Windows.Forms.PictureBox btnSigninSubmit;
        private Microsoft.WindowsCE.Forms.InputPanel inputPanel1;
        private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.MenuItem miPrevious;
        private PictureBox pictureBox1;
        private PictureBox pictureBox2;
        private PictureBox pictureBox3;
        #endregion

        public SignIn()
        {

            InitializeComponent();

            btnSigninSubmit.Image = BelviMex.Properties.Resources.submit;
        }

        private void SignIn_Load(object sender, System.EventArgs e)
        {
            //If we don't remove these Show on load isn't visible and I don't know why.
            mainMenu1.MenuItems.Remove(miPrevious);
            // Putting focus on the submit image keeps every text box unfocused, so their GotFocus
            // handlers do not clear the placeholder text at startup.
            btnSigninSubmit.Focus();
            SetupHButts();

            // All seven settings must be present: the three strings non-null and non-empty, and
            // the four IDs above zero. If any one is missing, the form stays on the sign-in fields
            // with the menu item removed.
            if ((HHSettings.Manager.APIUrl != null && HHSettings.Manager.APIUrl != string.Empty) && (HHSettings.Manager.RegionalOrgID > 0) && (HHSettings.Manager.Domain != null && HHSettings.Manager.Domain != string.Empty) && (HHSettings.Manager.UserKey != null && HHSettings.Manager.UserKey != string.Empty) && (HHSettings.Manager.TerminalID > 0) && (HHSettings.Manager.UserOrg > 0) && (HHSettings.Manager.ScanningOrg > 0))
            {
                if (!mainMenu1.MenuItems.Contains(miPrevious))
                {
                    mainMenu1.MenuItems.Add(miPrevious);
                }
                miPrevious.Enabled = true;
                // BatchList is shown modally from inside Load, so the sign-in form finishes
                // loading only after that list is closed.
                miPrevious_Click(sender, e);
            }
        }
        private void SetupHButts()
        {
            // Any failure while creating the buttons is swallowed. The form still loads, just
            // without hardware key routing.
            try
            {
                this.hwb1 = new HardwareButton();
                this.hwb1.AssociatedControl = this;
                this.hwb1.HardwareKey = HardwareKeys.ApplicationKey1;

                this.hwb2 = new HardwareButton();
                this.hwb2.AssociatedControl = this;
                this.hwb2.HardwareKey = HardwareKeys.ApplicationKey2;

                this.hwb3 = new HardwareButton();
                this.hwb3.AssociatedControl = this;
                this.hwb3.HardwareKey = HardwareKeys.ApplicationKey3;

                this.hwb4 = new HardwareButton();
                this.hwb4.AssociatedControl = this;
                this.hwb4.HardwareKey = HardwareKeys.ApplicationKey4;

                this.hwb5 = new HardwareButton();
                this.hwb5.AssociatedControl = this;
                this.hwb5.HardwareKey = HardwareKeys.ApplicationKey5;

                this.hwb6 = new HardwareButton();
                this.hwb6.AssociatedControl = this;
                this.hwb6.HardwareKey = HardwareKeys.ApplicationKey6;
            }
            catch { }

        }
        /// <summary>
        /// Marks each of the six application keys as handled and lets every other key through.
        /// KeyPreview is set in InitializeComponent, so the form sees these keys before the focused
        /// text box does.
        /// </summary>
        private void SignIn_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case (Keys)HardwareKeys.ApplicationKey1:
                    {
                        e.Handled = true;
                        break;
                    }
                case (Keys)HardwareKeys.ApplicationKey2:
                    {
                        e.Handled = true;
                        break;
                    }
                case (Keys)HardwareKeys.ApplicationKey3:
                    {
                        e.Handled = true;
                        break;
                    }
                case (Keys)HardwareKeys.ApplicationKey4:
                    {
                        e.Handled = true;
                        break;
                    }
                case (Keys)HardwareKeys.ApplicationKey5:
                    {
                        e.Handled = true;
                        break;
                    }
                case (Keys)HardwareKeys.ApplicationKey6:
                    {
                        e.Handled = true;
                        break;
                    }

            }
        }
        private void btnSigninSubmit_Click(object sender, System.EventArgs e)
        {
            // Hides the soft keyboard while the modal wait dialog runs; it is re-enabled only if
            // authentication does not return OK.
            this.inputPanel1.Enabled = false;

            // The third argument tests the untrimmed text. For example, "localadmin" gives true,
            // but " localadmin" gives false even though the trimmed name sent below starts with
            // "local".
            WaitForm wt = new WaitForm(WaitForm.MyAction.Authenticate, null, txtUserName.Text.StartsWith("local"));

            wt.Username = txtUserName.Text.Trim();
            wt.Password = txtPassword.Text.Trim();
            wt.Domain = txtDomain.Text.Trim();

            if (DialogResult.OK == wt.ShowDialog())
            {
                SelectOrg org = new SelectOrg();
                org.OrgSelected += new EventHandler(selOrg_OrgSelected);
                org.Owner= this;
                org.ShowDialog();
                // Called directly once SelectOrg has closed, so the settings check always runs
                // after the org dialog, whether or not an org was chosen.
                selOrg_Closed(sender,e);
            }
            else
            {
                this.inputPanel1.Enabled = true;
            }
        }
        private void selOrg_OrgSelected(object sender, System.EventArgs e)
        {
            showBatchList = true;
        }
        /// <summary>
        /// Opens BatchList as a modal dialog owned by this form. It is used by the menu item, by
        /// Load, and by selOrg_Closed.
        /// </summary>
        private void miPrevious_Click(object sender, System.EventArgs e)
        {
            BatchList batchList = new BatchList();
            batchList.Owner = this;
            batchList.ShowDialog();
        }
        private void selOrg_Closed(object sender, System.EventArgs e)
        {
            // Same seven-setting check as in Load. Here BatchList opens only when an org was just
            // selected, not merely because the settings are complete.
            if ((HHSettings.Manager.APIUrl != null && HHSettings.Manager.APIUrl != string.Empty) && (HHSettings.Manager.RegionalOrgID > 0) && (HHSettings.Manager.Domain != null && HHSettings.Manager.Domain != string.Empty) && (HHSettings.Manager.UserKey != null && HHSettings.Manager.UserKey != string.Empty) && (HHSettings.Manager.TerminalID > 0) && (HHSettings.Manager.UserOrg > 0) && (HHSettings.Manager.ScanningOrg > 0))
            {
                if (!mainMenu1.MenuItems.Contains(miPrevious))
                {
                    mainMenu1.MenuItems.Add(miPrevious);
                }
                miPrevious.Enabled = true;
                if (showBatchList)
                {
                    showBatchList = false;
                    miPrevious_Click(sender, e);
                }
            }
            else
            {
                // Incomplete settings remove "Use Previous" and disable it, so stale settings
                // cannot be reused from the menu.
                if (mainMenu1.MenuItems.Contains(miPrevious))
                {
                    mainMenu1.MenuItems.Remove(miPrevious);
                }
                miPrevious.Enabled = false;
            }
            // Brings the sign-in form back on top after the modal dialogs have closed.
            this.BringToFront();
        }
        /// <summary>
        /// Each text field uses the same placeholder scheme. GotFocus clears the grey hint word and
        /// switches to the normal text colour; LostFocus puts the hint back if the trimmed text is
        /// empty. GotFocus also shows the soft keyboard and LostFocus hides it.
        /// </summary>
        private void txtUserName_GotFocus(object sender, System.EventArgs e)
        {
            this.inputPanel1.Enabled = true;
            if (this.txtUserName.Text.Trim() == "username")
            {
                txtUserName.Text = string.Empty;
                txtUserName.ForeColor = SystemColors.WindowText;

            }
        }
        private void txtUserName_LostFocus(object sender, System.EventArgs e)
        {
            if (txtUserName.Text.Trim() == string.Empty)
            {
                txtUserName.ForeColor = SystemColors.InactiveBorder;
                txtUserName.Text = "username";
            }
            this.inputPanel1.Enabled = false;
        }
        private void txtPassword_GotFocus(object sender, System.EventArgs e)
        {
            this.inputPanel1.Enabled = true;
            if (this.txtPassword.Text.Trim() == "password")
            {
                txtPassword.Text = string.Empty;
                // The mask is applied only once real input begins, so the hint word "password"
                // itself stays readable.
                txtPassword.PasswordChar = '*';
                txtPassword.ForeColor = SystemColors.WindowText;

            }
        }
        private void txtPassword_LostFocus(object sender, System.EventArgs e)
        {
            if (txtPassword.Text.Trim() == string.Empty)
            {
                txtPassword.ForeColor = SystemColors.InactiveBorder;
                // The null character turns masking off again so the restored hint shows in clear.
                txtPassword.PasswordChar = '\0';
                txtPassword.Text = "password";
            }
            this.inputPanel1.Enabled = false;
        }
        private void txtDomain_GotFocus(object sender, System.EventArgs e)
        {
            this.inputPanel1.Enabled = true;
            if (this.txtDomain.Text.Trim() == "domain")
            {
                txtDomain.Text = string.Empty;
                txtDomain.ForeColor = SystemColors.WindowText;

            }
        }
        private void txtDomain_LostFocus(object sender, System.EventArgs e)
        {
            if (txtDomain.Text.Trim() == string.Empty)
            {
                txtDomain.ForeColor = SystemColors.InactiveBorder;
                txtDomain.Text = "domain";
            }
            this.inputPanel1.Enabled = false;
        }

        /// <summary>
        /// Closes the HHDB maintenance connection whenever the sign-in form closes.
        /// </summary>
        private void SignIn_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            HHDB.Manager.CloseMaintConnection();
        }

        /// <summary>
        /// Swallows the character events for application keys 1 to 4, compared as chars. Keys 5 and
        /// 6 are handled only in KeyUp.
        /// </summary>
        private void SignIn_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            switch (e.KeyChar)
            {
                case (char)Microsoft.WindowsCE.Forms.HardwareKeys.ApplicationKey1:
                case (char)Microsoft.WindowsCE.Forms.HardwareKeys.ApplicationKey2:
                case (char)Microsoft.WindowsCE.Forms.HardwareKeys.ApplicationKey3:
                case (char)Microsoft.WindowsCE.Forms.HardwareKeys.ApplicationKey4:
                    e.Handled = true;
                    break;
            }
        }

        private void SignIn_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
        }

        private void SignIn_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
            // Stretches the full background image from its own pixel size onto the whole client
            // rectangle on every paint.
            e.Graphics.DrawImage(BelviMex.Properties.Resources.SigninBackground, this.ClientRectangle, new Rectangle(0, 0, BelviMex.Properties.Resources.SigninBackground.Width, BelviMex.Properties.Resources.SigninBackground.Height), System.Drawing.GraphicsUnit.Pixel);

        }


        private void pictureBox1_Click(object sender, EventArgs e)
        {
            TestIt(100000);
        }

        private void pictureBox2_Click(object sender, EventArgs e)
        {
            TestIt(100);
        }

        /// <summary>
        /// Sets the idle timeout, in milliseconds, on the service point for the API host, then
        /// makes a single GET with keep-alive off. pictureBox1 passes 100000 and pictureBox2 passes
        /// 100, so the same request can be compared under a long and a short idle limit.
        /// </summary>
        private void TestIt(int maxIdle)
        {

            HttpWebRequest request = null;
            WebResponse webResponse = null;

            try
            {
                string url = "https://prod1.gate-service.example/api/exists.txt";
                ServicePoint sp = ServicePointManager.FindServicePoint(
                    new Uri("https://prod1.gate-service.example/api/"));
                sp.MaxIdleTime = maxIdle;
                request = (HttpWebRequest)WebRequest.Create(url);
                request.KeepAlive = false;
                request.Method = "GET";

                // The whole request gets one second; a slower reply throws and is reported as
                // "Error".
                request.Timeout = 1000;
                webResponse = request.GetResponse();
                using (System.IO.Stream stream = webResponse.GetResponseStream())
                {
                    using (System.IO.StreamReader sr = new System.IO.StreamReader(stream))
                    {
                        // The body is read and discarded; only whether it could be read matters.
                        sr.ReadToEnd();
                    }
                }
                MessageBox.Show("Success");
            }
            catch
            {
                // Any exception, such as a timeout, a name lookup failure or an HTTP error status,
                // ends up here with the same message.
                MessageBox.Show("Error");
            }
            finally
            {
                // Runs on success and on failure. It closes the response and aborts the request so
                // neither stays open on the service point.
                if (webResponse != null)
                {
                    webResponse.Close();
                }

                if (request != null)
                {
                    request.Abort();
                }
                webResponse = null;
                request = null;
            }
        }
        private void pictureBox3_Click(object sender, EventArgs e)
        {
            // Shows the value from NativeMethods.GetTime next to the managed local and UTC times,
            // one per line, for side-by-side comparison.
            MessageBox.Show(NativeMethods.GetTime().ToString() + "\n" + System.DateTime.Now.ToString() + "\n" + System.DateTime.UtcNow.ToString());
        }
        #region Windows Form Designer generated code
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Components such as the input panel are disposed only when disposing is true; the
            // base class then releases the form itself.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. Each text box starts with its hint word in the InactiveBorder colour,
        /// matching the state its LostFocus handler restores. "Use Previous" starts disabled, and
        /// the three yellow picture boxes start hidden.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.txtUserName = new System.Windows.Forms.TextBox();
            this.txtPassword = new System.Windows.Forms.TextBox();
            this.txtDomain = new System.Windows.Forms.TextBox();
            this.btnSigninSubmit = new System.Windows.Forms.PictureBox();
            this.inputPanel1 = new Microsoft.WindowsCE.Forms.InputPanel(this.components);
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.miPrevious = new System.Windows.Forms.MenuItem();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.pictureBox3 = new System.Windows.Forms.PictureBox();
            this.SuspendLayout();
            // 
            // txtUserName
            // 
            this.txtUserName.BackColor = System.Drawing.Color.FromArgb(255, 255, 255);
            this.txtUserName.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txtUserName.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.txtUserName.ForeColor = System.Drawing.SystemColors.InactiveBorder;
            this.txtUserName.Location = new System.Drawing.Point(28, 27);
            this.txtUserName.Name = "txtUserName";
            this.txtUserName.Size = new System.Drawing.Size(180, 19);
            this.txtUserName.TabIndex = 1;
            this.txtUserName.Text = "username";
            this.txtUserName.GotFocus += new System.EventHandler(this.txtUserName_GotFocus);
            this.txtUserName.LostFocus += new System.EventHandler(this.txtUserName_LostFocus);
            // 
            // txtPassword
            // 
            this.txtPassword.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txtPassword.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.txtPassword.ForeColor = System.Drawing.SystemColors.InactiveBorder;
            this.txtPassword.Location = new System.Drawing.Point(28, 53);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.Size = new System.Drawing.Size(180, 19);
            this.txtPassword.TabIndex = 5;
            this.txtPassword.Text = "password";
            this.txtPassword.GotFocus += new System.EventHandler(this.txtPassword_GotFocus);
            this.txtPassword.LostFocus += new System.EventHandler(this.txtPassword_LostFocus);
            // 
            // txtDomain
            // 
            this.txtDomain.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txtDomain.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.txtDomain.ForeColor = System.Drawing.SystemColors.InactiveBorder;
            this.txtDomain.Location = new System.Drawing.Point(28, 79);
            this.txtDomain.Name = "txtDomain";
            this.txtDomain.Size = new System.Drawing.Size(180, 19);
            this.txtDomain.TabIndex = 6;
            this.txtDomain.Text = "domain";
            this.txtDomain.GotFocus += new System.EventHandler(this.txtDomain_GotFocus);
            this.txtDomain.LostFocus += new System.EventHandler(this.txtDomain_LostFocus);
            // 
            // btnSigninSubmit
            // 
            this.btnSigninSubmit.Location = new System.Drawing.Point(127, 109);
            this.btnSigninSubmit.Name = "btnSigninSubmit";
            this.btnSigninSubmit.Size = new System.Drawing.Size(90, 25);
            this.btnSigninSubmit.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.btnSigninSubmit.Click += new System.EventHandler(this.btnSigninSubmit_Click);
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.miPrevious);
            // 
            // miPrevious
            // 
            this.miPrevious.Enabled = false;
            this.miPrevious.Text = "Use Previous";
            this.miPrevious.Click += new System.EventHandler(this.miPrevious_Click);
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackColor = System.Drawing.Color.Yellow;
            this.pictureBox1.Location = new System.Drawing.Point(28, 196);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(90, 25);
            this.pictureBox1.Visible = false;
            this.pictureBox1.Click += new System.EventHandler(this.pictureBox1_Click);
            // 
            // pictureBox2
            // 
            this.pictureBox2.BackColor = System.Drawing.Color.Yellow;
            this.pictureBox2.Location = new System.Drawing.Point(28, 227);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new System.Drawing.Size(90, 25);
            this.pictureBox2.Visible = false;
            this.pictureBox2.Click += new System.EventHandler(this.pictureBox2_Click);
            // 
            // pictureBox3
            // 
            this.pictureBox3.BackColor = System.Drawing.Color.Yellow;
            this.pictureBox3.Location = new System.Drawing.Point(124, 196);
            this.pictureBox3.Name = "pictureBox3";
            this.pictureBox3.Size = new System.Drawing.Size(90, 25);
            this.pictureBox3.Visible = false;
            this.pictureBox3.Click += new System.EventHandler(this.pictureBox3_Click);
            // 
            // SignIn
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.pictureBox3);
            this.Controls.Add(this.pictureBox2);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.btnSigninSubmit);
            this.Controls.Add(this.txtDomain);
            this.Controls.Add(this.txtPassword);
            this.Controls.Add(this.txtUserName);
            this.KeyPreview = true;
            this.Menu = this.mainMenu1;
            this.MinimizeBox = false;
            this.Name = "SignIn";
            this.Text = "ATS: Scan";
            this.Load += new System.EventHandler(this.SignIn_Load);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.SignIn_Paint);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.SignIn_Closing);
            this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.SignIn_KeyPress);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.SignIn_KeyUp);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.SignIn_KeyDown);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
