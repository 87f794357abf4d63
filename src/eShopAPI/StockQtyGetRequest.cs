namespace EVMETOR.ESHOP5.Application.eShopAPI
{
    /// <summary>
    /// Every filter is an optional string and is null when absent. branchNo and loginBranchNo are
    /// separate fields. queryType is an int that defaults to 0, which is neither of the documented
    /// values 1 or 2.
    /// </summary>
    public class StockQtyGetRequest : ApiRequest
    {
        /// <summary>
        /// 门店编号
        /// </summary>
        public string branchNo { get; set; }
        /// <summary>
        /// 货号
        /// </summary>
        public string itemNo { get; set; }
        /// <summary>
        /// 中类编号
        /// </summary>
        public string subNo { get; set; }
        /// <summary>
        /// 大类编号
        /// </summary>
        public string clsNo { get; set; }
        /// <summary>
        /// 品牌编号
        /// </summary>
        public string ppNo { get; set; }
        /// <summary>
        /// 商品搜索关键词
        /// </summary>
        public string keyQuery { get; set; }
        /// <summary>
        /// 营业员编号
        /// </summary>
        public string cashierNo { get; set; }
        /// <summary>
        /// 登陆门店编号
        /// </summary>
        public string loginBranchNo { get; set; }
        /// <summary>
        /// 门店类型
        /// </summary>
        public string loginTradeType { get; set; }
        /// <summary>
        /// 吊牌货号
        /// </summary>
        public string franchiseStock { get; set; }
        /// <summary>
        /// 条码
        /// </summary>
        public string barcode { get; set; }
        /// <summary>
        /// 查询类型 1:精准搜索   2:模糊查询
        /// </summary>
        public int queryType { get; set; }
    }
}
