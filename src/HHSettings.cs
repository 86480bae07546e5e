/*
 * Holds the device's settings in one shared instance, created on first use, that reads them from
 * settings.txt in the executable's folder. Load resets the fields to defaults, then overrides them
 * from key=value lines. Save rewrites every stored key, keeping the old file as a backup that it
 * restores if writing fails. Reset clears the connection and user fields and saves. Runtime-only
 * state lives here too: ScanMode, ScanningBatch, BatchList and ScanMessages are never written to
 * the file.
 */
using System;
using System.IO;
using System.Reflection;
using System.Data.SqlServerCe;
using System.Collections;
using System.Collections.Generic;


namespace BelviMex
{
    class HHSettings
    {
        private static HHSettings _manager;
        /// <summary>
        /// The constructor runs Load, so the first access reads the file. If Load throws, _manager
        /// stays null and the next access tries again.
        /// </summary>
        public static HHSettings Manager
        {
            get
            {
                if (_manager == null)
                {
                    _manager = new HHSettings();
                }
                return _manager;
            }
        }
        private List<GateControlBatch> _batchList;
        
        private Hashtable _scanMessage;

        /// <summary>
        /// A plain field that persists nowhere. Until something assigns it, it holds
        /// ValidationType's zero value.
        /// </summary>
        public ValidationType ScanMode;

        public DateTime SqlMinDate = new DateTime(1753, 1, 1);

        public HHSettings()
        {
            Load();
        }

        public string AppPath { get; private set; }
        public string SettingsPath { get; private set; }
        public string DeviceID { get; private set; }
        public string AppKey { get; private set; }
        public string LocationServiceUrl { get; private set; }
        public int RegionalOrgID { get; set; }
        public string Domain { get; set; }
        public string APIUrl { get; set; }
        /// <summary>
        /// Plain string concatenation. An APIUrl ending in '/' yields a file under that path, while
        /// one without it has the name appended to its last segment.
        /// </summary>
        public string APITestURL { get { return APIUrl + "exists.txt"; } }
        public string UserKey { get; set; }
        public int UserOrg { get; set; }

        public int TerminalID { get; set; }
        public int ScanningOrg { get; set; }
        public Volume ResultVolume { get; set; }
        public bool DownloadFirstScanValid { get; set; }
        public bool VerifyOnlyPrompt { get; set; }
        public GateControlBatch ScanningBatch { get; set; }
        /// <summary>
        /// The getter never returns null: it creates an empty list even after the setter has stored
        /// null. ScanMessages works the same way.
        /// </summary>
        public List<GateControlBatch> BatchList
        {
            get
            {
                if (_batchList == null)
                {
                    _batchList = new List<GateControlBatch>();
                }
                return _batchList;
            }
            set
            {
                _batchList = value;
            }
        }
        public Hashtable ScanMessages
        {
            get
            {
                if (_scanMessage == null)
                {
                    _scanMessage = new Hashtable();
                }
                return _scanMessage;
            }

            set
            {
                _scanMessage = value;
            }
        }

        public void Load()
        {
            DeviceID = NativeMethods.GetDeviceID();
            AppPath = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath);
            SettingsPath = AppPath + "\\settings.txt";

            //initialize variables
            AppKey = string.Empty;
            LocationServiceUrl = string.Empty;
            RegionalOrgID = 0;
            Domain = string.Empty;
            APIUrl = string.Empty;
            UserKey = string.Empty;
            UserOrg = 0;
            TerminalID = 0;
            ScanningOrg = 0;
            this.DownloadFirstScanValid = false;
            // ResultVolume is not defaulted here and keeps its prior value unless the file has a
            // Volume line.
            this.VerifyOnlyPrompt = true;


