namespace EVMETOR.ESHOP5.Application.Core
{
    /// <summary>sys_var_id values of system settings read through ISysSettingService.</summary>
    public static class SysSetCodes
    {
        /// <summary>"1": brands are granted whole (one level of six characters), not by prefix.</summary>
        public const string sys_brand_one_level_6bit_sta = "brand_one_level_6bit";
    }

    /// <summary>The value a system setting has when it is not set.</summary>
    public static class SysSetDefaultValues
    {
        public const string sys_brand_one_level_6bit_sta = "0";
    }
}
