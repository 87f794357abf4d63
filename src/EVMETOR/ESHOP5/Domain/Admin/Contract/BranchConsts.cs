namespace EVMETOR.ESHOP5.Domain.Admin.Contract
{
    public static class BranchConsts
    {
        /// <summary>总部 (the head office, which is also the product center)</summary>
        public const string ProductCenterNo = "0000";
    }

    public static class BranchConst
    {
        /// <summary>总部</summary>
        public const string HeadQuarters = BranchConsts.ProductCenterNo;
    }

    /// <summary>
    /// Values of t_bd_branch_info.trade_type.
    /// </summary>
    public static class BranchTradeType
    {
        /// <summary>门店总部: a store that heads other stores (branch_header) and supplies them</summary>
        public const string SupplierBranch = "1";
    }

    public static class AppConst
    {
        /// <summary>The trade types of the client stores ("0" and "2", the stores that receive goods).</summary>
        public static readonly string[] TradTypeClientSet = { "0", "2" };
    }
}
