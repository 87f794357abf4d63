namespace EVMETOR.ESHOP5.Domain.Common.Contract
{
    /// <summary>
    /// sys_var_id values of t_sys_system.
    /// </summary>
    public static class SystemSetPropertyEnum
    {
        /// <summary>进销存月报期末金额按售价重算</summary>
        public const string jxc_settle_amt2_new = "jxc_settle_amt2_new";
    }
}
