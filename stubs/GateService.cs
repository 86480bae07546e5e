// Stand-in for the gate service that BelviMex calls and that can't be had here: the location
// service (Domain.svc) and the gate API (GateControl.svc, XML2 calls). It reads its users, orgs,
// messages, batches and valid barcodes from GateService.xml beside it, keeps the user keys it
// issues, the redemptions and the validations it has seen in GateService.state.xml beside it
// (written when they change, read back at start; delete it to start fresh), and computes every
// answer from the request and that data.
//
//     mono GateService.exe [port] [--local]
//
// It serves http://127.0.0.1:port/ (8085 unless given): the location service at its root and
// the API under /api/. With --local it also serves the API on https://+:443/api/, as a local
// controller does; Mono's HttpListener takes that certificate from
// ~/.config/.mono/httplistener/443.cer and 443.pvk.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace GateService
{
    public static class Program
    {
        private static readonly XNamespace Api = "http://www.elritia.example/api";

        /// <summary>
        /// Date the API gives a barcode that was never redeemed.
        /// </summary>
        private static readonly DateTime NeverRedeemed = new DateTime(1753, 1, 1);

        /// <summary>
        /// BatchStats fields, indexed by the result code they count.
        /// </summary>
        private static readonly string[] StatFields =
        {
            "ValidForEntry", "AlreadyRedeemed", "VoidOrCanceled", "NotValidForEntry", "NotValidForEvent",
            "ValidMembershipWithAccess", "ValidMembershipWithoutAccess", "ValidMembershipBenefitUsed",
            "MembershipInActive", "MembershipNotApproved", "MembershipExpired", null, null, null, null, null, null,
            "MembershipEventNotAvailable", "MembershipTicketAddFailed", "BatchClosed", "ErrorOccurred", "ErrorMembership"
        };

        /// <summary>
        /// The file that keeps the user keys, redemptions and validations across a restart.
        /// </summary>
        private static readonly string StatePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GateService.state.xml");

        private static XElement data;
        private static Dictionary<string, XElement> users = new Dictionary<string, XElement>();
        private static Dictionary<XElement, DateTime> redeemed = new Dictionary<XElement, DateTime>();
        private static List<Tuple<XElement, string, int>> validations = new List<Tuple<XElement, string, int>>();

        public static void Main(string[] args)
        {
            data = XElement.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GateService.xml"));
            if (File.Exists(StatePath))
            {
                XElement state = XElement.Load(StatePath);
                users = state.Elements("Key").ToDictionary(k => (string)k.Attribute("id"), k => Find(k.Attribute("user")));
                redeemed = state.Elements("Redeemed").ToDictionary(r => Find(r.Attribute("barcode")), r => (DateTime)r.Attribute("at"));
                validations = state.Elements("Validation").Select(v => Tuple.Create(Find(v.Attribute("batch")), (string)v.Attribute("terminal"), (int)v.Attribute("code"))).ToList();
            }
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + args.Where(a => a.All(char.IsDigit)).DefaultIfEmpty("8085").First() + "/");
            if (args.Contains("--local"))
            {
                listener.Prefixes.Add("https://+:443/api/");
            }
            listener.Start();
            Console.WriteLine("Gate service stand-in listening on " + string.Join(" ", listener.Prefixes));
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string answer = Answer(context.Request);
                if (answer == null)
                {
                    context.Response.StatusCode = 404;
                }
                else
                {
                    byte[] body = Encoding.UTF8.GetBytes(answer);
                    context.Response.ContentType = "text/xml; charset=utf-8";
                    context.Response.OutputStream.Write(body, 0, body.Length);
                }
                context.Response.Close();
            }
        }

        private static string Answer(HttpListenerRequest request)
        {
            string path = request.Url.AbsolutePath.ToLowerInvariant();
            NameValueCollection query = request.QueryString;
            if (path.EndsWith("/exists.txt"))
            {
                return "exists";
            }
            if (path.EndsWith("/gatecontrol.svc"))
            {
                return "GateControl";
            }
            string call;
            if (path.EndsWith("/domain.svc/xml2/getservicelocations"))
            {
                call = "getservicelocations";
            }
            else if (path.Contains("/gatecontrol.svc/xml2/"))
            {
                call = path.Substring(path.IndexOf("/gatecontrol.svc/xml2/") + "/gatecontrol.svc/xml2/".Length);
            }
            else
            {
                return null;
            }

            if (query["appkey"] != (string)data.Attribute("appKey"))
            {
                return Error(1, "The application key is not valid");
            }
            if (call == "getservicelocations" || call == "authenticateuser")
            {
                XElement domain = data.Elements("Domain").FirstOrDefault(d => string.Equals((string)d.Attribute("name"), query["domain"], StringComparison.OrdinalIgnoreCase));
                if (domain == null)
                {
                    return Error(2, "Unknown domain");
                }
                return call == "authenticateuser" ? Authenticate(domain, query) : Send(Item("DomainServiceLocations",
                    "LogonDomain", (string)domain.Attribute("name"),
                    "RegionalOrgID", (int)domain.Attribute("regionalOrgID"),
                    "TicketingURL", request.Url.GetLeftPart(UriPartial.Authority) + "/tickets/",
                    "APIURL", request.Url.GetLeftPart(UriPartial.Authority) + "/api/"));
            }

            XElement user;
            if (query["userkey"] == null || !users.TryGetValue(query["userkey"], out user))
            {
                return Error(3, "The user key is not valid");
            }
            XElement userDomain = user.Parent;
            switch (call)
            {
                case "listorgs":
                    return Send(List("Organization", userDomain.Elements("Org")
                        .Where(o => (string)o.Attribute("corpOrgID") == query["corporgid"])
                        .Select(o => Item("Organization", "OrgID", (int)o.Attribute("id"), "Name", (string)o.Attribute("name")))));
                case "listmessages":
                    bool known = userDomain.Elements("Org").Any(o => (string)o.Attribute("id") == query["corporgid"]);
                    return Send(List("GateControlMessage", userDomain.Elements("Message")
                        .Where(m => known)
                        .Select(m => Item("GateControlMessage", "OrgID", int.Parse(query["corporgid"]), "Code", (int)m.Attribute("code"),
                            "ShortMessage", (string)m.Attribute("short"), "Message", (string)m.Attribute("text")))));
                case "listbatches":
                    return Send(List("GateControlBatch", userDomain.Elements("Batch")
                        .Where(b => (string)b.Attribute("orgID") == query["corporgid"])
                        .Select(b => Item("GateControlBatch", "ID", (int)b.Attribute("id"), "OrgID", (int)b.Attribute("orgID"),
                            "Description", (string)b.Attribute("description"), "IsDailyBatch", (bool)b.Attribute("isDailyBatch"),
                            "EventID", (long)b.Attribute("eventID"), "EventName", (string)b.Attribute("eventName"),
                            "EventDate", (DateTime)b.Attribute("eventDate"), "TierID", (long)b.Attribute("tierID"),
                            "ValidationType", (int)b.Attribute("validationType")))));
            }

            XElement batch = userDomain.Elements("Batch").FirstOrDefault(b => (string)b.Attribute("id") == query["batchid"] && (string)b.Attribute("orgID") == query["orgid"]);
            if (batch == null)
            {
                return Error(4, "Unknown batch");
            }
            switch (call)
            {
                case "downloadvalidbarcodes":
                    return Send(List("ValidBarcode", batch.Elements("Barcode").Select(c => Item("ValidBarcode",
                        "BatchID", (int)batch.Attribute("id"), "Barcode", (string)c.Attribute("code"),
                        "RedeemedDateTime", redeemed.ContainsKey(c) ? redeemed[c] : NeverRedeemed,
                        "TicketPrintLogID", (long)c.Attribute("printLogID"), "Message", (string)c.Attribute("message") ?? string.Empty))));
                case "validatebarcode":
                    return Validate(userDomain, batch, query);
                case "batchstats":
                    List<Tuple<XElement, string, int>> seen = validations.Where(v => v.Item1 == batch).ToList();
                    return Send(List("GateControlBatchStats", new[]
                    {
                        Stats(seen),
                        Stats(seen.Where(v => v.Item2 == query["terminalid"]))
                    }));
            }
            return null;
        }

        private static string Authenticate(XElement domain, NameValueCollection query)
        {
            XElement user = domain.Elements("User").FirstOrDefault(u => (string)u.Attribute("name") == query["username"] && (string)u.Attribute("password") == query["password"]);
            if (user == null)
            {
                return Send(Item("AuthStatus", "UserAuthenticated", false));
            }
            string key = Guid.NewGuid().ToString("N");
            users[key] = user;
            Save();
            return Send(Item("AuthStatus",
                "UserAuthenticated", true,
                "Domain", (string)domain.Attribute("name"),
                "RegionalOrgID", (int)domain.Attribute("regionalOrgID"),
                "CorpOrgID", (int)user.Attribute("corpOrgID"),
                "UserKey", key,
                "TerminalID", (int)user.Attribute("terminalID")));
        }

        /// <summary>
        /// A listed barcode not yet redeemed is valid and becomes redeemed; a redeemed one is a
        /// rescan; any other is not valid.
        /// </summary>
        private static string Validate(XElement domain, XElement batch, NameValueCollection query)
        {
            XElement barcode = batch.Elements("Barcode").FirstOrDefault(c => (string)c.Attribute("code") == query["barcode"]);
            int code = 3;
            if (barcode != null)
            {
                code = redeemed.ContainsKey(barcode) ? 1 : 0;
                if (code == 0)
                {
                    redeemed[barcode] = DateTime.Now;
                }
            }
            validations.Add(Tuple.Create(batch, query["terminalid"], code));
            Save();
            XElement message = domain.Elements("Message").First(m => (int)m.Attribute("code") == code);
            return Send(Item("GateControlResult",
                "IsValid", code == 0,
                "Code", code,
                "ShortMessage", (string)message.Attribute("short"),
                "Message", (string)message.Attribute("text")));
        }

        private static void Save()
        {
            new XElement("State",
                users.Select(u => new XElement("Key", new XAttribute("id", u.Key), new XAttribute("user", Id(u.Value)))),
                redeemed.Select(r => new XElement("Redeemed", new XAttribute("barcode", Id(r.Key)), new XAttribute("at", r.Value))),
                validations.Select(v => new XElement("Validation", new XAttribute("batch", Id(v.Item1)), new XAttribute("terminal", v.Item2), new XAttribute("code", v.Item3))))
                .Save(StatePath);
        }

        /// <summary>
        /// Names an element of the data by the name, id or code of it and its parents, as
        /// "demo/501/501000000001".
        /// </summary>
        private static string Id(XElement element)
        {
            return string.Join("/", element.AncestorsAndSelf().Reverse().Skip(1).Select(e => (string)(e.Attribute("name") ?? e.Attribute("id") ?? e.Attribute("code"))));
        }

        private static XElement Find(XAttribute id)
        {
            return data.Descendants().First(e => Id(e) == (string)id);
        }

        private static XElement Stats(IEnumerable<Tuple<XElement, string, int>> seen)
        {
            XElement stats = new XElement("GateControlBatchStats");
            foreach (string field in StatFields.Where(f => f != null))
            {
                stats.Add(new XElement(Api + field, seen.Count(v => StatFields[v.Item3] == field)));
            }
            return stats;
        }

        private static XElement Item(string type, params object[] fields)
        {
            XElement item = new XElement(type);
            for (int i = 0; i < fields.Length; i += 2)
            {
                item.Add(new XElement(Api + (string)fields[i], fields[i + 1]));
            }
            return item;
        }

        private static XElement List(string type, IEnumerable<XElement> items)
        {
            return new XElement("ArrayOf" + type, items);
        }

        private static string Error(int code, string message)
        {
            return Send(Item("ServiceError", "Code", code, "Message", message));
        }

        private static string Send(XElement root)
        {
            root.Add(new XAttribute(XNamespace.Xmlns + "a", Api));
            return root.ToString(SaveOptions.DisableFormatting);
        }
    }
}
