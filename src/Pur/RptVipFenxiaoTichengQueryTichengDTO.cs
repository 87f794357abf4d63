namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 各门店分销提成统计
    /// </summary>
    public class RptVipFenxiaoTichengQueryTichengDTO : EVMETOR.ESHOP5.Application.Core.BaseReportDTO
    {
        /// <summary>
        /// 门店代码
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 卡号
        /// </summary>
        public string card_id { get; set; }
        /// <summary>
        /// 卡面号
        /// </summary>
        public string card_no { get; set; }
        /// <summary>
        /// 会员姓名
        /// </summary>
        public string vip_name { get; set; }
        /// <summary>
        /// 会员类型
        /// </summary>
        public string card_type { get; set; }
        /// <summary>
        /// 销售数量
        /// </summary>
        public decimal? sale_qty { get; set; }
        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal? sale_amt { get; set; }
        /// <summary>
        /// 提成比例（%）
        /// </summary>
        public decimal? deduct_rate { get; set; }
        /// <summary>
        /// 提成金额
        /// </summary>
        public decimal? deduct_amt { get; set; }
        

    }
}
