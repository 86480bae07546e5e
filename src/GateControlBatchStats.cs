/*
 * Tallies scan outcomes into sixteen counters keyed by numeric result code, and exposes them for
 * XML serialization alongside four group totals. The list constructor walks each log once and
 * increments the matching counter. The totals are recomputed from the counters on every read, so
 * they always agree with them. Because the counters are plain settable properties, values that are
 * deserialized or set by hand feed the totals the same way.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace BelviMex
{
    public class GateControlBatchStats
    {
        //Valid
        [XmlElement(Namespace = "http://www.elritia.example/api")]
        public int ValidForEntry { get; set; }

        [XmlElement(Namespace = "http://www.elritia.example/api")]
        public int ValidMembershipWithAccess { get; set; }

        //ReScan
        [XmlElement(Namespace = "http://www.elritia.example/api")]
        public int AlreadyRedeemed { get; set; }

        [XmlElement(Namespace = "http://www.elritia.example/api")]
        public int ValidMembershipBenefitUsed { get; set; }

        [XmlElement(Namespace = "http://www.elritia.example/api")]
        public int VoidOrCanceled { get; set; }

        //InValid
        [XmlElement(Namespace = "http://www.elritia.example/api")]
        public int NotValidForEntry { get; set; }

        [XmlElement(Namespace = "http://www.elritia.example/api")]
        public int NotValidForEvent { get; set; }

        [XmlElement(Namespace = "http://www.elritia.example/api")]
        public int ValidMembershipWithoutAccess { get; set; }

        [XmlElement(Namespace = "http://www.elritia.example/api")]
        public int MembershipInActive { get; set; }

        [XmlElement(Namespace = "http://www.elritia.example/api")]
        public int MembershipNotApproved { get; set; }

        [XmlElement(Namespace = "http://www.elritia.example/api")]
        public int MembershipExpired { get; set; }

        [XmlElement(Namespace = "http://www.elritia.example/api")]
        public int MembershipEventNotAvailable { get; set; }

        [XmlElement(Namespace = "http://www.elritia.example/api")]
        public int MembershipTicketAddFailed { get; set; }

        //Errors
        [XmlElement(Namespace = "http://www.elritia.example/api")]
        public int BatchClosed { get; set; }

        [XmlElement(Namespace = "http://www.elritia.example/api")]
        public int ErrorOccurred { get; set; }

        [XmlElement(Namespace = "http://www.elritia.example/api")]
        public int ErrorMembership { get; set; }


        /// <summary>
        /// Like the other totals, this is get-only, so XmlSerializer writes no element for it. It
        /// is rebuilt from the counters after deserialization.
        /// </summary>
        public int ValidTotal
        {
            get { return ValidForEntry + ValidMembershipWithAccess; }
        }

        /// <summary>
        /// Sums the three rescan outcomes, void or canceled scans among them.
        /// </summary>
        public int ReScanTotal
        {
            get { return AlreadyRedeemed + ValidMembershipBenefitUsed + VoidOrCanceled; }
        }

        public int InValidTotal
        {
            get
            {
                // Sums seven counters. MembershipTicketAddFailed sits with the invalid outcomes
                // above but is counted in ErrorTotal instead, so each of the sixteen counters
                // lands in exactly one total (2 + 3 + 7 + 4).
                return MembershipEventNotAvailable + MembershipExpired + MembershipInActive + MembershipNotApproved +
                        NotValidForEntry + NotValidForEvent + ValidMembershipWithoutAccess;
            }
        }

        public int ErrorTotal
        {
            get { return BatchClosed + ErrorMembership + ErrorOccurred + MembershipTicketAddFailed; }
        }

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to deserialize, and every counter
        /// starts at zero here.
        /// </summary>
        public GateControlBatchStats() { }

        /// <summary>
        /// Takes a scanlog and separates data into counts
        /// </summary>
        /// <param name="sLogs"></param>
        public GateControlBatchStats(List<ScanLogData> sLogs)
        {
            // Each log adds one to at most one counter. An empty list leaves every count at zero,
            // and a null list throws when enumerated. For example, codes 0, 0, 5, 1 and 19 give
            // ValidForEntry 2 and ValidMembershipWithAccess 1, so ValidTotal is 3, ReScanTotal 1,
            // ErrorTotal 1 and InValidTotal 0.
            foreach (var sLog in sLogs)
            {
                // There is no default branch: codes 11 to 16, negative codes and codes above 21
                // match no case, so such logs add to no counter or total.
                switch (sLog.Code)
                {
                    case 0:
                        ValidForEntry++;
                        break;
                    case 1:
                        AlreadyRedeemed++;
                        break;
                    case 2:
                        VoidOrCanceled++;
                        break;
                    case 3:
                        NotValidForEntry++;
                        break;
                    case 4:
                        NotValidForEvent++;
                        break;
                    case 5:
                        ValidMembershipWithAccess++;
                        break;
                    case 6:
                        ValidMembershipWithoutAccess++;
                        break;
                    case 7:
                        ValidMembershipBenefitUsed++;
                        break;
                    case 8:
                        MembershipInActive++;
                        break;
                    case 9:
                        MembershipNotApproved++;
                        break;
                    case 10:
                        MembershipExpired++;
                        break;
                    case 17:
                        MembershipEventNotAvailable++;
                        break;
                    case 18:
                        MembershipTicketAddFailed++;
                        break;
                    // Codes 19 to 21, together with code 18, all feed ErrorTotal.
                    case 19:
                        BatchClosed++;
                        break;
                    case 20:
                        ErrorOccurred++;
                        break;
                    case 21:
                        ErrorMembership++;
                        break;
                }
            }
        }
    }
}
