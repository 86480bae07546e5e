/*
 * Fetches XML from a remote service over HTTP GET and turns it into plain data objects, some of
 * which can also be loaded from local DataRow tables. Each public method on HHWebRequester builds
 * a query-string URL from values held in HHSettings.Manager, then passes it to MakeWebRequest.
 * MakeWebRequest first asks CheckConnection.State for any network connection, performs the
 * request, and gives the body to CheckForErrors, which recognises an error payload. Only when no
 * error comes back does the caller run XmlSerializer over the same text to build its result type.
 * The data classes below mark their elements with one shared XML namespace so that they match the
 * service's XML, and the only shared state is the static settings read on every call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Windows.Forms;

namespace BelviMex
{
    /// <summary>
    /// Stateless static helpers: every call builds its URL afresh from the current settings, so a
    /// change to HHSettings.Manager takes effect on the next request.
    /// </summary>
    internal class HHWebRequester
    {
        #region "Shared Methods"

        /// <summary>
        /// Returns the raw response body and reports failure through error, which is null on
        /// success. Results stays empty when the request itself fails. It can still hold the body
        /// when the failure comes later, for example when CheckForErrors throws while
        /// deserializing. Unless suppressMessage is true, any error is also shown to the user in a
        /// modal box before the method returns.
        /// </summary>
        public static string MakeWebRequest(string requestURL, int timeoutMS, string operation, out ServiceError error, bool suppressMessage, string spAddress)
        {
            string results = string.Empty;
            error = null;

            HttpWebRequest http = null;
            WebResponse webResp = null;

            bool inetConn;

            // First check for connectivity
            inetConn = CheckConnection.State();

            if (inetConn)
            {
                try
                {
                    http = (HttpWebRequest)HttpWebRequest.Create(requestURL);
                    http.Method = "GET";

                    // A non-positive timeout falls back to 10000 ms. Every caller in this class
                    // passes 0, so all requests here wait at most 10 seconds.
                    if (timeoutMS > 0)
                    {
                        http.Timeout = timeoutMS;
                    }
                    else
                    {
                        http.Timeout = 10000;
                    }

                    // HttpWebRequest throws WebException on timeouts, name-resolution failures and
                    // non-success HTTP statuses, so reaching the next line means the server
                    // answered successfully.
                    webResp = http.GetResponse();

                    using (Stream stream = webResp.GetResponseStream())
                    {
                        using (StreamReader sr = new StreamReader(stream))
                        {
                            results = sr.ReadToEnd();
                            // Detection is by content, not by HTTP status, so a successful
                            // response whose body is an error document still produces a non-null
                            // error.
                            error = CheckForErrors(results);
                        }
                    }
                }
                catch (WebException)
                {
                    // Every WebException gets code 9999, the same code as the no-connection branch
                    // below, so callers cannot tell a timeout from a missing network by the code
                    // alone.
                    error = new ServiceError();

                    error.Code = 9999;
                    error.Message = "Unable to establish a connection";
                }
                catch (Exception)
                {
                    // Process error

                    error = new ServiceError();

                    // This branch also catches failures from CheckForErrors, such as malformed
                    // error XML. In that case results has already been filled with the body.
                    error.Code = 9998;

                    // Operation is the caller's short verb phrase, for example "get service
                    // locations", giving the message "There was an error while attempting to get
                    // service locations".
                    error.Message = "There was an error while attempting to " + operation;
                }
                finally
                {
                    // Runs on success and on failure, so the response is closed and the request
                    // aborted on every path that created them. The null assignments only clear the
                    // locals.
                    if (webResp != null) webResp.Close();
                    if (http != null) http.Abort();

                    webResp = null;
                    http = null;
                }
            }
            else
            {
                error = new ServiceError();
                error.Code = 9999;
                error.Message = "Your device doesn't appear to be connected to the internet. Please ensure a proper connection before attempting this operation.";
            }

            // Alert the user to any errors
            if ((suppressMessage == false) && error != null)
            {
                // ValidateBarcode is the only caller here that passes true, so its errors reach
                // its own caller without a dialog.
                MessageBox.Show(error.Message, "Attention", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
            }

            return results;
        }

        /// <summary>
        /// Returns null when the body does not look like an error, otherwise the error deserialized
        /// from the body. The search lower-cases the whole body, so the word matches in any case
        /// and anywhere in the text, including inside element values.
        /// </summary>
        private static ServiceError CheckForErrors(string results)
        {
            ServiceError res = null;

            if (results.ToLower().IndexOf("serviceerror") >= 0)
            {
                // Need to replace the link for 'xsi:schemaLocation' because the 
                // compact framework chokes when this element has an invalid URL
                if (results.ToLower().IndexOf("http://www.elritia.example/servicelocation") >= 0)
                {
                    results = results.Replace(@"http://www.elritia.example/servicelocation", @"http://www.elritia.example/api");
                }

                // These defaults are replaced by the deserialized object. If Deserialize throws,
                // the exception goes up to MakeWebRequest's general catch instead.
                res = new ServiceError();
                res.Code = 9001;
                res.Message = "Unknown error encountered";

                using (XmlReader reader = XmlReader.Create(new StringReader(results)))
                {
                    XmlSerializer se = new XmlSerializer(typeof(ServiceError));

                    // XmlSerializer expects the root element to be named after the type,
                    // ServiceError, with child elements in the namespace declared on its
                    // properties.
                    res = (ServiceError)se.Deserialize(reader);
                }
            }

            return res;
        }

        /// <summary>
        /// Returns null on any failure. The error found here stays local, so callers only see a
        /// null result, plus the dialog that MakeWebRequest shows because suppressMessage is false.
        /// </summary>
        public static DomainServiceLocations GetServiceLocations(string domain)
        {
            DomainServiceLocations retVal = null;

            ServiceError error = null;

            try
            {
                // Only the domain is escaped. The app key comes from settings as is, and the
                // trailing "&" leaves an empty last parameter.
                string results = MakeWebRequest(HHSettings.Manager.LocationServiceUrl + "Domain.svc/XML2/GetServiceLocations?appkey="
                                    + HHSettings.Manager.AppKey + "&" + "domain=" + Uri.EscapeDataString(domain) + "&", 0, "get service locations", out error, 
                                    false, HHSettings.Manager.LocationServiceUrl);

                if (error == null)
                {
                    using (XmlReader reader = XmlReader.Create(new StringReader(results)))
                    {
                        XmlSerializer se = new XmlSerializer(typeof(DomainServiceLocations));

                        retVal = (DomainServiceLocations)se.Deserialize(reader);
                        // Rewrites substrings of the returned API address in sequence. For
                        // example, "x-prod1.y" becomes "x-prod2.y" and "x-prod5.y" becomes
                        // "x-prod6.y". A null APIURL throws here, which lands in the catch below
                        // and makes the method return null.
                        retVal.APIURL = retVal.APIURL.Replace("prod1", "prod2").Replace("prod3", "prod4").Replace("prod5", "prod6");
                    }
                }
            }
            catch (Exception)
            {
                // This dialog appears in addition to any one MakeWebRequest already showed, if the
                // exception happens after the request, for example during deserialization.
                MessageBox.Show("An unknown error has occurred");
                error = new ServiceError();
                error.Code = 9998;
                error.Message = "An unknown error has occurred";
            }

            return retVal;
        }

        /// <summary>
        /// Username, password and domain are escaped before being put in the query string, while
        /// the device id is appended unchanged. Returns null when the request fails or the body
        /// cannot be deserialized as AuthStatus.
        /// </summary>
        public static AuthStatus AuthenticateUser(string apiURL, string username, string password, string domain)
        {
            AuthStatus retVal = null;

            ServiceError error = null;

            try
            {
                string results = MakeWebRequest(apiURL + "GateControl.svc/XML2/AuthenticateUser?appkey="
                                    + HHSettings.Manager.AppKey + "&" + "username=" + Uri.EscapeDataString(username)
                                    + "&" + "password=" + Uri.EscapeDataString(password) + "&"
                                    + "domain=" + Uri.EscapeDataString(domain) + "&"
                                    + "deviceid=" + HHSettings.Manager.DeviceID, 0, "authenticate", out error,
                                    false, apiURL);

                if (error == null)
                {
                    using (XmlReader reader = XmlReader.Create(new StringReader(results)))
                    {
                        XmlSerializer se = new XmlSerializer(typeof(AuthStatus));

                        retVal = (AuthStatus)se.Deserialize(reader);
                    }
                }
            }
            catch (Exception)
            {
                MessageBox.Show("An unknown error has occurred");
                error = new ServiceError();
                error.Code = 9998;
                error.Message = "An unknown error has occurred";
            }

            return retVal;
        }

        /// <summary>
        /// Returns null on failure with error set, unlike GetBatchList, which returns an empty
        /// list. The org is taken from settings (UserOrg), not from a parameter.
        /// </summary>
        public static List<Organization> ListOrganizations(out ServiceError error)
        {
            List<Organization> retVal = null;

            error = null;

            try
            {
                string results = MakeWebRequest(HHSettings.Manager.APIUrl + "GateControl.svc/XML2/ListOrgs?appkey="
                                    + HHSettings.Manager.AppKey + "&" + "userkey=" + HHSettings.Manager.UserKey + "&"
                                    + "corporgid=" + HHSettings.Manager.UserOrg, 0, "organization list", out error,
                                    false, HHSettings.Manager.APIUrl);

                if (error == null)
                {
                    using (XmlReader reader = XmlReader.Create(new StringReader(results)))
                    {
                        // XmlSerializer reads an array type from a root element named
                        // ArrayOfOrganization, and the items from elements named after the class.
                        XmlSerializer se = new XmlSerializer(typeof(Organization[]));

                        retVal = new List<Organization>((Organization[])se.Deserialize(reader));
                    }
                }
            }
            catch (Exception)
            {
                MessageBox.Show("An unknown error has occurred");
                error = new ServiceError();
                error.Code = 9998;
                error.Message = "An unknown error has occurred";
            }

            return retVal;
        }

        /// <summary>
        /// Same pattern as ListOrganizations, but the corporgid value comes from the orgID
        /// argument. The result is null on failure.
        /// </summary>
        public static List<GateControlMessage> ListMessages(int orgID, out ServiceError error)
        {
            List<GateControlMessage> retVal = null;

            error = null;

            try
            {
                string results = MakeWebRequest(HHSettings.Manager.APIUrl + "GateControl.svc/XML2/ListMessages?appkey="
                                    + HHSettings.Manager.AppKey + "&" + "userkey=" + HHSettings.Manager.UserKey + "&"
                                    + "corporgid=" + orgID, 0, "message list", out error,
                                    false, HHSettings.Manager.APIUrl);

                if (error == null)
                {
                    using (XmlReader reader = XmlReader.Create(new StringReader(results)))
                    {
                        XmlSerializer se = new XmlSerializer(typeof(GateControlMessage[]));

                        retVal = new List<GateControlMessage>((GateControlMessage[])se.Deserialize(reader));
                    }
                }
            }
            catch (Exception)
            {
                MessageBox.Show("An unknown error has occurred");
                error = new ServiceError();
                error.Code = 9998;
                error.Message = "An unknown error has occurred";
            }

            return retVal;
        }

        public static List<GateControlBatch> GetBatchList(out ServiceError error)
        {
            // Starts as an empty list, so callers get an empty, non-null list on any failure and
            // must read error to tell "no batches" from "request failed".
            List<GateControlBatch> retVal = new List<GateControlBatch>();

            error = null;

            try
            {
                string results = MakeWebRequest(HHSettings.Manager.APIUrl + "GateControl.svc/XML2/ListBatches?appkey="
                                    + HHSettings.Manager.AppKey + "&" + "userkey=" + HHSettings.Manager.UserKey + "&"
                                    + "corporgid=" + HHSettings.Manager.ScanningOrg.ToString(), 0, "getting batch list", out error,
                                    false, HHSettings.Manager.APIUrl);

                if (error == null)
                {
                    using (XmlReader reader = XmlReader.Create(new StringReader(results)))
                    {
                        XmlSerializer se = new XmlSerializer(typeof(GateControlBatch[]));

                        retVal = new List<GateControlBatch>((GateControlBatch[])se.Deserialize(reader));
                    }
                }
            }
            catch (Exception)
            {
                MessageBox.Show("An unknown error has occurred");
                error = new ServiceError();
                error.Code = 9998;
                error.Message = "An unknown error has occurred";
            }

            return retVal;
        }

        /// <summary>
        /// Any error stays inside this method, so an empty list can mean either no barcodes or a
        /// failed download. The dialog from MakeWebRequest is the only sign of failure.
        /// </summary>
        public static List<ValidBarcode> GetValidBarcodes(GateControlBatch gb)
        {
            List<ValidBarcode> retVal = new List<ValidBarcode>();

            ServiceError error = null;

            try
            {
                string results = MakeWebRequest(HHSettings.Manager.APIUrl + "GateControl.svc/XML2/DownloadValidBarcodes?appkey="
                                    + HHSettings.Manager.AppKey + "&" + "userkey=" + HHSettings.Manager.UserKey + "&" 
                                    + "orgid=" + gb.OrgID + "&" + "batchid=" + gb.ID, 0, "downloading valid barcodes", out error,
                                    false, HHSettings.Manager.APIUrl);

                if (error == null)
                {
                    using (XmlReader reader = XmlReader.Create(new StringReader(results)))
                    {
                        XmlSerializer se = new XmlSerializer(typeof(ValidBarcode[]));

                        retVal = new List<ValidBarcode>((ValidBarcode[])se.Deserialize(reader));
                    }
                }
            }
            catch (Exception)
            {
                MessageBox.Show("An unknown error has occurred");
                error = new ServiceError();
                error.Code = 9998;
                error.Message = "An unknown error has occurred";
            }

            return retVal;
        }

        public static GateControlResult ValidateBarcode(GateControlBatch batch, string barcode, out ServiceError error)
        {
            // Starts from a default result: IsValid false, Code 0 and empty messages. That default
            // is what comes back when the request fails, so callers must check error rather than
            // testing for null.
            GateControlResult retVal = new GateControlResult();

            error = null;

            try
            {
                // The query carries terminal, org, batch, event and tier identifiers from the
                // batch and the settings. The barcode is appended as given, without escaping.
                string results = MakeWebRequest(HHSettings.Manager.APIUrl + "GateControl.svc/XML2/ValidateBarcode?appkey="
                                    + HHSettings.Manager.AppKey + "&"
                                    + "userkey=" + HHSettings.Manager.UserKey + "&"
                                    + "terminalid=" + HHSettings.Manager.TerminalID + "&"
                                    + "orgid=" + batch.OrgID.ToString() + "&"
                                    + "batchid=" + batch.ID.ToString() + "&"
                                    + "eventid=" + batch.EventID + "&"
                                    + "tierid=" + batch.TierID + "&"
                                    + "barcode=" + barcode, 0, "validating barcode", out error, true, HHSettings.Manager.APIUrl);

                if (error == null)
                {
                    using (XmlReader reader = XmlReader.Create(new StringReader(results)))
                    {
                        XmlSerializer se = new XmlSerializer(typeof(GateControlResult));

                        retVal = (GateControlResult)se.Deserialize(reader);
                    }
                }
            }
            catch (Exception)
            {
                MessageBox.Show("An unknown error has occurred");
                error = new ServiceError();
                error.Code = 9998;
                error.Message = "An unknown error has occurred";
            }

            return retVal;
        }

        /// <summary>
        /// Like GetValidBarcodes, this returns an empty list on failure and does not expose the
        /// error.
        /// </summary>
        public static List<GateControlBatchStats> GetBatchStats(GateControlBatch gb)
        {
            List<GateControlBatchStats> retVal = new List<GateControlBatchStats>();

            ServiceError error = null;

            try
            {
                string results = MakeWebRequest(HHSettings.Manager.APIUrl + "GateControl.svc/XML2/BatchStats?appkey="
                                    + HHSettings.Manager.AppKey + "&"
                                    + "userkey=" + HHSettings.Manager.UserKey + "&"
                                    + "orgid=" + gb.OrgID + "&"
                                    + "batchid=" + gb.ID + "&"
                                    + "terminalid=" + HHSettings.Manager.TerminalID, 0, "getting batch stats", out error, false, HHSettings.Manager.APIUrl);

                if (error == null)
                {
                    using (XmlReader reader = XmlReader.Create(new StringReader(results)))
                    {
                        XmlSerializer se = new XmlSerializer(typeof(GateControlBatchStats[]));

                        retVal = new List<GateControlBatchStats>((GateControlBatchStats[])se.Deserialize(reader));
                    }
                }
            }
            catch (Exception)
            {
                MessageBox.Show("An unknown error has occurred");
                error = new ServiceError();
                error.Code = 9998;
                error.Message = "An unknown error has occurred";
            }

            return retVal;
        }

        #endregion
    }

    /// <summary>
    /// Connectivity probes: State asks the operating system for any connection, and Web proves an
    /// end-to-end route by fetching a page.
    /// </summary>
    public class CheckConnection
    {
        /// <summary>
        /// P/Invoke into the Windows internet API. The native function writes connection flags into
        /// state and returns true when a connection is reported.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("wininet.dll")]
        private extern static bool InternetGetConnectedState(ref InternetConnectionState_e state, int reserved);

        /// <summary>
        /// Bit flags, so the native call may report several at once, for example LAN together with
        /// proxy.
        /// </summary>
        [Flags]
        private enum InternetConnectionState_e : int
        {
            INTERNET_CONNECTION_MODEM = 0x1,
            INTERNET_CONNECTION_LAN = 0x2,
            INTERNET_CONNECTION_PROXY = 0x4,
            INTERNET_RAS_INSTALLED = 0x10,
            INTERNET_CONNECTION_OFFLINE = 0x20,
            INTERNET_CONNECTION_CONFIGURED = 0x40,
        }

        /// <summary>
        /// This returns true if the device has any sort of connection,
        /// but it doesn't test if that connection routes to the internet.
        /// You must use "Web()" to test an actual internet route
        /// </summary>
        public static bool State()
        {
            // Local Vars
            InternetConnectionState_e flags = 0;

            // The flags filled in by the call are discarded, so only the boolean result matters.
            return InternetGetConnectedState(ref flags, 0);
        }

        /// <summary>
        /// This test retrieves results from a static internet address
        /// to determine if it's connected to the internet or not
        /// </summary>
        /// <param name="address">If NULL we will default to www.elritia.example</param>
        public static bool Web(string address, string spAddress)
        {
            // Uses a default timeout of 7000 ms.
            return Web(address, spAddress, 7000);
        }

        public static bool Web(string address, string spAddress, int timeoutMS)
        {
            // Starts optimistic and becomes false only on an exception or when State reports no
            // connection.
            bool res = true;

            if (address == null)
            {
                // This is a static address we know should respond,
                // to check our internet connectivity
                address = "http://www.elritia.example";
            }

            // First check for connectivity
            if (State())
            {
                // Local Vars
                HttpWebRequest http = null;
                WebResponse webResp = null;
                
                try
                {
                    http = (HttpWebRequest)HttpWebRequest.Create(address);
                    http.Method = "GET";
                    http.Timeout = timeoutMS;

                    webResp = http.GetResponse();

                    using (Stream stream = webResp.GetResponseStream())
                    {
                        using (StreamReader sr = new StreamReader(stream))
                        {
                            // The body is read in full and thrown away. This makes the probe
                            // depend on the whole response arriving, not just the headers.
                            sr.ReadToEnd();
                        }
                    }
                }
                catch (Exception)
                {  // Failed
                    // Any exception counts as offline, including timeouts, HTTP error statuses and
                    // malformed addresses.
                    res = false;
                }
                finally
                {
                    if (webResp != null) webResp.Close();
                    if (http != null) http.Abort();

                    webResp = null;
                    http = null;
                }
            }
            else
            {
                // Not even connected
                res = false;
            }

            return res;
        }
    }

    /// <summary>
    /// Result of AuthenticateUser. Any element missing from the XML leaves its property at its
    /// default: false, 0 or null.
    /// </summary>
    [Serializable]
    public class AuthStatus
    {
        [XmlElement(Namespace = "http://www.elritia.example/api")]
        public bool UserAuthenticated { get; set; }
        [XmlElement(Namespace = "http://www.elritia.example/api")]
        public string Domain { get; set; }
        [XmlElement(Namespace = "http://www.elritia.example/api")]
        public int RegionalOrgID { get; set; }
        [XmlElement(Namespace = "http://www.elritia.example/api")]
        public int CorpOrgID { get; set; }
        [XmlElement(Namespace = "http://www.elritia.example/api")]
        public string UserKey { get; set; }
        [XmlElement(Namespace = "http://www.elritia.example/api")]
        public int TerminalID { get; set; }
    }

    /// <summary>
    /// Result of GetServiceLocations. Its APIURL is rewritten by that method right after
    /// deserialization.
    /// </summary>
    [Serializable]
    public class DomainServiceLocations
    {
        [XmlElement(Namespace="http://www.elritia.example/api")]
        public string LogonDomain { get; set; }
        [XmlElement(Namespace = "http://www.elritia.example/api")]
        public int RegionalOrgID { get; set; }
        [XmlElement(Namespace = "http://www.elritia.example/api")]
        public string TicketingURL { get; set; }
        [XmlElement(Namespace = "http://www.elritia.example/api")]
        public string APIURL { get; set; }
    }

    /// <summary>
    /// Built either from service XML through the parameterless constructor or from a local table
    /// row. RegionalOrgID and Domain have no XmlElement attribute, so they only get values from the
    /// namespace-less elements or from the DataRow constructor.
    /// </summary>
    [Serializable]
    public class Organization
    {
        #region "Properties"

        [XmlElement(Namespace = "http://www.elritia.example/api")]
        public int OrgID { get; set; }
        [XmlElement(Namespace = "http://www.elritia.example/api")]
        public string OrgGUID { get; set; }
        [XmlElement(Namespace = "http://www.elritia.example/api")]
        public string Name { get; set; }

        // These may not be detected / populated via the web service;
        // however, we are exposing them to keep in sync with the local database
        public int RegionalOrgID { get; set; }
        public string Domain { get; set; }

        #endregion

        #region "Constructors"

        /// <summary>
        /// The string properties start empty rather than null, so an element missing from the XML
        /// still leaves a usable value.
        /// </summary>
        public Organization()
        {
            Domain = string.Empty;
            Name = string.Empty;
            OrgGUID = string.Empty;
        }

        /// <summary>
        /// The row's "ID" column becomes OrgID. Convert.ToString turns a DBNull into an empty
        /// string, while Convert.ToInt32 on a DBNull throws InvalidCastException, so the ID and
        /// RegionalOrgID columns must hold values.
        /// </summary>
        public Organization(DataRow dr)
        {
            this.OrgID = Convert.ToInt32(dr["ID"]);
            this.Name = Convert.ToString(dr["Name"]);
            this.RegionalOrgID = Convert.ToInt32(dr["RegionalOrgID"]);
            this.Domain = Convert.ToString(dr["Domain"]);
            // No GUID column is read, so rows always give an empty GUID.
            this.OrgGUID = string.Empty;
        }

        #endregion
    }

    /// <summary>
    /// A batch as sent by the service or stored locally. InternalID and PopulatedDateTime have no
    /// XmlElement attribute and are mainly filled through the DataRow constructor.
    /// </summary>
    [Serializable]
    public class GateControlBatch
    {
        #region "Fields"

        /// <summary>
        /// Backing fields for the two clamped dates below.
        /// </summary>
        private DateTime _EventDate;
        private DateTime _PopulatedDateTime;

        #endregion

        #region "Properties"

        public int InternalID { get; set; }

        [XmlElement(Namespace = "http://www.elritia.example/api")]
        public int ID { get; set; }
        [XmlElement(Namespace = "http://www.elritia.example/api")]
        public int OrgID { get; set; }
        [XmlElement(Namespace = "http://www.elritia.example/api")]
        public string Description { get; set; }
        [XmlElement(Namespace = "http://www.elritia.example/api")]
        public bool IsDailyBatch { get; set; }
        [XmlElement(Namespace = "http://www.elritia.example/api")]
        public long EventID { get; set; }
        [XmlElement(Namespace = "http://www.elritia.example/api")]
        public string EventName { get; set; }
        [XmlElement(Namespace = "http://www.elritia.example/api")]
        public DateTime EventDate 
        { 
            get
            {
                return _EventDate;
            }
            set
            {
                // Any value at or before SqlMinDate is stored as SqlMinDate. For example,
                // DateTime.MinValue becomes SqlMinDate, while any later date is kept unchanged.
                if (value <= HHSettings.Manager.SqlMinDate)
                {
                    _EventDate = HHSettings.Manager.SqlMinDate;
                }
                else
                {
                    _EventDate = value;
                }
            }
        }
        [XmlElement(Namespace = "http://www.elritia.example/api")]
        public long TierID { get; set; }
        [XmlElement(Namespace = "http://www.elritia.example/api")]
        public int ValidationType { get; set; }
        /// <summary>
        /// Same clamp as EventDate, with no XmlElement attribute.
        /// </summary>
        public DateTime PopulatedDateTime 
        {
            get
            {
                return _PopulatedDateTime;
            }
            set
            {
                if (value <= HHSettings.Manager.SqlMinDate)
                {
                    _PopulatedDateTime = HHSettings.Manager.SqlMinDate;
                }
                else
                {
                    _PopulatedDateTime = value;
                }
            }
        }
        #endregion

        #region "Constructors"

        /// <summary>
        /// Only _PopulatedDateTime is set to SqlMinDate here. _EventDate stays at DateTime.MinValue
        /// until its setter runs.
        /// </summary>
        public GateControlBatch() 
        {
            EventName = string.Empty;
            Description = string.Empty;

            _PopulatedDateTime = HHSettings.Manager.SqlMinDate;
        }

        /// <summary>
        /// Assigns through the property setters, so both dates are clamped. The column names differ
        /// from the property names: "BatchID" becomes ID. DBNull in any numeric, boolean or date
        /// column throws InvalidCastException.
        /// </summary>
        public GateControlBatch(DataRow dr)
        {
            this.ID = Convert.ToInt32(dr["BatchID"]);
            this.OrgID = Convert.ToInt32(dr["OrgID"]);
            this.Description = Convert.ToString(dr["Description"]);
            this.IsDailyBatch = Convert.ToBoolean(dr["IsDailyBatch"]);
            this.EventID = Convert.ToInt64(dr["EventID"]);
            this.EventName = Convert.ToString(dr["EventName"]);
            this.EventDate = Convert.ToDateTime(dr["EventDate"]);
            this.TierID = Convert.ToInt64(dr["TierID"]);
            this.PopulatedDateTime = Convert.ToDateTime(dr["PopulatedDateTime"]);
            this.ValidationType = Convert.ToInt32(dr["ValidationType"]);
            this.InternalID = Convert.ToInt32(dr["InternalID"]);
        }

        #endregion
    }

    /// <summary>
    /// Result of ValidateBarcode. Its empty-string defaults mean a failed validation still yields
    /// non-null messages.
    /// </summary>
    [Serializable]
    public class GateControlResult
    {
        #region "Properties"

        [XmlElement(Namespace = "http://www.elritia.example/api")]
        public bool IsValid { get; set; }
        [XmlElement(Namespace = "http://www.elritia.example/api")]
        public int Code { get; set; }
        [XmlElement(Namespace = "http://www.elritia.example/api")]
        public string ShortMessage { get; set; }
        [XmlElement(Namespace = "http://www.elritia.example/api")]
        public string Message { get; set; }

        #endregion

        #region "Contructors"

        /// <summary>
        /// Strings start empty, so the default instance returned on failure has IsValid false, Code
        /// 0 and empty messages.
        /// </summary>
        public GateControlResult()
        {
            ShortMessage = string.Empty;
            Message = string.Empty;
        }

        #endregion

    }

    /// <summary>
    /// A coded message tied to an organisation, loaded from the service by ListMessages or from a
    /// local row.
    /// </summary>
    [Serializable]
    public class GateControlMessage
    {
        #region "Properties"

        [XmlElement(Namespace = "http://www.elritia.example/api")]
        public int OrgID { get; set; }
        [XmlElement(Namespace = "http://www.elritia.example/api")]
        public int Code { get; set; }
        [XmlElement(Namespace = "http://www.elritia.example/api")]
        public string ShortMessage { get; set; }
        [XmlElement(Namespace = "http://www.elritia.example/api")]
        public string Message { get; set; }

        #endregion

        #region "Contructors"

        /// <summary>
        /// Unlike the other classes here, this constructor leaves ShortMessage and Message null.
        /// </summary>
        public GateControlMessage()
        {
        }

        /// <summary>
        /// The columns map one-to-one onto the properties by name. A DBNull in OrgID or Code throws
        /// InvalidCastException.
        /// </summary>
        public GateControlMessage(DataRow dr)
        {
            this.OrgID = Convert.ToInt32(dr["OrgID"]);
            this.Code = Convert.ToInt32(dr["Code"]);
            this.ShortMessage = Convert.ToString(dr["ShortMessage"]);
            this.Message = Convert.ToString(dr["Message"]);
        }
        #endregion

    }

    /// <summary>
    /// Built either by MakeWebRequest with a local code (9999 or 9998) or by deserializing an error
    /// document in CheckForErrors.
    /// </summary>
    [Serializable]
    public class ServiceError
    {
        #region "Properties"

        [XmlElement(Namespace = "http://www.elritia.example/api")]
        public int Code { get; set; }
        [XmlElement(Namespace = "http://www.elritia.example/api")]
        public string Message { get; set; }

        #endregion

    }

    /// <summary>
    /// A barcode accepted for a batch. ID and InternalBatchID have no XmlElement attribute and are
    /// filled from local rows, while the attributed properties come from the service.
    /// </summary>
    [Serializable]
    public class ValidBarcode
    {
        #region "Properties"

        public long ID { get; set; }
        public int InternalBatchID { get; set; }
        [XmlElement(Namespace = "http://www.elritia.example/api")]
        public int BatchID { get; set; }
        [XmlElement(Namespace = "http://www.elritia.example/api")]
        public string Barcode { get; set; }
        [XmlElement(Namespace = "http://www.elritia.example/api")]
        public DateTime RedeemedDateTime { get; set; }
        [XmlElement(Namespace = "http://www.elritia.example/api")]
        public long TicketPrintLogID { get; set; }
        [XmlElement(Namespace = "http://www.elritia.example/api")]
        public string Message { get; set; }

        #endregion

        #region "Constructors"

        public ValidBarcode()
        {
            Barcode = string.Empty;
            Message = string.Empty;
        }

        /// <summary>
        /// BatchID is not read from the row and stays 0. The row's "ValidBarcodeID" column becomes
        /// ID.
        /// </summary>
        public ValidBarcode(DataRow dr)
        {
            this.ID = Convert.ToInt64(dr["ValidBarcodeID"]);
            this.InternalBatchID = Convert.ToInt32(dr["InternalBatchID"]);
            this.Barcode = Convert.ToString(dr["Barcode"]);
            this.RedeemedDateTime = Convert.ToDateTime(dr["RedeemedDateTime"]);
            this.TicketPrintLogID = Convert.ToInt64(dr["TicketPrintLogID"]);
            this.Message = Convert.ToString(dr["Message"]);
        }

        /// <summary>
        /// ID is not set and stays 0, so an instance built this way has no local row id until one
        /// is assigned.
        /// </summary>
        public ValidBarcode(int internalBatchID, int batchID, string barcode, DateTime redeemDT, long ticketPrintLogID, string message)
        {
            this.InternalBatchID = internalBatchID;
            this.BatchID = batchID;
            this.Barcode = barcode;
            this.RedeemedDateTime = redeemDT;
            this.TicketPrintLogID = ticketPrintLogID;
            this.Message = message;
        }

        #endregion
    }

    /// <summary>
    /// A record of one scan, with no XML attributes. It is only built through its constructors
    /// here, either empty or from a local row.
    /// </summary>
    [Serializable]
    public class ScanLogData
    {
        #region "Properties"

        public long ID { get; set; }
        public int InternalBatchID { get; set; }
        public string Barcode { get; set; }
        public DateTime ScanDateTime { get; set; }
        public int Code { get; set; }
        public long TicketPrintLogID { get; set; }
        public int ScanMode { get; set; }
        public string Message { get; set; }

        #endregion

        #region "Constructors"

        public ScanLogData()
        {
            Barcode = string.Empty;
            Message = string.Empty;
        }

        /// <summary>
        /// The row's "ScanLogID" column becomes ID. DBNull in any numeric or date column throws
        /// InvalidCastException, while Barcode and Message become empty strings.
        /// </summary>
        public ScanLogData(DataRow dr)
        {
            this.ID = Convert.ToInt64(dr["ScanLogID"]);
            this.InternalBatchID = Convert.ToInt32(dr["InternalBatchID"]);
            this.Barcode = Convert.ToString(dr["Barcode"]);
            this.ScanDateTime = Convert.ToDateTime(dr["ScanDateTime"]);
            this.Code = Convert.ToInt32(dr["Code"]);
            this.TicketPrintLogID = Convert.ToInt64(dr["TicketPrintLogID"]);
            this.ScanMode = Convert.ToInt32(dr["ScanMode"]);
            this.Message = Convert.ToString(dr["Message"]);
        }
        #endregion
    }
}
