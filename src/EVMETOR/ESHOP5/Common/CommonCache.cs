using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Common
{
    /// <summary>
    /// The system settings (t_sys_system) by key, read through the settings cache.
    /// </summary>
    public class CommonCache
    {
        private static readonly CommonCache _instance = new CommonCache();

        public static CommonCache GetInstance()
        {
            return _instance;
        }

        /// <summary>The value of the setting with this sys_var_id; null when it is missing or empty.</summary>
        public string GetMetaSetting(string key)
        {
            string value = new SysSettingService().GetSystemValByVarId(key, null, true);
            return string.IsNullOrEmpty(value) ? null : value;
        }
    }

    /// <summary>The sys_var_ids of the settings CommonCache reads.</summary>
    public static class SettingKeys
    {
        /// <summary>The branch that nominally owns the brands (挂名机构).</summary>
        public const string ImportantBranchNo = "ImportantBranchNo";

        /// <summary>"Y": brand lists show only the brands of ImportantBranchNo.</summary>
        public const string BzImportantBranchNo = "BzImportantBranchNo";
    }
}