            // The file must exist: StreamReader throws if it is missing, and the exception leaves
            // the constructor.
            using (StreamReader sr = new StreamReader(SettingsPath))
            {
                string line;
                while ((line = sr.ReadLine()) != null)
                {
                    // Only the first '=' splits the line, so "ApiUrl=a=b" yields "a=b". Lines
                    // without '=' are skipped.
                    string[] properties = line.Split(new char[] { '=' }, 2);
                    if (properties.Length > 1)
                    {
                        // Keys match in any case and values are used untrimmed. Unknown keys,
                        // including the DeviceID line that Save writes, are ignored. A repeated
                        // key keeps its last value.
                        switch (properties[0].ToLower())
                        {
                            case "appkey":
                                AppKey = properties[1];
                                break;
                            case "atslocationservice":
                                LocationServiceUrl = properties[1];
                                break;
                            case "regionalorgid":
                                // int.Parse throws on a non-numeric value, which stops the load
                                // with earlier keys already applied and later ones unread.
                                RegionalOrgID = int.Parse(properties[1]);
                                break;
                            case "domain":
                                Domain = properties[1];
                                break;
                            case "apiurl":
                                APIUrl = properties[1];
                                break;
                            case "userkey":
                                UserKey = properties[1];
                                break;
                            case "userorg":
                                UserOrg = int.Parse(properties[1]);
                                break;
                            case "terminalid":
                                TerminalID = int.Parse(properties[1]);
                                break;
                            case "scanningorg":
                                ScanningOrg = int.Parse(properties[1]);
                                break;
                            case "volume":
                                int level = int.Parse(properties[1]);
                                // Only 0 to 3 are cast to Volume: "Volume=2" gives (Volume)2,
                                // while "Volume=7" or "Volume=-1" gives MEDIUM.
                                if ((level < 4) && (level >= 0))
                                {
                                    this.ResultVolume = (Volume)level;
                                }
                                else
                                {
                                    this.ResultVolume = Volume.MEDIUM;
                                }
                                break;
                            case "downloadfirstscanvalid":
                                // bool.Parse accepts "True" or "False" in any case, which is the
                                // form Save writes.
                                this.DownloadFirstScanValid = bool.Parse(properties[1]);
                                break;
                            case "verifyonlyprompt":
                                this.VerifyOnlyPrompt = bool.Parse(properties[1]);
                                break;
                        }
                    }
                }
            }


        }

        /// <summary>
        /// Any exception is caught and swallowed, so the caller gets no sign that saving failed.
        /// </summary>
        public void Save()
        {
            FileStream fs = null;
            StreamWriter sw = null;
            string backupSettingsFile = SettingsPath.Replace("settings.txt", "settings_backup.txt");
            try
            {
                if (File.Exists(SettingsPath))
                {
                    // The old file is kept as a backup until the new one is fully written. The
                    // catch block uses it to restore. A backup left by an earlier failed save is
                    // older than this file, so it is dropped first.
                    File.Delete(backupSettingsFile);
                    File.Move(SettingsPath, backupSettingsFile);
                    File.Delete(SettingsPath);
                }
                // FileMode.Create starts an empty file, and FileShare.None keeps other opens out
                // while writing.
                fs = new FileStream(SettingsPath, FileMode.Create, FileAccess.Write, FileShare.None);
                sw = new StreamWriter(fs);
                sw.WriteLine("AppKey=" + AppKey);
                sw.WriteLine("ATSLocationService=" + LocationServiceUrl);
                sw.WriteLine("RegionalOrgID=" + RegionalOrgID);
                sw.WriteLine("Domain=" + Domain);
                sw.WriteLine("APIUrl=" + APIUrl);
                sw.WriteLine("UserKey=" + UserKey);
                sw.WriteLine("UserOrg=" + UserOrg);
                sw.WriteLine("TerminalID=" + TerminalID);
                sw.WriteLine("ScanningOrg=" + ScanningOrg);
                // Written as its integer value, so Load's 0–3 check reads it back.
                sw.WriteLine("Volume=" + (int)ResultVolume);
                sw.WriteLine("DownloadFirstScanValid=" + this.DownloadFirstScanValid.ToString());
                sw.WriteLine("VerifyOnlyPrompt=" + this.VerifyOnlyPrompt.ToString());
                sw.WriteLine("DeviceID=" + DeviceID);

                sw.Flush();
                sw.Close();
                fs.Close();
                // The backup is removed only after every line has been written and the streams
                // closed.
                if (File.Exists(backupSettingsFile))
                {
                    File.Delete(backupSettingsFile);
                }
            }
            catch
            {
                if (sw != null)
                {
                    sw.Close();
                }
                if (fs != null)
                {
                    fs.Close();
                }
                // A restore happens only when a backup exists. If there was no earlier settings
                // file, a partly written file stays in place.
                if (File.Exists(backupSettingsFile))
                {
                    File.Delete(SettingsPath);
                    File.Move(backupSettingsFile, SettingsPath);
                }
            }
        }

        /// <summary>
        /// Keeps AppKey, LocationServiceUrl and ResultVolume. Clearing ScanningBatch affects memory
        /// only, since Save does not write it.
        /// </summary>
        public void Reset()
        {
            RegionalOrgID = 0;
            Domain = string.Empty;
            APIUrl = string.Empty;
            UserKey = string.Empty;
            UserOrg = 0;
            TerminalID = 0;
            ScanningOrg = 0;
            ScanningBatch = null;
            this.DownloadFirstScanValid = false;
            this.VerifyOnlyPrompt = true;
            Save();
        }
    }
}
