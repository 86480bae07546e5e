namespace BelviMex
{
    /// <summary>
    /// Result sound level. settings.txt stores the number.
    /// </summary>
    public enum Volume
    {
        OFF = 0,
        LOW = 1,
        MEDIUM = 2,
        HIGH = 3
    }

    /// <summary>
    /// How a scan is checked: live against the service, against the downloaded barcodes, or
    /// only recorded on the device. The numbers are the batch ValidationType values.
    /// </summary>
    public enum ValidationType
    {
        Live = 0,
        OnDeviceValidate = 1,
        OnDeviceRecord = 2
    }

    public static class ValType
    {
        /// <summary>
        /// Batch ValidationType of batches that validate against a downloaded barcode list.
        /// </summary>
        public const int Specific = 1;
    }

    /// <summary>
    /// Result codes of a scan, numbered as the service and GateControlBatchStats count them.
    /// </summary>
    public enum ScanResultCode
    {
        ValidForEntry = 0,
        AlreadyRedeemed = 1,
        VoidOrCanceled = 2,
        NotValidForEntry = 3,
        ValidMembershipWithAccess = 5,
        ValidMembershipWithoutAccess = 6,
        ValidMembershipBenefitUsed = 7,
        MembershipInActive = 8,
        MembershipNotApproved = 9,
        MembershipExpired = 10,
        MembershipEventNotAvailable = 17,
        MembershipTicketAddFailed = 18,
        ErrorMembership = 21
    }

    public enum SoundType
    {
        valid,
        rescan,
        invalid
    }
}
