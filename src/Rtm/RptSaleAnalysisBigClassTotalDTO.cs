using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// One row per top-level item class.
    /// </summary>
    public class RptSaleAnalysisBigClassTotalDTO : BaseReportDTO
    {
        public string item_clsno { get; set; }
        public string item_clsname { get; set; }
        /// <summary>
        /// 销售数量
        /// </summary>
        public decimal? sale_qty { get; set; }
        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal? sale_amt { get; set; }
        /// <summary>
        /// 退货数量
        /// </summary>
        public decimal? ret_qty { get; set; }
        /// <summary>
        /// 退货金额
        /// </summary>
        public decimal? ret_amt { get; set; }
        /// <summary>
        /// 赠送数量
        /// </summary>
        public decimal? giv_qty { get; set; }
        /// <summary>
        /// 赠送金额
        /// </summary>
        public decimal? giv_amt { get; set; }
        /// <summary>
        /// 原金额
        /// </summary>
        public decimal? source_amt { get; set; }
        /// <summary>
        /// 优惠金额
        /// </summary>
        public decimal? pre_amt { get; set; }
        /// <summary>
        /// 数量小计
        /// </summary>
        public decimal? sum_qty { get; set; }
        /// <summary>
        /// 金额小计
        /// </summary>
        public decimal? sum_amt { get; set; }
        /// <summary>
        /// 不含税金额
        /// </summary>
        public decimal? not_tax_amt { get; set; }
        /// <summary>
        /// 税额
        /// </summary>
        public decimal? tax_amt { get; set; }
        /// <summary>
        /// 占总金额比例
        /// </summary>
        public decimal? amt_rate { get; set; }
    }
}
