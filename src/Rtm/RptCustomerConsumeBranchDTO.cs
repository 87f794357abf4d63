namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// One row per store and day. Property names equal the column aliases of GetSqlString. amt_rate
    /// holds pos_amt / sum_amt, the store's share of the day's total sales, while avg_price holds
    /// the amount per receipt. passenger_num is not nullable; the query returns 0 rather than NULL
    /// when there is no visitor data.
    /// </summary>
    public class RptCustomerConsumeBranchDTO : Core.BaseReportDTO
    {
        /// <summary>
        /// 门店分类
        /// </summary>
        public string branch_clsno { get; set; }
        /// <summary>
        /// 门店分类名称
        /// </summary>
        public string branch_clsname { get; set; }

        /// <summary>
        /// 门店编号
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 日期
        /// </summary>
        public string oper_date { get; set; }
        /// <summary>
        /// 实销金额
        /// </summary>
        public decimal? pos_amt { get; set; }
        /// <summary>
        /// 总金额
        /// </summary>
        public decimal? sum_amt { get; set; }
        /// <summary>
        /// 连带率
        /// </summary>
        public decimal? joint_rate { get; set; }
        /// <summary>
        /// 客单价
        /// </summary>
        public decimal? amt_rate { get; set; }
        /// <summary>
        /// 实销数量
        /// </summary>
        public int? pos_qty { get; set; }
        /// <summary>
        /// 总数量
        /// </summary>
        public int? sum_qty { get; set; }
        /// <summary>
        /// 客单量
        /// </summary>
        public decimal? qty_rate { get; set; }
        /// <summary>
        /// 件单价
        /// </summary>
        public decimal? avg_price { get; set; }
        /// <summary>
        /// 进店人数
        /// </summary>
        public int passenger_num { get; set; }
        /// <summary>
        /// 成交转换率
        /// </summary>
        public decimal? conversion { get; set; }
        /// <summary>
        /// 会员数
        /// </summary>
        public int? vip_pos_qty { get; set; }
        /// <summary>
        /// 单品率
        /// </summary>
        public decimal? item_rate { get; set; }
    }
}
