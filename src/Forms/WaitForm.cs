/*
 * Runs one long task on a background thread while showing a borderless, maximized wait screen with
 * a status label, a progress bar and, for some tasks, a scrolling message list. The task can be
 * signing in, refreshing organisations, refreshing batches, downloading valid barcodes, uploading
 * scan logs or showing batch statistics. Load arms a one-shot timer, and its tick starts the
 * worker and the progress animation. The worker writes its results to HHSettings.Manager and
 * HHDB.Manager and reaches the controls only through Invoke-based helpers. It finishes through
 * SetDone, which closes the dialog with OK or Cancel depending on errorMessage. Cancel raises
 * AbortNow, which the worker checks between steps.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using BelviMex.Forms;
using BelviMex.Properties;
using Microsoft.Win32;
using System.Xml;
using System.Xml.Serialization;
using System.Net.Sockets;
using System.Net;

#pragma warning disable 1591

namespace BelviMex.Forms
{
    /// <summary>
    /// The dialog's outcome is its DialogResult. errorMessage and FoundData are public so the
    /// details can be read after it closes.
    /// </summary>
    public class WaitForm : Form
    {
        /// <summary>
        /// The chosen value picks the branch taken in WorkerFunction. Together with isLocal, it
        /// also picks whether the constructor shows the message list.
        /// </summary>
        public enum MyAction
        {
            Authenticate    = 0,
            RefreshOrgs     = 1,
            RefreshBatches  = 2,
            DownloadData    = 3,
            UploadData      = 4,
            BatchStats      = 5
        }

        /// <summary>
        /// Set once in the constructor and read by the worker thread, SetDone and the constructor's
        /// layout choice.
        /// </summary>
        private MyAction          whatToDo;
        /// <summary>
        /// Username, Password and Domain are read only by the Authenticate branch. A Username
        /// starting with "local" switches to a search of the local subnet, and an optional ":n"
        /// suffix sets the first host number probed.
        /// </summary>
        public  string            Username     { get; set; }
        public  string            Password     { get; set; }
        public  string            Domain       { get; set; }
        /// <summary>
        /// Starts true and is cleared only by DownloadABatch when a batch returns no barcodes, so
        /// one empty batch leaves it false for the rest of the run.
        /// </summary>
        public  bool              FoundData    { get; set; }
        /// <summary>
        /// When null, the Download, Upload and Stats branches load every batch of the scanning org
        /// from HHDB. Download and Upload then filter the list in place.
        /// </summary>
        private List<GateControlBatch> BatchList;
        /// <summary>
        /// The worker thread. It is null until timerStart first ticks, which is why the Cancel
        /// handler checks it.
        /// </summary>
        private Thread            tWork;
        /// <summary>
        /// Animation counter for timerProgress, kept between 0 and 100.
        /// </summary>
        private int               progressCount;

        /// <summary>
        /// Same as the three-argument constructor with isLocal false, so Authenticate keeps the
        /// plain layout.
        /// </summary>
        public WaitForm(MyAction doWhat, GateControlBatch batch) : this( doWhat, batch, false )
        {
        }

        /// <summary>
        /// Replaced by the second background for actions that show the message list. WaitForm_Paint
        /// stretches it over the client area.
        /// </summary>
        private Bitmap MyBackground = Resources.WaitBackground;
        /// <summary>
        /// An empty value means success. Any text the worker puts here makes SetDone close the
        /// dialog with Cancel.
        /// </summary>
        public string errorMessage = string.Empty;

        public WaitForm(MyAction doWhat, GateControlBatch batch, bool isLocal)
        {
            this.InitializeComponent();

            this.FoundData = true;

            this.whatToDo = doWhat;
            // These four cases show the message list. RefreshOrgs, RefreshBatches and remote
            // Authenticate keep it hidden and use the first background.
            if (this.whatToDo == MyAction.UploadData    ||
                this.whatToDo == MyAction.DownloadData  ||
                this.whatToDo == MyAction.BatchStats    ||
                (this.whatToDo == MyAction.Authenticate && isLocal == true))
            {
                this.MyBackground = Resources.WaitBackground2;
                this.listMessages.Visible = true;
                this.listMessages.Items.Clear();
                // A passed batch becomes a one-item BatchList, so the worker processes only that
                // batch. A null batch leaves the list null, and the worker loads every batch of
                // the scanning org.
                if (batch != null)
                {
                    this.BatchList = new List<GateControlBatch>(1);
                    this.BatchList.Add(batch);
                }
            }
            NativeMethods.ShowBorder(this.listMessages.Handle, false);
        }

        // Load ---------------------------------------------------------------
        private void WaitForm_Load(object sender, EventArgs e)
        {
            // The worker is started from timerStart's first tick, 250 ms later, rather than from
            // here.
            this.lblAction.Text = string.Empty;
            this.timerStart.Enabled = true;
        }

        // Click handlers -----------------------------------------------------
        private void btnCancel_Click(object sender, EventArgs e)
        {
            // This runs on the UI thread, so SetAbort sets AbortNow directly. The worker sees the
            // flag at its next check: after each batch, each scan log, each probed address or each
            // 50 ms slice of a pause.
            this.SetAbort(true);
            if (this.tWork != null)
            {
                // Messages are pumped while waiting, so the worker's Invoke calls run and it
                // reaches its next abort check instead of blocking until the wait times out.
                for (int waited = 0; waited < 5000 && !this.tWork.Join(50); waited += 50)
                {
                    Application.DoEvents();
                }
            }
            // The button reads "Close" only after a stats run that finished without an abort. That
            // run ends with OK, and every other cancel ends with Cancel.
            if (this.btnCancel.Text == "Close")
                DialogResult = DialogResult.OK;
            else
                DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// Every 500 ms the bar advances by 5 and wraps around. From 95 it shows 100, then 105
        /// resets it to 0. A total of 0 makes UpdateProgressBar use the count as the percentage
        /// directly. The animation stops once Done is set, and Upload and Stats disable the timer
        /// to drive the bar themselves.
        /// </summary>
        private void timerProgress_Tick(object sender, EventArgs e)
        {
            if (this.progressBar1 != null && !Done)
            {
                this.progressCount = this.progressCount + 5;
                if (this.progressCount > 100)
                {
                    this.progressCount = 0;
                }
                this.UpdateProgressBar(this.progressCount, 0);
            }

        }

        private void WaitForm_Paint(object sender, PaintEventArgs e)
        {
            // Scales the whole source bitmap onto the client rectangle, whatever the screen size.
            e.Graphics.DrawImage(this.MyBackground, this.ClientRectangle,
                new Rectangle(0, 0, this.MyBackground.Width, this.MyBackground.Height),
                GraphicsUnit.Pixel);
        }


        // Thread handlers ---------------------------------------------------
        private void timerStart_Tick(object sender, EventArgs e)
        {
            // The timer is switched off first so a second tick cannot start another worker.
            this.timerStart.Enabled = false;
            this.timerProgress.Enabled = true;

            ThreadStart threadDelegate = new ThreadStart(WorkerFunction);
            this.tWork = new Thread(threadDelegate);
            this.tWork.Start();

        }

        /// <summary>
        /// Runs on tWork. Any exception is caught and its message stored in errorMessage. The
        /// method then falls through to the final pause and SetDone, so the dialog closes even when
        /// a step fails.
        /// </summary>
        private void WorkerFunction()
        {
			try 
			{
				// Authenticate User
				if (this.whatToDo == MyAction.Authenticate)
				{
					this.UpdateLabel("Getting Service Location");
					Thread.Sleep(500);

					AuthStatus status = null;
					string apiURL = string.Empty;
					if (this.Username.StartsWith("local"))
					{
						// Host numbers are probed from here. "local:40" starts at 40, while
						// "local", "local:" or "local:abc" all keep the default of 2 because a
						// failed parse falls back to it.
						int firstHost = 2;
						if (this.Username.IndexOf(":") > 0)
						{
							string[] user = this.Username.Split(':');
							if (user.Length > 1)
							{
								try
								{
									firstHost = int.Parse(user[1]);
								}
								catch
								{
									firstHost = 2;
								}
							}
						}

						string name = Dns.GetHostName();						
						
						this.UpdateLabel("Searching For Local Controller");
						Thread.Sleep(500);

						// Every address of this machine whose IPv4 network is searched. Each one
						// yields its own subnet to probe.
						IPHostEntry ip = Dns.GetHostEntry(name);
						for (int j = 0; j < ip.AddressList.Length; j++)
						{
							// Only IPv4 addresses other than loopback name a subnet to probe.
							if (ip.AddressList[j].AddressFamily != AddressFamily.InterNetwork || IPAddress.IsLoopback(ip.AddressList[j]))
							{
								continue;
							}
							// Keeps the text up to and including the last dot, so an address
							// a.b.c.d gives the prefix "a.b.c.". A host number is then appended to
							// it.
							string ipSubnet = ip.AddressList[j].ToString().Substring(0, ip.AddressList[j].ToString().LastIndexOf('.') + 1);
							// Probes at most 50 consecutive host numbers from firstHost and never
							// goes past 254, so a start of 230 checks only 230 to 254.
							for (int i = firstHost; i < (firstHost + 50) && i < 255; i++)
							{
								this.UpdateMessage("Checking IP: " + ipSubnet + i.ToString());
								ServiceError err = null;
								string apiTestURL = "https://" + ipSubnet + i.ToString() + "/api/exists.txt";
								string result = HHWebRequester.MakeWebRequest(apiTestURL, 2000, "Looking for Local API", out err, true, "https://" + ipSubnet + i.ToString() + "/api/");
								// A reply with no error and a non-empty body marks a local API.
								// Signing in there uses the fixed "local" user and password
								// together with the entered Domain.
								if (err == null && result != string.Empty)
								{
									this.UpdateMessage("  Found Local API " + i.ToString());
									apiURL = "https://" + ipSubnet + i.ToString() + "/api/";
									status = HHWebRequester.AuthenticateUser(
										apiURL,
										"local",
										"local",
										this.Domain);
								}
								// Any non-null status ends the probing of this subnet, even one
								// whose UserAuthenticated is false.
								if (this.AbortNow || status != null) 
									break;
							}
						}
					}
					else
					{
						// Remote sign-in first asks for the domain's service locations. The
						// returned APIURL is both the sign-in target and the URL stored in
						// settings.
						DomainServiceLocations locs = HHWebRequester.GetServiceLocations(this.Domain);
						if (locs != null)
						{
							this.UpdateLabel("Authenticating User");
							Thread.Sleep(500);
							apiURL = locs.APIURL;
							status = HHWebRequester.AuthenticateUser(
								locs.APIURL,
								this.Username,
								this.Password,
								this.Domain);
						}
						else
						{
							this.errorMessage = "Service Locations Not Found";
						}
					}


					// Only a confirmed sign-in is written to settings. A null status or a refusal
					// sets "Authentication Failed".
					if (status != null && status.UserAuthenticated)
					{

						if (!this.Username.StartsWith("local"))
						{
							HHSettings.Manager.Domain = status.Domain;
						}
						else
						{
							// Prefixing local sessions with "LOC:" means every HHDB call keyed by
							// this Domain keeps local data apart from remote data of the same
							// domain.
							HHSettings.Manager.Domain = "LOC:" + status.Domain;
						}

						HHSettings.Manager.RegionalOrgID = status.RegionalOrgID;
						HHSettings.Manager.APIUrl = apiURL; 
						HHSettings.Manager.UserKey = status.UserKey;
						HHSettings.Manager.UserOrg = status.CorpOrgID;
						HHSettings.Manager.TerminalID = status.TerminalID;
						// Each sign-in clears the scanning org, so one has to be chosen again.
						HHSettings.Manager.ScanningOrg = 0;

						HHSettings.Manager.Save();

						// If we don't have orgs, try to refresh the list
						List<Organization> orgs = HHDB.Manager.Orgs_List(
							HHSettings.Manager.RegionalOrgID,
							HHSettings.Manager.Domain);
						// Organisations are fetched only when none are stored for this region and
						// domain. An existing list is left as is here.
						if (orgs.Count == 0)
						{
							ServiceError err = null;
							this.UpdateLabel("Refreshing Corp Org List");
							Thread.Sleep(500);
							// A failure here still leaves the sign-in saved, but the stored error
							// makes the dialog end with Cancel.
							orgs = HHWebRequester.ListOrganizations(out err);
							if (err == null)
							{
								foreach (Organization org in orgs)
								{
									org.RegionalOrgID = HHSettings.Manager.RegionalOrgID;
									org.Domain = HHSettings.Manager.Domain;
									HHDB.Manager.Org_Add(
										org.OrgID,
										org.Name,
										org.RegionalOrgID,
										org.Domain);
								}
							}
							else
							{
								this.errorMessage = err.Message;
							}
						}

					}
					else
					{
						this.errorMessage = "Authentication Failed";
					}

					// Refresh Org List
				}
				else if (this.whatToDo == MyAction.RefreshOrgs)
				{
					this.UpdateLabel("Refreshing Corp Org List");
					Thread.Sleep(500);
					ServiceError err = null;
					List<Organization> orgs = HHWebRequester.ListOrganizations(out err);
					// Stored organisations are replaced only after a successful fetch. A failed
					// fetch keeps them and reports the error, and a null list with no error
					// changes nothing.
					if (err == null && orgs != null)
					{
						HHDB.Manager.Org_Delete(
							HHSettings.Manager.RegionalOrgID,
							HHSettings.Manager.Domain,
							-1);
						foreach (Organization org in orgs)
						{
							org.RegionalOrgID = HHSettings.Manager.RegionalOrgID;
							org.Domain = HHSettings.Manager.Domain;
							HHDB.Manager.Org_Add(
								org.OrgID,
								org.Name,
								org.RegionalOrgID,
								org.Domain);
						}
					}
					if (err != null)
					{
						this.errorMessage = err.Message;
					}

				}
				else if (this.whatToDo == MyAction.RefreshBatches)
				{
					this.UpdateLabel("Refreshing Batch List");
					Thread.Sleep(500);

					// Refresh Messages
					ServiceError err2 = null;
					List<GateControlMessage> msgs = HHWebRequester.ListMessages(
						HHSettings.Manager.ScanningOrg,
						out err2);
					// Batches are refreshed only when at least one message came back. An empty
					// message list with no error changes nothing and reports nothing.
					if (err2 == null && msgs != null && msgs.Count > 0)
					{
						// Both the in-memory table and the stored messages are rebuilt from the
						// reply. The table is keyed by Code, so a repeated code keeps the later
						// message.
						HHSettings.Manager.ScanMessages.Clear();
						HHDB.Manager.Message_Delete(HHSettings.Manager.ScanningOrg,
							HHSettings.Manager.Domain);
						foreach (GateControlMessage msg in msgs)
						{
							HHDB.Manager.Message_Add(msg, HHSettings.Manager.Domain);
							HHSettings.Manager.ScanMessages[msg.Code] = msg;
						}

						// Refresh Batches
						List<int> webBatchIDs = new List<int>();
						// err2 is reused here, so a failure of this call is reported by the check
						// after the block.
						List<GateControlBatch> batches = HHWebRequester.GetBatchList(out err2);
						if (err2 == null && batches != null)
						{
							List<GateControlBatch> saveBatches = new List<GateControlBatch>();
							List<GateControlBatch> updateBatches = new List<GateControlBatch>();
							// Each server batch is sorted into new or already stored. Stored ones
							// keep their local PopulatedDateTime, so updating from the server copy
							// does not lose the time of the last download.
							for (int i = 0; i < batches.Count; i++)
							{
								GateControlBatch batch = batches[i];
								webBatchIDs.Add(batch.ID);

								GateControlBatch hhBatch = HHDB.Manager.Batch_Get(
									batch.ID, 
									HHSettings.Manager.Domain);
								if (hhBatch == null)
								{
									saveBatches.Add(batch);
								}
								else
								{
									batch.PopulatedDateTime = hhBatch.PopulatedDateTime;
									updateBatches.Add(batch);
								}
							}
							if (saveBatches.Count > 0)
							{
								HHDB.Manager.Batch_Add(saveBatches, HHSettings.Manager.Domain);
							}
							if (updateBatches.Count > 0)
							{
								HHDB.Manager.Batch_Update(updateBatches, HHSettings.Manager.Domain);
							}
							
							// Delete 
							HHSettings.Manager.BatchList = HHDB.Manager.Batch_ListForOrgID(
								HHSettings.Manager.ScanningOrg,
								HHSettings.Manager.Domain);
							bool doRefresh = false;
							foreach (GateControlBatch hhBatch in HHSettings.Manager.BatchList)
							{
								bool foundit = webBatchIDs.Contains(hhBatch.ID);
								// A local batch missing from the server's list is deleted, along
								// with its valid barcodes, only when it has no scan logs waiting
								// to upload.
								if (foundit == false && HHDB.Manager.ScanLog_List(hhBatch.InternalID).Count <= 0)
								{
									doRefresh = true;
								    HHDB.Manager.ValidBarcode_Delete(hhBatch.InternalID);
									HHDB.Manager.Batch_Delete(hhBatch.ID, HHSettings.Manager.Domain);
								}

							}
							// The list is read again only when something was deleted. Otherwise
							// the copy loaded above is already current.
							if (doRefresh)
							{
								HHSettings.Manager.BatchList = HHDB.Manager.Batch_ListForOrgID(
									HHSettings.Manager.ScanningOrg,
									HHSettings.Manager.Domain);
							}

						}
					}
					// err2 holds the error of whichever call failed, the message list or the
					// batch list.
					if (err2 != null)
					{
						this.errorMessage = err2.Message;
					}
				}
				else if (this.whatToDo == MyAction.DownloadData)
				{
					if (this.BatchList == null)
					{
						this.BatchList = HHDB.Manager.Batch_ListForOrgID(
							HHSettings.Manager.ScanningOrg,
							HHSettings.Manager.Domain);
					}

					// Only batches with ValType.Specific are downloaded. The list is refiltered in
					// place, so a batch passed in with another type leaves nothing to do.
					if (this.BatchList != null && this.BatchList.Count > 0)
					{
						// Truncate list to exclude any validate all just incase
						List<GateControlBatch> processList = new List<GateControlBatch>();
						foreach (GateControlBatch batch in this.BatchList)
						{
							if (batch.ValidationType == ValType.Specific)
							{
								processList.Add(batch);
							}
						}
						this.BatchList.Clear();
						this.BatchList.AddRange(processList);
					}

					// download barcode data
					if (this.BatchList.Count > 0)
					{
						int cntBatch = 0;
						int totBatch = this.BatchList.Count;

                        // Connectivity is tested once before the loop. After a failure, the worker
                        // reports it and sets no errorMessage.
                        if (CheckConnection.Web(HHSettings.Manager.APITestURL, HHSettings.Manager.APIUrl))
                        {
                            foreach (GateControlBatch batch in this.BatchList)
						    {
							    this.UpdateLabel("Download Barcode Data");
							    this.UpdateMessage("Begin Processing " + (++cntBatch).ToString() + " of " + totBatch.ToString() + " batches.");
							    this.UpdateMessage(batch.Description);
							    this.DownloadABatch(batch);
							    // A blank-looking entry separates one batch's messages from the
							    // next.
							    this.UpdateMessage("        ");
							    if (this.AbortNow) break;
						    }
						}
						else
						{
							this.UpdateMessage("Unable to establish connection.");
							this.UpdateMessage("Process Aborting");
						}
					}
					else
					{
						this.UpdateLabel("No Batches Require Download");
						Thread.Sleep(500);
						this.SetDone(true);
					}

				}
				else if (this.whatToDo == MyAction.UploadData)
				{
					if (this.BatchList == null)
					{
						this.BatchList = HHDB.Manager.Batch_ListForOrgID(
							HHSettings.Manager.ScanningOrg,
							HHSettings.Manager.Domain);
					}

					// Only batches with stored scan logs are uploaded, checked batch by batch
					// through ScanLog_List.
					if (this.BatchList != null && this.BatchList.Count > 0)
					{
						// Truncate list to exclude any with no data
						List<GateControlBatch> processList = new List<GateControlBatch>();
						foreach (GateControlBatch batch in this.BatchList)
						{
							List<ScanLogData> scanLogs = HHDB.Manager.ScanLog_List(batch.InternalID);
							if (scanLogs.Count > 0)
							{
								processList.Add(batch);
							}
						}
						this.BatchList.Clear();
						this.BatchList.AddRange(processList);
					}

					// upload scan data
					if (this.BatchList.Count > 0)
					{
						// The animation is stopped so UploadABatch can show each batch's real
						// fraction of logs sent.
						this.timerProgress.Enabled = false;
						int cntBatch = 0;
						int totBatch = this.BatchList.Count;
                        if (CheckConnection.Web(HHSettings.Manager.APITestURL, HHSettings.Manager.APIUrl))
                        {
                            foreach (GateControlBatch batch in this.BatchList)
                            {
                                this.UpdateLabel("Upload Scan Data");
                                this.UpdateMessage("Begin Processing " + (++cntBatch).ToString() + " of " + totBatch.ToString() + " batches.");
                                this.UpdateMessage(batch.Description);
                                this.UploadABatch(batch, null);
                                this.UpdateMessage("        ");
                                if (this.AbortNow) break;
                            }
                        }
						else
						{
							this.UpdateMessage("Unable to establish connection.");
							this.UpdateMessage("Process Aborting");
						}
					}
					else
					{
						this.UpdateLabel("No Data To Upload");
						Thread.Sleep(500);
						this.SetDone(true);
					}
				}
				else if (this.whatToDo == MyAction.BatchStats)
				{
					if (this.BatchList == null)
					{
						this.BatchList = HHDB.Manager.Batch_ListForOrgID(
							HHSettings.Manager.ScanningOrg,
							HHSettings.Manager.Domain);
					}

					this.UpdateLabel("Getting Batch Stats");
					Thread.Sleep(500);
					{
						// The Stats branch does not filter the list. Every batch in it is
						// reported, whether or not it has data.
						if (this.BatchList.Count > 0)
						{
							this.timerProgress.Enabled = false;
							int cntBatch = 0;
							int totBatch = this.BatchList.Count;
							foreach (GateControlBatch batch in this.BatchList)
							{
								cntBatch++;
								this.UpdateLabel("Getting Batch Stats");
								this.UpdateMessage(batch.Description);

								// Init Screen
								int valid = 0;
								int rescan = 0;
								int invalid = 0;
								int error = 0;

								// Get All Stats
								List<ScanLogData> offLogs = HHDB.Manager.ScanLog_List(batch.InternalID);
								// Offline totals come from the scan logs still stored locally,
								// which the server has not yet counted.
								GateControlBatchStats offLineStats = new GateControlBatchStats(offLogs);
								// Each batch moves the bar to 25, 50, 75 and 100. A total of 100
								// turns each part into the same percentage.
								this.UpdateProgressBar(25, 100);

								if (CheckConnection.Web(HHSettings.Manager.APITestURL, HHSettings.Manager.APIUrl))
								{
									List<GateControlBatchStats> stats = HHWebRequester.GetBatchStats(batch);
									if (stats.Count > 0)
									{
										// The first stats entry is shown as the overall figures
										// and the second as this terminal's. The local offline
										// totals are added to each of them.
										valid = stats[0].ValidTotal + offLineStats.ValidTotal;
										rescan = stats[0].ReScanTotal + offLineStats.ReScanTotal;
										invalid = stats[0].InValidTotal + offLineStats.InValidTotal;
										error = stats[0].ErrorTotal + offLineStats.ErrorTotal;
										this.UpdateMessage(" Overall");
										this.UpdateMessage("  Valid: " + valid.ToString());
										this.UpdateMessage("  ReScan: " + rescan.ToString());
										this.UpdateMessage("  InValid: " + invalid.ToString());
										this.UpdateMessage("  Error: " + error.ToString());
										this.UpdateProgressBar(50, 100);

										if (stats.Count > 1)
										{
											valid = stats[1].ValidTotal + offLineStats.ValidTotal;
											rescan = stats[1].ReScanTotal + offLineStats.ReScanTotal;
											invalid = stats[1].InValidTotal + offLineStats.InValidTotal;
											error = stats[1].ErrorTotal + offLineStats.ErrorTotal;
											// The first block stays readable for up to 5 seconds
											// before more lines are added. Cancel cuts the wait
											// short.
											this.PauseUnlessAborted(5000);
											this.UpdateMessage(" This Terminal");
											this.UpdateMessage("  Valid: " + valid.ToString());
											this.UpdateMessage("  ReScan: " + rescan.ToString());
											this.UpdateMessage("  InValid: " + invalid.ToString());
											this.UpdateMessage("  Error: " + error.ToString());
										}
									}
								}
								else
								{
									// With no connection, the failure message appears only when
									// there are no offline scans. If there are some, only the
									// offline block below is shown.
									if (offLogs.Count <= 0)
									{
										this.UpdateMessage("  Unable to establish connection.");
									}
								}
								this.UpdateProgressBar(75, 100);
								if (offLogs.Count > 0)
								{
									this.PauseUnlessAborted(5000);
									this.UpdateMessage(" Offline Scans:");
									this.UpdateMessage("  Valid: " + offLineStats.ValidTotal.ToString());
									this.UpdateMessage("  ReScan: " + offLineStats.ReScanTotal.ToString());
									this.UpdateMessage("  InValid: " + offLineStats.InValidTotal.ToString());
									this.UpdateMessage("  Error: " + offLineStats.ErrorTotal.ToString());
								}
								this.UpdateProgressBar(100, 100);

								this.UpdateMessage("        ");

								if (this.AbortNow) break;
							}
						}
						else
						{
							this.UpdateLabel("No Selected Batches");
							Thread.Sleep(500);
							this.SetDone(true);
						}
					}
				}
			}
			catch (Exception ex)
			{
				this.errorMessage = ex.Message;
			}
                
            
            Thread.Sleep(500);
            this.SetDone(true);

        }

        /// <summary>
        /// Called from the worker for each batch. Any pending scan logs are offered for upload
        /// before the barcode list is replaced.
        /// </summary>
        private void DownloadABatch(GateControlBatch batch)
        {
            // Offline scans must be uploaded first
            List<ScanLogData> offLogs = HHDB.Manager.ScanLog_List(batch.InternalID);
            if (offLogs.Count > 0)
            {
                DialogResult res = MessageBox.Show("Scan logs must be uploaded before downloading for " + batch.Description + ". Proceed?",
                    "Question", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
                if (res == DialogResult.Yes)
                {
                    // The logs already read are passed on so UploadABatch does not query them
                    // again. Logs that fail validation stay stored, and the download still goes
                    // ahead.
                    this.UploadABatch(batch, offLogs);
                }
                else
                {
                    this.UpdateMessage("  skipped");
                    return;
                }
            }

            // Old barcodes are deleted only once the new list has come back with barcodes, so an
            // empty or failed fetch leaves the stored ones in place.
            List<ValidBarcode> results =  HHWebRequester.GetValidBarcodes(batch);
            if (results.Count > 0)
            {
                HHDB.Manager.ValidBarcode_Delete(batch.InternalID);
                this.UpdateMessage("  Storing " + results.Count.ToString() + " Barcodes");
                for (int i = 0; i < results.Count; i++)
                {
                    // Tie each barcode to the local batch row, because server barcodes do not
                    // carry this internal ID.
                    results[i].InternalBatchID = batch.InternalID;
                }
                HHDB.Manager.ValidBarcode_Add(results);
                // Records when this batch was last filled. Refresh Batches keeps this value when
                // it updates the batch.
                batch.PopulatedDateTime = DateTime.Now;
                HHDB.Manager.Batch_Update(batch,
                    HHSettings.Manager.Domain);
            }
            else
            {
                this.UpdateMessage("  No data was found");
                this.FoundData = false;
            }

            NativeMethods.SystemIdleTimerReset();
        }

        /// <summary>
        /// Sends each scan log to the server, one at a time. A log is deleted locally only when the
        /// reply is accepted, so rejected or failed logs stay for a later upload. A null list means
        /// the logs are loaded here.
        /// </summary>
        private void UploadABatch(GateControlBatch batch, List<ScanLogData> scanLogs)
        {
            if (scanLogs == null)
            {
                scanLogs = HHDB.Manager.ScanLog_List(batch.InternalID);
            }

            int cnt = 0;
            int tot = scanLogs.Count;
            this.UpdateMessage("  " + tot.ToString() + " to process");
            int errs = 0;
            foreach (ScanLogData log in scanLogs)
            {
                ServiceError serr = null;
                GateControlResult xmlResult = HHWebRequester.ValidateBarcode(batch, log.Barcode, out serr);
                // serr is tested first so xmlResult is not read when the call failed. Result codes
                // 20, 19, 21 and 11 are also counted as errors, and those logs are kept.
                if (serr != null || xmlResult.Code == 20 || xmlResult.Code == 19 || xmlResult.Code == 21 || xmlResult.Code == 11)
                {
                    errs++;
                    this.UpdateMessage("  **error");
                }
                else
                {
                    HHDB.Manager.ScanLog_Delete(batch.InternalID, log.ID);
                }
                // The bar shows the share of logs sent, rounded up. After 3 of 7, it shows
                // ceil(42.86), which is 43.
                this.UpdateProgressBar(++cnt, tot);
                this.UpdateLabel("Uploaded (" + cnt.ToString() + "/" + tot.ToString() + ") Scans");
                Thread.Sleep(50);
                NativeMethods.SystemIdleTimerReset();
                if (this.AbortNow) break;
            }
        }


        // The stats pauses end early once the user cancels, so the Cancel handler's wait sees the
        // worker finish before the form closes.
        private void PauseUnlessAborted(int milliseconds)
        {
            // Waits in 50 ms slices and checks AbortNow between them. A 5000 ms pause is at most
            // 100 sleeps.
            for (int waited = 0; waited < milliseconds && !this.AbortNow; waited += 50)
            {
                Thread.Sleep(50);
            }
        }

		/// <summary>
		/// Adds howmany numbered lines to the message list, pausing 250 ms after each.
		/// </summary>
		private void Filler(int howmany)
		{
			for (int i = 0; i < howmany; i++)
			{
				this.UpdateMessage("-- filler " + Convert.ToString(i+1));
				Thread.Sleep(250);
			}
		}

        // Methods to update UI, safe for invoke ------------------------------
        private bool AbortNow { get; set; }
        public delegate void SetAbortCallback(bool abort);
        private void SetAbort(bool abort)
        {
            // When called from the worker, the call is marshalled to the UI thread. The flag is
            // then written there.
            if (this.listMessages.InvokeRequired)
            {
                SetAbortCallback d = new SetAbortCallback(this.SetAbort);
                // Invoke blocks the worker until the UI thread runs the delegate, which the Cancel
                // handler's wait leaves it free to do.
                this.Invoke(d, new object[] { abort });
            }
            else
            {
                this.AbortNow = abort;
            }
        }

        /// <summary>
        /// Set by SetDone on the UI thread. Once true, it stops the timerProgress animation.
        /// </summary>
        private bool Done { get; set; }
        public delegate void SetDoneCallback(bool done);
        /// <summary>
        /// The worker calls this at the end of every run, and the Download, Upload and Stats
        /// branches may call it earlier when there is nothing to do. The work is done on the UI
        /// thread. Setting DialogResult on the modal form closes it.
        /// </summary>
        private void SetDone(bool done)
        {
            if (this.InvokeRequired)
            {
                SetDoneCallback d = new SetDoneCallback(this.SetDone);
                this.Invoke(d, new object[] { done });
            }
            else
            {
                this.Done = done;
                this.progressBar1.Enabled = false;

				Thread.Sleep(250);
                // Stats stay on screen for the user to read and close; other actions close the
                // dialog themselves. After a Cancel, the Cancel handler sets the result.
                if (this.whatToDo == MyAction.BatchStats && !this.AbortNow)
                {
                    this.btnCancel.Text = "Close";
                }
                else
                {
                    if (!this.AbortNow)
                    {
                        // The result depends only on errorMessage. A run that merely printed
                        // "Unable to establish connection." still ends with OK.
                        if (string.IsNullOrEmpty(errorMessage))
                        {
                            DialogResult = DialogResult.OK;
                        }
                        else
                        {
                            DialogResult = DialogResult.Cancel;
                        }
                    }
                }
            }
        }

        delegate void UpdateLabelCallback(string message);
        /// <summary>
        /// Marshals to the UI thread when needed and replaces the status label text.
        /// </summary>
        private void UpdateLabel(string message)
        {
            if (this.lblAction.InvokeRequired)
            {
                UpdateLabelCallback d = new UpdateLabelCallback(this.UpdateLabel);
                this.Invoke(d, new object[] { message });
            }
            else
            {
                this.lblAction.Text = message;
            }
        }

        delegate void UpdateProgressBarCallback(int part, int total);
        /// <summary>
        /// A total of 0 treats part as the percentage itself. Otherwise part/total is scaled to
        /// 0–100 and rounded up, so 1 of 3 gives ceil(33.33), which is 34.
        /// </summary>
        private void UpdateProgressBar(int part, int total)
        {
            if (this.progressBar1 != null)
            {
                if (this.progressBar1.InvokeRequired)
                {
                    UpdateProgressBarCallback d = new UpdateProgressBarCallback(this.UpdateProgressBar);
                    this.Invoke(d, new object[] { part, total });
                }
                else
                {
                    if (total == 0)
                        this.progressBar1.Value = part;
                    else
                    {
                        this.progressBar1.Value = (int)Math.Ceiling((double)part / total * 100);
                    }
                }
            }
        }

        public delegate void UpdateMessageCallback(string message);
        /// <summary>
        /// Public so other code can add lines. Each line is appended and scrolled into view, so the
        /// newest message is always shown.
        /// </summary>
        public void UpdateMessage(string message)
        {
            if (this.listMessages.InvokeRequired)
            {
                UpdateMessageCallback d = new UpdateMessageCallback(this.UpdateMessage);
                this.Invoke(d, new object[] { message });
            }
            else
            {
                ListViewItem mitem = new ListViewItem(message);
                this.listMessages.Items.Add(mitem);
                this.listMessages.EnsureVisible(this.listMessages.Items.Count - 1);
            }
        }

        // Designer -----------------------------------------------------------
        private IContainer components = null;
        private Button btnCancel;
        private ProgressBar progressBar1;
        private Label lblAction;
        private System.Windows.Forms.Timer timerProgress;
        private System.Windows.Forms.Timer timerStart;
        private ListView listMessages;
        private ColumnHeader columnHeader1;

        /// <summary>
        /// Frees the designer's components, if any, then the form itself.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds a 240×320 layout that opens borderless and maximized. timerStart's 250 ms
        /// interval and timerProgress's 500 ms interval set the start delay and the animation pace
        /// used above.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnCancel = new Button();
            this.progressBar1 = new ProgressBar();
            this.lblAction = new Label();
            this.timerProgress = new System.Windows.Forms.Timer();
            this.timerStart = new System.Windows.Forms.Timer();
            this.listMessages = new ListView();
            this.columnHeader1 = new ColumnHeader();
            this.SuspendLayout();
            // 
            // btnCancel
            // 
            this.btnCancel.BackColor = Color.White;
            this.btnCancel.Location = new Point(83, 79);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(72, 20);
            this.btnCancel.TabIndex = 0;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new Point(36, 35);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new Size(167, 23);
            // 
            // lblAction
            // 
            this.lblAction.Font = new Font("Tahoma", 10F, FontStyle.Bold);
            this.lblAction.Location = new Point(36, 60);
            this.lblAction.Name = "lblAction";
            this.lblAction.Size = new Size(167, 16);
            this.lblAction.Text = "Authenticating";
            this.lblAction.TextAlign = ContentAlignment.TopCenter;
            // 
            // timerProgress
            // 
            this.timerProgress.Interval = 500;
            this.timerProgress.Tick += new EventHandler(this.timerProgress_Tick);
            // 
            // timerStart
            // 
            this.timerStart.Interval = 250;
            this.timerStart.Tick += new EventHandler(this.timerStart_Tick);
            // 
            // listMessages
            // 
            this.listMessages.Columns.Add(this.columnHeader1);
            this.listMessages.Font = new Font("Tahoma", 8F, FontStyle.Regular);
            this.listMessages.FullRowSelect = true;
            this.listMessages.HeaderStyle = ColumnHeaderStyle.None;
            this.listMessages.Location = new Point(26, 111);
            this.listMessages.Name = "listMessages";
            this.listMessages.Size = new Size(190, 123);
            this.listMessages.TabIndex = 8;
            this.listMessages.View = View.Details;
            this.listMessages.Visible = false;
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "ColumnHeader";
            this.columnHeader1.Width = 176;
            // 
            // WaitForm
            // 
            this.AutoScaleDimensions = new SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new Size(240, 320);
            this.Controls.Add(this.lblAction);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.listMessages);
            this.FormBorderStyle = FormBorderStyle.None;
            this.Location = new Point(0, 0);
            this.Name = "WaitForm";
            this.WindowState = FormWindowState.Maximized;
            this.Load += new EventHandler(this.WaitForm_Load);
            this.Paint += new PaintEventHandler(this.WaitForm_Paint);
            this.ResumeLayout(false);
        }

    }
    

}
