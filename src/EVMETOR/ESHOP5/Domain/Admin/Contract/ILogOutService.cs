namespace EVMETOR.ESHOP5.Domain.Admin.Contract
{
    /// <summary>
    /// Records an operator's activity and logout.
    /// </summary>
    public interface ILogOutService
    {
        /// <summary>Stores now as the operator's last operation time.</summary>
        void RecordLastTime(string operId);

        /// <summary>Logs the operator's logout from a locked session in t_sys_operator_log.</summary>
        void LockLogOut(string operGuid, string serverIP, string branchNo, string operId, string tradeVersion, ref string msg);
    }
}
