namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// One row of the purchase report grouped by small class. The figures use the same names and
    /// formulas as the brand report's columns, e.g. sale_amt = sub_amt + plus_amt. All amounts are
    /// nullable decimals, so an empty SUM can arrive as null.
    /// </summary>
    public class RptPurchaseItemQueryClassDTO :EVMETOR.ESHOP5.Application.Core.BaseReportDTO
    {
        /// <summary>
        /// 小类编号
        /// </summary>
        public string  item_clsno { get; set; }
        /// <summary>
        /// 小类名称
        /// </summary>
        public string  item_clsname { get; set; }
        /// <summary>
        /// 进货数量
        /// </summary>
        public decimal? pi_qty { get; set; }
        /// <summary>
        /// 退货数量
        /// </summary>
        public decimal? return_qty { get; set; }
        /// <summary>
        /// 进货金额
        /// </summary>
        public decimal? pi_amt { get; set; }
        /// <summary>
        /// 退货金额
        /// </summary>
        public decimal? return_amt { get; set; }
        /// <summary>
        /// 赠品数量
        /// </summary>
        public decimal? give_qty { get; set; }
        /// <summary>
        /// 含税成本 = 实际数量 * 采购单价 * 税率/ ( 1 + 税率 )
        /// </summary>
        public decimal? sub_amt_tax { get; set; }
        /// <summary>
        /// 不含税成本 = 实际数量 * 采购单价
        /// </summary>
        public decimal? sub_amt_notax { get; set; }
        /// <summary>
        /// 加价额
        /// </summary>
        public decimal? plus_amt { get; set; }
        /// <summary>
        /// 可销数量 = (进货数量-退回数量）+(赠品数量）
        /// </summary>
        public decimal? sub_qty { get; set; }
        /// <summary>
        /// 可销售成本 = 实际数量 * 采购单价
        /// </summary>
        public decimal? sub_amt { get; set; }
        /// <summary>
        /// 可销售金额 = 可销售成本 + 加价额
        /// </summary>
        public decimal? sale_amt { get; set; }
        /// <summary>
        /// 赠品金额
        /// </summary>
        public decimal? give_amt { get; set; }
    }
}
