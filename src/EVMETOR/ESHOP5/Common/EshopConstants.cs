namespace EVMETOR.ESHOP5.Common
{
    /// <summary>
    /// Fixed codes of the operator and branch tables.
    /// </summary>
    public static class EshopConstants
    {
        /// <summary>The system administrator (super operator) id, who is never filtered by branch.</summary>
        public const string SystemAdminId = "1001";

        /// <summary>Branch number of the head office, which stands for all branches in branch_grant.</summary>
        public const string ALLBRANCHNO = "0000";

        /// <summary>branch_header of the branches run directly by the head office.</summary>
        public const string ADIRECTLYBRANCHPARENT = "0000";

        /// <summary>trade_type of a directly run (直营) branch.</summary>
        public const string DirectlyBranchType = "1";
    }

    /// <summary>
    /// Names of the special operators and branches, with their codes.
    /// </summary>
    public static class UIBubble
    {
        public static readonly System.Collections.Generic.IDictionary<string, string> dicSpecialOper =
            new System.Collections.ObjectModel.ReadOnlyDictionary<string, string>(new System.Collections.Generic.Dictionary<string, string> { { "超级操作员", EshopConstants.SystemAdminId } });

        public static readonly System.Collections.Generic.IDictionary<string, string> dicSpecialBranch =
            new System.Collections.ObjectModel.ReadOnlyDictionary<string, string>(new System.Collections.Generic.Dictionary<string, string> { { "总部", EshopConstants.ALLBRANCHNO } });
    }

    /// <summary>
    /// Ids of system settings (t_sys_system.sys_var_id) read through ISysSettingService.
    /// </summary>
    public static class V_SystemSet
    {
        /// <summary>"1": price columns follow the operator's price data rights.</summary>
        public const string price_data_grant = "price_data_grant";

        /// <summary>"1": brand rights match the whole six-character brand code, else its first two characters.</summary>
        public const string brand_one_level_6bit = "brand_one_level_6bit";
    }
}
