namespace EVMETOR.ESHOP5.Domain.Admin.Contract
{
    /// <summary>
    /// How the switches of t_sys_system store on and off.
    /// </summary>
    public static class BoolConsts
    {
        public const string True = "1";

        public const string False = "0";
    }

    /// <summary>
    /// sys_var_id values of t_sys_system.
    /// </summary>
    public static class SysVarConst
    {
        /// <summary>品牌是否全部一级: "1" compares brand codes whole</summary>
        public const string brand_one_level_6bit = "brand_one_level_6bit";
    }

    public static class BillStatus
    {
        /// <summary>可转储值: a commission result still open (Fa_status "0")</summary>
        public const string Passed = "0";
    }
}
