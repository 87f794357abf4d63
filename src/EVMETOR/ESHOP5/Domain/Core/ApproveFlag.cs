namespace EVMETOR.ESHOP5.Domain.Core
{
    /// <summary>
    /// Values of the approve_flag column of the sheet masters. The SQL text of the services
    /// compares the same column with '1' and '0'.
    /// </summary>
    public static class ApproveFlag
    {
        /// <summary>已审核</summary>
        public const string Approved = "1";

        /// <summary>未审核</summary>
        public const string NotApproved = "0";
    }
}
